/*
 * Starts the EVDARIA programmer either as a one-shot console program or as a WPF GUI, and stores
 * user print and label settings as JSON. OnStartup first sets up logging, the parameter map
 * loader, a port watcher (a file-based double or the USB one), the file object store and the
 * parser. If any argument is left after the recognised flags, it runs CommandLine with these
 * objects and shuts down with its return code. Otherwise it installs last-resort exception
 * handlers, builds MainWindowViewModel with an ApplicationSettingsSerializer rooted in the app
 * data folder, and shows the main window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ZalviRel;
using driver_config_common;
using driver_config_common.src;
using driver_config_common.src.Ports.USB;
using driver_config_common.src.Driver.IO;
using driver_config_common.src.Driver.ParameterMaps;
using driver_config_common.src.Driver;
using driver_config_common.src.MVVM;
using driver_config_common.src.CommandLine;
using common_wpf;
using driver_config_common.src.DriverInterfaces.NFC;
using driver_config_common.src.DriverInterfaces.NFC.Bootstrappers;
using driver_config_common.src.Updating;

using System.Threading.Tasks;
using System.Reflection;

/**
  * <summary>NFC production programmer</summary>
  *
  * <remarks>
  *
  * The following command line arguments are supported:
  * [--scan | -s] <path_to_json_config> | <path_to_json_config>
  * : Enables constant automatic scanning and programming of compatible devices
  *
  * <pre>--elvotra-debug</pre>
  * : Attaches to the parent console and enables trace level file logging.
  *
  * <pre>--enable-file-nfc</pre>
  * : DEBUG USE ONLY: Uses a file based NFC port watcher so that
  *   no physical device is required for testing.
  *
  * </remarks>
  */

namespace NPP
{
    /**
     * <summary>Serialization and runtime storage class for user application settings</summary>
     *
     * <remarks>
     * Serializes PrintSettings and BasicLabelContent
     * </remarks>
     */
    public class ApplicationSettings
    {
        /// <summary>
        /// Required.Always makes deserialization throw a JsonException when the property is missing
        /// or null, which Load turns into a null result instead of a partly filled object.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("printSettings", Required = Newtonsoft.Json.Required.Always)]
        public PrintSettings printSettings { get; set;  }

        [Newtonsoft.Json.JsonProperty("basicLabelContent", Required = Newtonsoft.Json.Required.Always)]
        public BasicLabelContent basicLabelContent { get; set; }

        /// <summary>
        /// The default of 1 applies only to objects built in code; because the property is
        /// required, a file without "version" fails to load rather than falling back to 1.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("version", Required = Newtonsoft.Json.Required.Always)]
        public uint version { get; set; } = 1;

        /**
         * <summary>Container object for serialization of user print settings</summary>
         *
         * <remarks>
         * User specific print settings into the same file as app settings json
         * </remarks>
         */
        public class PrintSettings
        {
            /// <summary>
            /// Required.Always on a string means null is rejected, but an empty string is accepted.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("selectedPrinterName", Required = Newtonsoft.Json.Required.Always)]
            public string SelectedPrinterName { get; set; }

            /// <summary>
            /// Being unsigned, a negative width or height in the JSON fails deserialization and
            /// Load returns null.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("labelWidthValue", Required = Newtonsoft.Json.Required.Always)]
            public uint LabelWidthValue { get; set; }

            [Newtonsoft.Json.JsonProperty("labelHeightValue", Required = Newtonsoft.Json.Required.Always)]
            public uint LabelHeightValue { get; set; }

            /// <summary>
            /// Stored together with the printer and size settings, so all four must be present in
            /// the file for any of them to load.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("printingEnabled", Required = Newtonsoft.Json.Required.Always)]
            public bool PrintingEnabled { get; set; }
        }

        /**
         * <summary>Container object for serialization of user free text label content</summary>
         */
        public class BasicLabelContent
        {
            /// <summary>
            /// Both free text fields are required, so a file holding only one of them loads as null
            /// from Load.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("labelFreeText1", Required = Newtonsoft.Json.Required.Always)]
            public string LabelFreeText1 { get; set; }

            [Newtonsoft.Json.JsonProperty("labelFreeText2", Required = Newtonsoft.Json.Required.Always)]
            public string LabelFreeText2 { get; set; }
        }
    }

    /**
     * <summary> Handle user serialization, save and loads user application settings</summary>
     */
    public class ApplicationSettingsSerializer
    {
        /** <summary id="settingsfolder">Folder path where the json settings file is located path</summary>
        */
        private readonly string settings_folder_path;

        /** <summary id="settingsfilepath">Full settings json file path to be saved in and loaded from</summary>
        */
        private string path_to_settings_file { get { return settings_folder_path + Path.DirectorySeparatorChar + app_settings_filename; } }

        /// <summary>
        /// The path is built by plain concatenation, not Path.Combine, so a folder "data" gives
        /// "data\app_settings.json" on Windows, and a folder that already ends in a separator gives
        /// a doubled separator.
        /// </summary>
        private static readonly string app_settings_filename = "app_settings.json";

        /**
         * <summary>Basic constructor for storing settings folder path</summary>
         *
         * <param name="settings_folder">Folder path where the json settings file is located</param>
         */
        public ApplicationSettingsSerializer(string settings_folder)
        {
            // The folder is not checked here; a missing folder only shows up later as a failed
            // Save or a null Load.
            settings_folder_path = settings_folder;
        }

        /**
         * <summary>Serialize and save application settings as json file (app_settings.json)</summary>
         */
        public bool Save(ApplicationSettings settings)
        {
            logger.Debug("Saving application settings to " + path_to_settings_file);

            // The try below covers only the file write, so a false return means WriteAllText
            // threw, for example with DirectoryNotFoundException when the folder does not exist.
            var config_to_be_saved = Newtonsoft.Json.JsonConvert.SerializeObject(settings, Newtonsoft.Json.Formatting.Indented);

            try
            {
                // WriteAllText creates the file or fully replaces an existing one; it does not
                // merge with the earlier content.
                File.WriteAllText(path_to_settings_file, config_to_be_saved);
            }
            catch (Exception e)
            {
                logger.Error(e);
                logger.Error("Failed to save application settings to " + path_to_settings_file);
                return false;
            }
            return true;
        }

        /**
         * <summary>Deserialize user application settings</summary>
         *
         * <returns>Deserialized application settings</returns>
         */
        public ApplicationSettings Load()
        {
            // Load reports every failure (no folder, no file, read error, bad JSON) by returning
            // null, so callers must treat null as "no stored settings" rather than as an error to
            // rethrow.
            logger.Debug("Checking for application settings at " + path_to_settings_file);

            string json_configuration_string = null;
            try
            {
                json_configuration_string = File.ReadAllText(path_to_settings_file);
            }
            catch (DirectoryNotFoundException)
            {
                // A missing folder or file is expected on first run, so it is logged at Info,
                // while other read errors are logged at Error.
                logger.Info("Path to application settings not available");
                return null;
            }
            catch (FileNotFoundException)
            {
                logger.Info("Application settings file not found");
                return null;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }

            if (json_configuration_string == null)
            {
                logger.Error("Read configuration string was null");
                return null;
            }

            ApplicationSettings app_settings = null;
            try
            {
                // An empty file or the JSON literal null deserializes to null without throwing, so
                // a null can also be returned after the success log below.
                app_settings = Newtonsoft.Json.JsonConvert.DeserializeObject<ApplicationSettings>(json_configuration_string);
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                logger.Error(e);
                return null;
            }

            logger.Debug("Application settings successfully deserialized");
            return app_settings;
        }

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }

    /** <summary class="class" id="EntryPoint">Application entry point class</summary>
      *
      * <remarks>
      * Two main purposes:
      * Construct main objects (MainWindowViewModel etc.)
      * Handle exceptions
      * </remarks>
      */
    public class App : Application
    {
        // hooks for attaching and showing a console when running from the command line
        [DllImport("Kernel32.dll")]
        static extern bool AllocConsole();
        /// <summary>
        /// AttachConsole(-1) attaches to the console of the parent process, which is how output
        /// reaches a command prompt that launched this GUI executable.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern Boolean AttachConsole(Int32 processID);
        [DllImport("kernel32.dll")]
        static extern bool FreeConsole();

        /** <summary>Main window view model</summary>
        */
        internal MainWindowViewModel MainVM { get; set; }

        /// <summary>
        /// Supplies the application name used by the updater, the message box prompter, the about
        /// window, the fatal error box and the view model.
        /// </summary>
        private IAppNames appNames_ = new Elvotra.TPPNames();

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();


        /// <summary>
        /// WPF needs the UI thread to be single-threaded apartment; Main returns the exit code that
        /// ShutdownConsole passes to Shutdown.
        /// </summary>
        [STAThread]
        public static int Main()
        {
            return new App().Run();
        }

        public App()
        {
        }
        ~App()
        {
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Application.ResourceAssembly.Location);
            string version = versionInfo.FileVersion;
            FileNames fileNames = new FileNames("EVDARIA", new Version(version), appNames_);
            LogLevelConfigurator logLevelConfigurator = new LogLevelConfigurator(fileNames);
            logLevelConfigurator.InitializeLoggingSettings();
            // ProductVersion is logged as the build identifier and handed to the view model.
            string commit_version = versionInfo.ProductVersion;

            // Counts recognised flags; positional arguments are then read from index arg_offset,
            // so the flags are expected to come before them.
            int arg_offset = 0;

            IPortWatcher portWatcher;

            var parameterMapLoader = new ParameterMapLoader(fileNames.InstallationConfigFilesPath);
            BootstrapParameterLoaderFactory bootstrapParameterMapFactory = new BootstrapParameterLoaderFactory(parameterMapLoader);

            // Contains matches the flag at any position, and the file-based watcher replaces the
            // USB watcher for both console and GUI modes.
            if (e.Args.Contains("--enable-file-nfc"))
            {
                portWatcher = new PortWatcherNFCFileDouble(bootstrapParameterMapFactory);
                arg_offset += 1;
            }
            else
            {
                portWatcher = new PortWatcher(
                    new USBWatcher(),
                    new ElvotraTagFactory(new STBootstrapperFactory(bootstrapParameterMapFactory)));
            }

            FileObjectStore file_object_store = new FileObjectStore(fileNames);
            var file_parser = new Parser();

            // The same parameterMapLoader feeds the bootstrap factory, this factory and both
            // uploader factories, so all of them read parameter maps from the installation config
            // folder.
            var factory_for_singleton_file_objects = new FileObjectDependentFactory(parameterMapLoader);

            if (e.Args.Contains("--elvotra-debug"))
            {
                // The result of AttachConsole is ignored; with no parent console the debug message
                // is lost, but trace file logging is still enabled.
                AttachConsole(-1);
                Console.WriteLine("Starting up in debug mode");
                logLevelConfigurator.EnableDownToLevel(LogLevelConfigurator.LogType.File, NLog.LogLevel.Trace);
                arg_offset += 1;
            }


            // Any argument beyond the recognised flags selects console mode; for example Args
            // {"--elvotra-debug", "cfg.json"} gives arg_offset 1 and length 2, so "cfg.json"
            // becomes the config path.
            if (e.Args.Length > arg_offset)
            {
                // The returned flag records whether this process created its own console, so
                // ShutdownConsole frees only a console it allocated.
                bool self_allocated_console = OpenConsole();

                logger.Info(commit_version + " started as console application");

                var command_line_settings = new CommandLineSettings();

                // With "--scan"/"-s" the config path must follow the flag, e.g. with
                // "--elvotra-debug" given, Args of length 3 means flag at index 1 and path at
                // index 2.
                if(e.Args.Length == 2 + arg_offset)
                {
                    if(e.Args[arg_offset] == "--scan" || e.Args[arg_offset] == "-s")
                    {
                        command_line_settings.ConfigFilePath = e.Args[arg_offset + 1];
                        command_line_settings.ScanningModeRequested = true;
                    }
                    else
                    {
                        // PrintUsage already shuts down with ERROR_ILLEGAL_ARGUMENT; the return
                        // stops the GUI from being built.
                        PrintUsage(self_allocated_console);
                        return;
                    }
                }
                else if(e.Args.Length == 1 + arg_offset)
                {
                    // With only a path, scanning mode is not requested here, so the single upload
                    // described in the usage text runs.
                    command_line_settings.ConfigFilePath = e.Args[arg_offset];
                }
                else
                {
                    PrintUsage(self_allocated_console);
                    return;
                }

                var console = new ColoredConsole();
                // Any exception from constructing or running CommandLine is logged and reported as
                // ERROR_UNKNOWN, so the console path always ends with an exit code.
                var result = ProgramReturnCodes.ERROR_UNKNOWN;
                try
                {
                    CommandLine prog = new CommandLine(command_line_settings, portWatcher,
                                                        factory_for_singleton_file_objects, file_object_store, file_parser,
                                                        new RetryingSingleAutoUploaderFactory(file_parser, parameterMapLoader), console, new DriverModeFinder());
                    result = prog.Run();
                }
                catch (Exception exc)
                {
                    logger.Error(exc);
                    result = ProgramReturnCodes.ERROR_UNKNOWN;
                }

                // The console path returns without base.OnStartup, the exception handlers or a
                // window, and Shutdown ends the Run loop started in Main.
                ShutdownConsole(self_allocated_console, result);
                return;
            }

            logger.Info(commit_version + " started as GUI application");


            //Must be called after command line check and only for GUI application
            base.OnStartup(e);

            // These four handlers only log; the dispatcher and task handlers also mark the
            // exception as handled so the GUI keeps running.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            DispatcherUnhandledException += AppDispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedTaskException;
            System.Windows.Forms.Application.ThreadException += WinFormApplicationThreadException;
            logger.Trace("Added last resort exception handlers");

            // Wraps the running Application so other objects can marshal work onto the UI thread
            // through Dispatch, as showAbout does.
            ApplicationDispatcher dispatcher = new ApplicationDispatcher(Application.Current);

            FileSelector file_picker = new FileSelector();

            Updater updater = new Updater(fileNames, dispatcher, appNames_, new UpdateInquirer(fileNames, appNames_));

            WindowFactory windowFactory = new WindowFactory();

            ZalviRel.Printing.PrinterQuerist printerQuerist = new ZalviRel.Printing.PrinterQuerist();


            // User settings live in the per-user app data folder, apart from the installation
            // config files read by parameterMapLoader.
            ApplicationSettingsSerializer app_serializer = new ApplicationSettingsSerializer(fileNames.appAppdataFolder);

            // The GUI gets its own uploader factory instance built from the same parser and
            // parameter map loader as the console path.
            var singleAutoUploaderFactory = new RetryingSingleAutoUploaderFactory(file_parser, parameterMapLoader);
            var labelCreator = new ZalviRel.Printing.DriverLabelCreator(new ZalviRel.Printing.ModeConfigCurrentLabelSniffer(new ZalviRel.Printing.InstanceLabelCurrentSniffer()));

            var batch_size_provider = new ZalviRel.UI.BatchSizeSettingsProvider(dispatcher);
            var messagePrompter = new ZalviRel.UI.MessageBoxPrompter(dispatcher, appNames_.AppName);
            var raw_printer = new ZalviRel.Printing.RawStreamPrinterFactory();

            // The about window is both created and shown modally inside the dispatched action, so
            // the action can be called from any thread that has the dispatcher.
            Action showAbout = () =>
            {
                var windowCreator = new AboutWindowCreator(appNames_.AppName, Assembly.GetExecutingAssembly());
                dispatcher.Dispatch(() =>
                {
                    windowCreator.Create().ShowDialog();
                });
            };

            logger.Trace("All objects for MainWindowVM constructed succesfully");

            MainVM = new MainWindowViewModel(dispatcher,file_picker, file_object_store, portWatcher, file_parser,
                                             updater, windowFactory, factory_for_singleton_file_objects, printerQuerist,
                                             appNames_, app_serializer, singleAutoUploaderFactory,
                                             labelCreator,  batch_size_provider, messagePrompter, raw_printer,
                                             showAbout, commit_version);

            var window = new MainWindow() { DataContext = MainVM };
            // The factory receives the main window as parent only after the view model is
            // constructed with it, and before the window is shown.
            windowFactory.ParentWindow = window;
            window.Show();
        }

        /// <summary>
        /// The program name in the text is a fixed string, not read from the running process, and
        /// the return code table is appended from PrettyReturnCodes.
        /// </summary>
        private static void PrintUsage(bool self_allocated_console)
        {
            var program_filename = "EVDARIAConfigurator.exe";
            Console.WriteLine(@"Usage: " + program_filename + @" [--scan] <config file>

In default usage, will connect to single connected NFC adapter and upload the
specified configuration to a single EVDARIA driver.
OPTIONS:

  -s, --scan
	Enable constant scanning and programming of compatible devices

  <config file>
	The JSON configuration file to use for programming

EXAMPLES:

  · Run scanning upload
	> " + program_filename + @" --scan product_123_config.json

  · Run single upload
	> " + program_filename + @" product_456_config.json

RETURN CODES:

" + PrettyReturnCodes.ReturnCodeExplanation);

            ShutdownConsole(self_allocated_console, ProgramReturnCodes.ERROR_ILLEGAL_ARGUMENT);
        }

        /// <summary>
        /// Returns true only when attaching to a parent console failed and AllocConsole succeeded;
        /// if both fail it returns false and console output goes nowhere.
        /// </summary>
        private static bool OpenConsole()
        {
            bool success = AttachConsole(-1);
            bool self_allocated_console = false;
            // If there is no parent console to attach to, a new console is allocated.
            if (!success && AllocConsole())
            {
                self_allocated_console = true;
            }
            return self_allocated_console;
        }

        /// <summary>
        /// Shutdown's exit code becomes the value returned by Run in Main, for example
        /// ERROR_ILLEGAL_ARGUMENT after printing usage.
        /// </summary>
        private static void ShutdownConsole(bool self_allocated_console, ProgramReturnCodes result)
        {
            if (self_allocated_console)
            {
                FreeConsole();
            }
            Application.Current.Shutdown((int)result);
        }

        /// <summary>
        /// NLog is shut down after the base handler so queued log entries are flushed before the
        /// process ends.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            NLog.LogManager.Shutdown();
        }

        private void AppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            logger.Error(e.Exception, "DispatcherUnhandledException");
            // Setting Handled stops WPF from terminating on an exception thrown on the UI thread;
            // it is logged and the app continues.
            e.Handled = true;
        }

        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be a non-Exception object, in which case the cast yields null
            // and null is logged.
            var ex = e.ExceptionObject as Exception;
            logger.Error(ex);

            if (e.IsTerminating)
            {
                // Logging is flushed before the blocking message box so the error is written even
                // if the process ends while the box is open.
                NLog.LogManager.Shutdown();
                MessageBox.Show(string.Format("A fatal error was encountered, and {0} must now shut down.", appNames_.AppName));
            }
        }

        private void TaskSchedulerUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            logger.Error(e.Exception, "UnobservedTaskException");
            // SetObserved marks the faulted task's exception as observed, so the runtime does not
            // escalate it once the task is collected.
            e.SetObserved();
        }

        private void WinFormApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // While this handler is subscribed, Windows Forms does not show its own exception
            // dialog for UI thread exceptions; they are only logged.
            logger.Error(e.Exception, "Winformapplication_threadexception");
        }
    }
}
