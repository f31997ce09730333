using driver_config_common;
using driver_config_common.src;
using driver_config_common.src.CommandLine;
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.IO;
using driver_config_common.src.Driver.ParameterMaps;
using driver_config_common.src.DriverInterfaces.NFC.Bootstrappers;
using driver_config_common.src.Ports.USB;
using NPP;
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZalviRel;
using ZalviRel.Printing;
using driver_config_common.src.Updating;

// The tests share the process environment, which points the user's folders at a test's own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A temporary home for one test: the user's application data and the DCT-tags folder of the
    /// file-backed NFC adapter live under it, and the program's objects are built over it the way
    /// App.OnStartup builds them.
    /// </summary>
    internal sealed class TestEnvironment : IDisposable
    {
        public const string StTag = "st/driver_10000001.json";
        public const string NlmTag = "nlm/driver_20000001.json";
        public const string StConfiguration = "examples/st_driver_700mA.json";
        public const string NlmConfiguration = "examples/nlm_driver_300mA.json";

        public TestEnvironment()
        {
            Root = Path.Combine(Path.GetTempPath(), "evdaria-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "local"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "roaming"));
            Directory.CreateDirectory(Path.Combine(TagsFolder, "st"));
            Directory.CreateDirectory(Path.Combine(TagsFolder, "nlm"));

            FileNames = new FileNames("EVDARIA", new Version(1, 0), new Elvotra.TPPNames());
            ParameterMapLoader = new ParameterMapLoader(FileNames.InstallationConfigFilesPath);
            PortWatcher = new PortWatcherNFCFileDouble(new BootstrapParameterLoaderFactory(ParameterMapLoader));
            Files = new FileObjectStore(FileNames);
            Factory = new FileObjectDependentFactory(ParameterMapLoader);
            UploaderFactory = new RetryingSingleAutoUploaderFactory(Parser, ParameterMapLoader);
        }

        public string Root { get; }
        public string TagsFolder => Path.Combine(Root, "local", "DCT-tags");
        public FileNames FileNames { get; }
        public ParameterMapLoader ParameterMapLoader { get; }
        public PortWatcherNFCFileDouble PortWatcher { get; }
        public FileObjectStore Files { get; }
        public Parser Parser { get; } = new Parser();
        public FileObjectDependentFactory Factory { get; }
        public RetryingSingleAutoUploaderFactory UploaderFactory { get; }

        /// <summary>
        /// A file shipped to the test output: a sample tag or a sample configuration.
        /// </summary>
        public static string Sample(string relativePath)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);
        }

        public static int[] TagData(string tagFile)
        {
            return Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(tagFile))["data"].Select(t => (int)t).ToArray();
        }

        /// <summary>
        /// Puts a copy of a sample tag on the adapter and returns the copy's path.
        /// </summary>
        public string AddTag(string sampleTag, string fileName = null)
        {
            string target = Path.Combine(TagsFolder, Path.GetDirectoryName(sampleTag), fileName ?? Path.GetFileName(sampleTag));
            File.Copy(Sample(Path.Combine("DCT-tags", sampleTag)), target);
            return target;
        }

        public string WriteFile(string name, string content)
        {
            string path = Path.Combine(Root, name);
            File.WriteAllText(path, content);
            return path;
        }

        public ProgramReturnCodes RunCommandLine(string configFile)
        {
            var settings = new CommandLineSettings { ConfigFilePath = configFile };
            return new CommandLine(settings, PortWatcher, Factory, Files, Parser, UploaderFactory, new ColoredConsole(), new DriverModeFinder()).Run();
        }

        public TestDispatcher Dispatcher { get; } = new TestDispatcher();
        public PickedFiles FileSelector { get; } = new PickedFiles();
        public RecordedMessages Messages { get; } = new RecordedMessages();
        public ChosenBatchSize BatchSize { get; } = new ChosenBatchSize();

        /// <summary>
        /// The main window's view model, given what App gives it but for the dialogs, which the
        /// test answers.
        /// </summary>
        internal MainWindowViewModel CreateViewModel(IWindowFactory windowFactory = null, IPrinterQuerist printerQuerist = null)
        {
            var appNames = new Elvotra.TPPNames();
            var updater = new Updater(FileNames, Dispatcher, appNames, new UpdateInquirer(FileNames, appNames));
            var labelCreator = new DriverLabelCreator(new ModeConfigCurrentLabelSniffer(new InstanceLabelCurrentSniffer()));
            return new MainWindowViewModel(Dispatcher, FileSelector, Files, PortWatcher, Parser, updater, windowFactory,
                Factory, printerQuerist, appNames, new ApplicationSettingsSerializer(FileNames.appAppdataFolder), UploaderFactory,
                labelCreator, BatchSize, Messages, new RawStreamPrinterFactory(), () => { }, "1.0");
        }

        /// <summary>
        /// Loads a sample configuration and lets automatic write mode program the driver on the
        /// adapter.
        /// </summary>
        internal void ProgramInAutomaticWriteMode(MainWindowViewModel vm, string configuration)
        {
            FileSelector.OpenPath = Sample(configuration);
            vm.LoadConfigurationCommand.Execute(null);
            Click(vm.AutomaticWriteModeCommand);
            WaitFor(() => vm.NFCShortStatusBoxItems.Any());
            Click(vm.AutomaticWriteModeCommand);
        }

        /// <summary>
        /// Runs a command on the dispatcher, as a click runs it on the window's thread, so a poll
        /// that ends meanwhile is shown only after the command.
        /// </summary>
        public void Click(System.Windows.Input.ICommand command)
        {
            Dispatcher.Dispatch(() => command.Execute(null));
        }

        /// <summary>
        /// Waits up to ten seconds, polls being a second apart, for the view model to reach a state.
        /// </summary>
        public void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!Dispatcher.Read(condition))
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                System.Threading.Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
