/*
 * Runs the main window of an NFC programming station. A saved configuration is loaded and matched
 * to a device description. A one-shot timer then polls the first NFC adapter about once a second,
 * and each poll's result is dispatched to the UI thread for display. LoadConfiguration fills
 * productDescription, configuration and modeConfigs, and StartAutomaticMode builds an AutoUploader
 * from them. ShowUploadResponse then lists, logs and labels every driver written. Printer and
 * label settings are read once at construction and saved again whenever they change, and either
 * automatic mode needs a loaded configuration and a connected adapter before it starts.
 */
using driver_config_common;
using driver_config_common.MVVM;
using driver_config_common.Ports;
using driver_config_common.src;
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.IO;
using driver_config_common.src.MVVM;
using driver_config_common.src.Ports.USB;
using driver_config_common.src.Updating;
using Elvotra;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ZalviRel;
using ZalviRel.Printing;
using ZalviRel.UI;
using ZalviRel.ViewModels;

namespace NPP
{
    /// <summary>
    /// View model of the main window. A saved configuration is loaded, then automatic write mode
    /// polls the NFC adapter once a second, as the scanning command line does, and programs every
    /// compatible driver put on it; batch mode stops after a set number of drivers. Programmed
    /// drivers can be logged to a CSV file and get a printed label.
    /// </summary>
    internal class MainWindowViewModel : IMainVMToView, INotifyPropertyChanged
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public event PropertyChangedEventHandler PropertyChanged;

        private readonly IDispatcher dispatcher;
        private readonly IFileSelector fileSelector;
        private readonly IFileObjectStore files;
        private readonly IPortWatcher portWatcher;
        private readonly IParser parser;
        private readonly IUpdater updater;
        private readonly IWindowFactory windowFactory;
        private readonly IFileObjectDependentFactory dependentFactory;
        private readonly IPrinterQuerist printerQuerist;
        private readonly IAppNames appNames;
        private readonly ApplicationSettingsSerializer settingsSerializer;
        private readonly ISingleAutoUploaderFactory singleAutoUploaderFactory;
        private readonly IDriverLabelCreator labelCreator;
        private readonly IBatchSizeSettingsProvider batchSizeProvider;
        private readonly IMessageBoxPrompter messagePrompter;
        private readonly IRawStreamPrinterFactory rawPrinterFactory;
        /// <summary>
        /// Shared by the uploader built in StartAutomaticMode and by PrintLabel, which uses it to
        /// pick the mode printed on a label.
        /// </summary>
        private readonly DriverModeFinder modeFinder = new DriverModeFinder();
        private readonly PrintHistory printHistory = new PrintHistory();
        /// <summary>
        /// Serials labelled during the life of this view model. The same list is passed to every
        /// single uploader built in StartAutomaticMode, and it gains an entry each time
        /// ShowProgrammedDriver prints a label, so it is never cleared between runs of automatic
        /// mode.
        /// </summary>
        private readonly List<long> programmedSerials = new List<long>();

        /// <summary>
        /// Both are rebuilt together in OnFilesUpdated from the current device descriptions, and
        /// they stay null until that has run once.
        /// </summary>
        private IProductDescriptionProvider productDescriptionProvider;
        private IFeaturegroupTransactionInfoStore txInfoStore;

        /// <summary>
        /// Set together, only after a configuration has loaded without error. A null
        /// productDescription means that nothing is loaded yet, which StartAutomaticMode checks.
        /// </summary>
        private ProductDescription productDescription;
        private Configuration configuration;
        private Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> modeConfigs;

        private PrinterSettings printerSettings;
        private LabelSettings labelSettings;

        /// <summary>
        /// Null while no log file is open. Every write to it goes through ?., so logging is simply
        /// skipped then.
        /// </summary>
        private LogWriter logWriter;
        private AutoUploader autoUploader;
        /// <summary>
        /// Null whenever automatic mode is off. The lock keeps PollAndReschedule from re-arming a
        /// timer that StopAutomaticMode is disposing.
        /// </summary>
        private Timer pollTimer;
        private readonly object pollTimerLock = new object();
        /// <summary>
        /// Serials of the last batch written, handed back to the uploader on each poll. It starts
        /// as an empty list and is set to null when the adapter reports no tags.
        /// </summary>
        private List<long> latestBatch;
        /// <summary>
        /// The result of the last poll, so that repeated results are not shown again. Starting at
        /// NoTags keeps the first empty poll from rewriting the status.
        /// </summary>
        private AutoUploader.AutoUploadResult previousResult = AutoUploader.AutoUploadResult.NoTags;
        private BatchSizeSettings batchSettings;
        /// <summary>
        /// Drivers written since batch mode started, compared with
        /// batchSettings.TotalNumberOfDrivers.
        /// </summary>
        private uint batchProgrammed;

        public MainWindowViewModel(IDispatcher dispatcher, IFileSelector fileSelector, IFileObjectStore files, IPortWatcher portWatcher,
            IParser parser, IUpdater updater, IWindowFactory windowFactory, IFileObjectDependentFactory dependentFactory,
            IPrinterQuerist printerQuerist, IAppNames appNames, ApplicationSettingsSerializer settingsSerializer,
            ISingleAutoUploaderFactory singleAutoUploaderFactory, IDriverLabelCreator labelCreator,
            IBatchSizeSettingsProvider batchSizeProvider, IMessageBoxPrompter messagePrompter,
            IRawStreamPrinterFactory rawPrinterFactory, Action showAbout, string version)
        {
            this.dispatcher = dispatcher;
            this.fileSelector = fileSelector;
            this.files = files;
            this.portWatcher = portWatcher;
            this.parser = parser;
            this.updater = updater;
            this.windowFactory = windowFactory;
            this.dependentFactory = dependentFactory;
            this.printerQuerist = printerQuerist;
            this.appNames = appNames;
            this.settingsSerializer = settingsSerializer;
            this.singleAutoUploaderFactory = singleAutoUploaderFactory;
            this.labelCreator = labelCreator;
            this.batchSizeProvider = batchSizeProvider;
            this.messagePrompter = messagePrompter;
            this.rawPrinterFactory = rawPrinterFactory;

            WindowTitle = appNames.AppName + " " + version;
            // PickFileOpen can return null, and LoadConfiguration ignores that case.
            LoadConfigurationCommand = new RelayCommand(_ => LoadConfiguration(fileSelector.PickFileOpen()));
            NFCLogFileCommand = new RelayCommand(_ => ToggleLogFile());
            AutomaticWriteModeCommand = new RelayCommand(_ => ToggleAutomaticWriteMode());
            AutomaticBatchWriteModeCommand = new RelayCommand(_ => ToggleAutomaticBatchWriteMode());
            PrintingSettingsCommand = new RelayCommand(_ => OpenPrintingSettings());
            ShowAboutCommand = new RelayCommand(_ => showAbout());

            // Runs first, because later steps and the PrintingEnabled property read
            // printerSettings and labelSettings.
            LoadApplicationSettings();
            // The handler is attached before the first load, so an update raised by that load
            // already builds the provider and the store.
            files.OnFilesUpdated += OnFilesUpdated;
            LoadDeviceDescriptions();
            // Port changes are handed to the dispatcher, so AdapterLabel is always set on the
            // dispatcher's thread. The direct call on the next line sets the label at start.
            portWatcher.PortsUpdated += () => dispatcher.Dispatch(UpdateAdapter);
            UpdateAdapter();
            Status(LanguageDefinition.Ready);
        }

        public string WindowTitle { get; }
        public string AdapterLabel { get; private set; }
        public string StatusText { get; private set; }
        public ObservableCollection<string> NFCstatusBoxItems { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> NFCShortStatusBoxItems { get; } = new ObservableCollection<string>();
        public double Progress { get; private set; }
        public string ProductName { get; private set; }
        public string SerialNumber { get; private set; }
        public string ConfigurationName { get; private set; }
        public bool AutomaticWriteMode { get; private set; }
        public bool AutomaticBatchWriteMode { get; private set; }

        /// <summary>
        /// Kept in the application settings with the printer; labels are printed only when set.
        /// </summary>
        public bool PrintingEnabled
        {
            get => printerSettings.PrintingEnabled;
            set
            {
                // Takes a new settings object with only the flag changed, and saves it at once, so
                // the choice lasts across restarts.
                printerSettings = printerSettings.WithPrintEnabledTo(value);
                SaveApplicationSettings();
            }
        }

        // State of the log file, kept by LogWriter.
        public string NFCLogFileName { get; set; }
        public bool NFCWriteLogFile { get; set; }
        public bool NFCSaveFileDialogActive { get; set; }
        public string NFCLogFileNameUI { get; set; }
        public bool NFCLogFileButtonState { get; set; }

        public ICommand LoadConfigurationCommand { get; }
        public ICommand NFCLogFileCommand { get; }
        public ICommand AutomaticWriteModeCommand { get; }
        public ICommand AutomaticBatchWriteModeCommand { get; }
        public ICommand PrintingSettingsCommand { get; }
        public ICommand ShowAboutCommand { get; }

        internal PrintHistory PrintHistory => printHistory;

        /// <summary>
        /// Shows the message in the status line and adds it to the message list.
        /// </summary>
        public void Status(string message)
        {
            StatusText = message;
            // Each entry is stamped with the time of day, for example "14:05:09 Ready", while
            // StatusText keeps only the latest message.
            NFCstatusBoxItems.Add(DateTime.Now.ToString("HH:mm:ss") + " " + message);
        }

        /// <summary>
        /// Checks for a newer program and newer device descriptions off the UI thread, and reloads
        /// the descriptions when they were replaced.
        /// </summary>
        public void WindowRenderingComplete()
        {
            // Runs off the UI thread. Only the reload of the descriptions is sent back through the
            // dispatcher, and any failure is only logged.
            Task.Run(() =>
            {
                try
                {
                    updater.CheckAndUpdateProgram();
                    if (updater.AutoUpdateDevicesJson() == Updater.UpdateDevicesJsonResult.SUCCESS)
                    {
                        dispatcher.Dispatch(LoadDeviceDescriptions);
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e);
                }
            });
        }

        private void LoadDeviceDescriptions()
        {
            try
            {
                // When loading fails, the message box reports it, and the provider and store built
                // by an earlier load stay in use.
                files.LoadFiles();
            }
            catch (Exception e)
            {
                logger.Error(e);
                messagePrompter.ShowMessageBox("Device descriptions could not be loaded: " + e.Message, true);
            }
        }

        private void OnFilesUpdated()
        {
            productDescriptionProvider = dependentFactory.CreateProductDescriptionProvider(files);
            txInfoStore = dependentFactory.CreateStore(files);
        }

        private void UpdateAdapter()
        {
            // Any port that implements IPortNFC counts as an adapter. The label only says whether
            // one is present.
            bool connected = portWatcher.getPorts().Any(p => p is IPortNFC);
            AdapterLabel = connected ? LanguageDefinition.NfcAdapterSelected : LanguageDefinition.NfcNoAdapterSelected;
        }

        /// <summary>
        /// Loads the saved configuration the way the command line does; a file that can't be used
        /// is reported in a message box and the previous configuration stays.
        /// </summary>
        private void LoadConfiguration(string fileName)
        {
            if (fileName == null)
            {
                return;
            }
            // Automatic mode is stopped before the file is even read, because its uploader was
            // built from the previous configuration. It stays stopped when loading then fails.
            StopAutomaticMode();
            try
            {
                var loadedConfiguration = new Configuration(fileName);
                // A configuration whose GTIN and software version have no device description is
                // rejected through the exception below. It then goes to the same catch as a file
                // that can't be read.
                var description = productDescriptionProvider.GetDeviceInfo(Convert.ToInt64(loadedConfiguration.Gtin), loadedConfiguration.SwVersion);
                if (description == null)
                {
                    throw new NotSupportedException("No device description for GTIN " + loadedConfiguration.Gtin);
                }
                // The three fields are assigned only after every call that can throw has returned,
                // so a failure leaves all of them as they were.
                modeConfigs = dependentFactory.CreateMainConfigLoader(txInfoStore, parser, files.deviceDescriptions.featureGroups)
                    .LoadConfigFromFile(loadedConfiguration, description.ModeDescriptions, false);
                configuration = loadedConfiguration;
                productDescription = description;
            }
            catch (Exception e)
            {
                logger.Error(e);
                messagePrompter.ShowMessageBox(LanguageDefinition.NotificationNppConfigLoadFail, true);
                return;
            }
            ProductName = productDescription.Name;
            // A file named Lamp.cfg is shown as Lamp. The same name is written to the log for each
            // driver.
            ConfigurationName = Path.GetFileNameWithoutExtension(fileName);
            Status($"{LanguageDefinition.SavedConfiguration} \"{ConfigurationName}\" {LanguageDefinition.LoadedSuccesfully}");
        }

        private void ToggleLogFile()
        {
            // A second press closes the open log file and drops the writer.
            if (logWriter != null)
            {
                logWriter.NFCLogWriterFileClose();
                logWriter = null;
                return;
            }
            NFCWriteLogFile = true;
            NFCLogFileButtonState = true;
            var writer = new LogWriter(appNames, this, fileSelector);
            // The writer gets this view model and fileSelector. The flag is read again after the
            // writer is built, and the writer is kept only when the flag is still true.
            logWriter = NFCWriteLogFile ? writer : null;
        }

        private void ToggleAutomaticWriteMode()
        {
            // One button both starts and stops, and it stops a running batch mode as well. Single
            // mode writes one driver per poll.
            if (AutomaticWriteMode || AutomaticBatchWriteMode)
            {
                StopAutomaticMode();
            }
            else if (StartAutomaticMode(1))
            {
                AutomaticWriteMode = true;
                Status(LanguageDefinition.NfcAutomaticUploadModeOn);
            }
        }

        private void ToggleAutomaticBatchWriteMode()
        {
            if (AutomaticWriteMode || AutomaticBatchWriteMode)
            {
                StopAutomaticMode();
                return;
            }
            // A null result from the popup leaves everything unchanged. Several drivers at once
            // are used only when bulk programming is enabled, and otherwise one at a time.
            var settings = batchSizeProvider.PopupBatchSizeSettings();
            if (settings != null && StartAutomaticMode(settings.BulkProgrammingEnabled ? settings.DriversToProgramInParallel : 1))
            {
                // The batch counters are reset only after the uploader and the timer have started.
                batchSettings = settings;
                batchProgrammed = 0;
                AutomaticBatchWriteMode = true;
                Status(LanguageDefinition.NfcAutomaticBatchUploadModeOn);
            }
        }

        /// <summary>
        /// Builds the uploader for the loaded configuration and the first NFC adapter, then starts
        /// polling. False, with a message, when there is no configuration or no adapter.
        /// </summary>
        private bool StartAutomaticMode(uint driversAtOnce)
        {
            if (productDescription == null)
            {
                messagePrompter.ShowMessageBox("Please load a saved configuration first.", true);
                return false;
            }
            // Only the first NFC adapter found is used.
            var port = (IPortNFC)portWatcher.getPorts().FirstOrDefault(p => p is IPortNFC);
            if (port == null)
            {
                messagePrompter.ShowMessageBox(LanguageDefinition.NfcDeviceNotFound, true);
                return false;
            }

            var uploader = CommandLine.CreateUploader(productDescription, files, txInfoStore, parser, modeFinder);
            var singleUploader = singleAutoUploaderFactory.CreateSingleAutoUploader(modeConfigs, productDescriptionProvider, uploader,
                txInfoStore, files.deviceDescriptions.featureGroups, CheckDriverProgrammingStatusBy.ComparingDriverConfig, programmedSerials);
            // Drivers are checked against the GTIN and software version of the loaded
            // configuration. driversAtOnce sets how many drivers a poll writes.
            autoUploader = new AutoUploader(
                new DriverCompatibilityChecker(productDescriptionProvider, Convert.ToInt64(configuration.Gtin), configuration.SwVersion),
                port, singleUploader, new AutoUploader.UploadVerifyResultConverter(), driversAtOnce);
            // The uploader's events are sent to the dispatcher, and progress moves 0, 33, 66, then
            // 100 in ShowUploadResponse on success.
            autoUploader.ReadyToUploadDriversFound += () => dispatcher.Dispatch(() => { Progress = 0; Status(LanguageDefinition.UploadingConfiguration); });
            autoUploader.UploadStarted += (index, serial) => dispatcher.Dispatch(() => { Progress = 33; SerialNumber = serial.ToString(); });
            autoUploader.VerifyStarted += index => dispatcher.Dispatch(() => { Progress = 66; StatusText = LanguageDefinition.Verifying; });

            // Each start begins with an empty batch and a NoTags history, so results from an
            // earlier run don't suppress new messages.
            latestBatch = new List<long>();
            previousResult = AutoUploader.AutoUploadResult.NoTags;
            lock (pollTimerLock)
            {
                // The timer is created disarmed and fired once at once. It runs only one shot, and
                // PollAndReschedule arms the next one. Creating it under the lock means the first
                // poll re-arms this very timer.
                pollTimer = new Timer(_ => PollAndReschedule(), null, Timeout.Infinite, Timeout.Infinite);
                pollTimer.Change(0, Timeout.Infinite);
            }
            return true;
        }

        private void StopAutomaticMode()
        {
            // Returns early when neither mode is on, so LoadConfiguration can call it at any time.
            if (!AutomaticWriteMode && !AutomaticBatchWriteMode)
            {
                return;
            }
            lock (pollTimerLock)
            {
                // Disposed and cleared under the lock. A poll that finishes later finds null and
                // does not re-arm the timer, but a poll already running still sends its response
                // to the dispatcher.
                pollTimer.Dispose();
                pollTimer = null;
            }
            // The message is chosen before the flags are cleared, because it depends on which mode
            // was on.
            Status(AutomaticBatchWriteMode ? LanguageDefinition.NfcAutomaticBatchUploadModeOff : LanguageDefinition.NfcAutomaticUploadModeOff);
            AutomaticWriteMode = false;
            AutomaticBatchWriteMode = false;
        }

        private void PollAndReschedule()
        {
            try
            {
                AutomaticUploadPoll();
            }
            catch (Exception e)
            {
                // A failed poll is only logged, and the next poll is still scheduled.
                logger.Error(e);
            }
            // Polls never overlap: the next one is set only after this one has finished, unless
            // automatic mode was stopped meanwhile.
            lock (pollTimerLock)
            {
                pollTimer?.Change(1000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// One poll of the adapter, reported the way the scanning command line reports it.
        /// </summary>
        private void AutomaticUploadPoll()
        {
            // Runs on the timer's thread. Only displaying the response is handed to the
            // dispatcher.
            var response = autoUploader.AutoUploadForPollingTimerCallbacks(latestBatch);
            dispatcher.Dispatch(() => ShowUploadResponse(response));
        }

        private void ShowUploadResponse(AutoUploader.AutoUploadResponse response)
        {
            switch (response.result)
            {
                case AutoUploader.AutoUploadResult.Success:
                    // The written serials become the batch passed to the next poll.
                    latestBatch = response.uploadResults.Select(e => e.Serial).ToList();
                    foreach (var result in response.uploadResults)
                    {
                        ShowProgrammedDriver(result);
                    }
                    Progress = 100;
                    Status(LanguageDefinition.VerifyOk);
                    // VerifyOk is added to the message list, and the status line then shows the
                    // prompt to remove the drivers. That prompt is not added to the list.
                    StatusText = LanguageDefinition.NfcRemoveDevice;
                    // Counts already-programmed drivers too. Single mode counts as well, but the
                    // count is checked only in batch mode. For example, with a total of 10 and 4
                    // drivers at once, the third successful poll reaches 12 and stops the batch.
                    batchProgrammed += (uint)response.uploadResults.Count;
                    if (AutomaticBatchWriteMode && batchProgrammed >= batchSettings.TotalNumberOfDrivers)
                    {
                        Status(LanguageDefinition.NfcWriteBatchReady);
                        StopAutomaticMode();
                    }
                    break;
                case AutoUploader.AutoUploadResult.NoTags:
                    // Clearing the batch after the tags are taken away lets the same drivers be
                    // handled again when they are put back.
                    latestBatch = null;
                    // Shown only when the adapter has just gone empty, and not on every empty
                    // poll.
                    if (previousResult != AutoUploader.AutoUploadResult.NoTags)
                    {
                        Progress = 0;
                        StatusText = LanguageDefinition.WaitingDevices;
                    }
                    break;
                case AutoUploader.AutoUploadResult.SameTags:
                    break;
                case AutoUploader.AutoUploadResult.WrongNumberOfTags:
                    // Reported once, until a different result comes in.
                    if (previousResult != response.result)
                    {
                        Status(LanguageDefinition.NfcReadWrongNumberOfDrivers);
                    }
                    break;
                case AutoUploader.AutoUploadResult.NotCompatible:
                    if (previousResult != response.result)
                    {
                        Status(LanguageDefinition.NfcNotCompatibleDevice);
                    }
                    break;
                case AutoUploader.AutoUploadResult.SomeFailures:
                    // Failures are listed and logged, and latestBatch is left as it was.
                    foreach (var result in response.uploadResults)
                    {
                        NFCShortStatusBoxItems.Add($"{result.Serial}: {result.ErrorText}");
                        LogDriver(result.Serial, result.ErrorText);
                    }
                    Status(LanguageDefinition.UploadFailed);
                    break;
                default:
                    Status(LanguageDefinition.NfcReaderUnknownError);
                    break;
            }
            previousResult = response.result;
        }

        /// <summary>
        /// A driver of the batch just written: listed, logged and labelled. One already programmed
        /// in this session gets no second label.
        /// </summary>
        private void ShowProgrammedDriver(AutoUploader.TagUploadResult result)
        {
            // Any status other than Success is shown as already programmed.
            string outcome = result.UploadStatus == AutoUploader.TagUploadStatus.Success ? LanguageDefinition.NfcOk : LanguageDefinition.NfcAlreadyProgrammed;
            SerialNumber = result.Serial.ToString();
            NFCShortStatusBoxItems.Add($"{result.Serial}: {outcome}");
            LogDriver(result.Serial, ConfigurationName);
            logWriter?.NFCLogWriter(outcome);
            // Success and any other status apart from PreviouslyProgrammed are recorded and
            // labelled, so one driver gets one label per session.
            if (result.UploadStatus != AutoUploader.TagUploadStatus.PreviouslyProgrammed)
            {
                programmedSerials.Add(result.Serial);
                PrintLabel(result.Serial);
            }
        }

        /// <summary>
        /// Starts a driver's line in the log file, when one is open: time, serial, product and
        /// what is said of the driver.
        /// </summary>
        private void LogDriver(long serial, string text)
        {
            // Each driver's entry begins on a new line, with the timestamp and serial first and
            // then the product name and the text.
            logWriter?.NFCLogWriter(Environment.NewLine + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), serial.ToString());
            logWriter?.NFCLogWriter(ProductName, text);
        }

        private void PrintLabel(long serial)
        {
            // Nothing is printed unless printing is enabled and a printer name is set.
            if (!PrintingEnabled || string.IsNullOrEmpty(printerSettings.PrinterName))
            {
                return;
            }
            // The label shows the mode picked from the product's bootstrap info and the loaded
            // mode configurations, with the serial cast to ulong.
            var mode = modeFinder.GetDriverMode(productDescription.MultiModeBootstrapInfo, modeConfigs);
            var label = labelCreator.GenerateLabel(mode, modeConfigs, labelSettings, (ulong)serial);
            if (new LabelPrinter(rawPrinterFactory.ProducePrinter(printerSettings.PrinterName)).PrintLabel(label))
            {
                // Only labels that printed are added to the history, and a failure is only
                // reported in the status.
                printHistory.AddLabel(label);
            }
            else
            {
                Status("Label printing failed for serial " + serial);
            }
        }

        private void OpenPrintingSettings()
        {
            var current = new PrintingSettingsWindowResult(printerSettings.PrinterName, printerSettings.LabelDims, labelSettings);
            // The dialog gets the known label sizes and the current choices. It also gets a
            // callback to list printers and one for test prints.
            var window = windowFactory.ProducePrinterSettingsWindow(LabelDimensionsStore.Dimensions, current, () => printerQuerist.Query(), TestPrint);
            if (window.ShowDialog() != true)
            {
                return;
            }
            var result = ((IPrintingSettingsViewModel)window.DataContext).GetPrinterSettingsResult();
            // The enabled flag is not part of the dialog, so it is carried over from before the
            // dialog opened.
            printerSettings = new PrinterSettings(result.SelectedPrinterName, result.LabelDim, printerSettings.PrintingEnabled);
            labelSettings = result.LabelSettings;
            SaveApplicationSettings();
        }

        private void TestPrint(PrintingSettingsWindowResult settings)
        {
            // A sample label with today's date and the free texts from the dialog, with no mode
            // and serial 0. The printer's result is ignored.
            var label = new Label(DateTime.Now.ToString("dd.MM.yyyy"), null, 0, settings.LabelSettings.FreeText1, settings.LabelSettings.FreeText2);
            new LabelPrinter(rawPrinterFactory.ProducePrinter(settings.SelectedPrinterName)).PrintLabel(label);
        }

        /// <summary>
        /// Without saved settings no printer is chosen, the first label size is used and printing
        /// is off.
        /// </summary>
        private void LoadApplicationSettings()
        {
            var settings = settingsSerializer.Load();
            if (settings == null)
            {
                printerSettings = new PrinterSettings("", LabelDimensionsStore.Dimensions[0], false);
                labelSettings = new LabelSettings("", "");
                return;
            }
            var print = settings.printSettings;
            // The label size is rebuilt from the width and height that were saved.
            printerSettings = new PrinterSettings(print.SelectedPrinterName, new LabelDimensions(print.LabelWidthValue, print.LabelHeightValue), print.PrintingEnabled);
            labelSettings = new LabelSettings(settings.basicLabelContent.LabelFreeText1, settings.basicLabelContent.LabelFreeText2);
        }

        private void SaveApplicationSettings()
        {
            // Null names and texts are saved as empty strings.
            settingsSerializer.Save(new ApplicationSettings
            {
                printSettings = new ApplicationSettings.PrintSettings
                {
                    SelectedPrinterName = printerSettings.PrinterName ?? "",
                    LabelWidthValue = printerSettings.LabelDims.LabelWidthValue,
                    LabelHeightValue = printerSettings.LabelDims.LabelHeightValue,
                    PrintingEnabled = printerSettings.PrintingEnabled
                },
                basicLabelContent = new ApplicationSettings.BasicLabelContent
                {
                    LabelFreeText1 = labelSettings.FreeText1 ?? "",
                    LabelFreeText2 = labelSettings.FreeText2 ?? ""
                }
            });
        }
    }
}
