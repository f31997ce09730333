/*
 * Loads a saved driver configuration file, finds exactly one NFC adapter and programs drivers
 * through it, either once or in a loop that polls every second until ESC is pressed. Run first
 * loads the device files, then LoadConfiguration turns the configuration into per-mode group
 * configs and a product description. CreateUploader picks the uploader from that description, and
 * an AutoUploader ties the uploader, the port and a compatibility check built from the
 * configuration's GTIN and software version. Each failure path returns its own
 * ZalviRel.ProgramReturnCodes value, and an exception that reaches Run is logged and turned into
 * ERROR_UNKNOWN.
 */
using driver_config_common;
using driver_config_common.Ports;
using driver_config_common.src.CommandLine;
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.Features;
using driver_config_common.src.Driver.IO;
using driver_config_common.src.Driver.IO.InfineonNLM;
using driver_config_common.src.Ports.USB;
using Elvotra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace NPP
{
    /// <summary>
    /// Console front end for programming drivers over NFC; all its collaborators come in through
    /// the constructor, and it holds no state between calls except these references.
    /// </summary>
    public class CommandLine
    {
        private static readonly NLog.Logger logger =
            NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Supplies the configuration file path and whether scanning (repeat) mode was asked for.
        /// </summary>
        private readonly CommandLineSettings settings;
        /// <summary>
        /// Source of the connected ports; only ports that implement IPortNFC are used.
        /// </summary>
        private readonly IPortWatcher portWatcher;
        private readonly IFileObjectDependentFactory dependentFactory;
        /// <summary>
        /// Device description files; LoadFiles must run before the store, the provider or the
        /// feature groups are read from it.
        /// </summary>
        private readonly IFileObjectStore files;
        private readonly IParser parser;
        private readonly ISingleAutoUploaderFactory singleAutoUploaderFactory;
        private readonly IColoredConsole console;
        private readonly DriverModeFinder modeFinder;

        /// <summary>
        /// Only stores the references; no argument is checked for null here.
        /// </summary>
        public CommandLine(CommandLineSettings settings,
            IPortWatcher portWatcher,
            IFileObjectDependentFactory dependentFactory,
            IFileObjectStore files,
            IParser parser,
            ISingleAutoUploaderFactory singleAutoUploaderFactory,
            IColoredConsole coloredConsole,
            DriverModeFinder modeFinder)
        {
            this.settings = settings;
            this.portWatcher = portWatcher;
            this.dependentFactory = dependentFactory;
            this.files = files;
            this.parser = parser;
            this.singleAutoUploaderFactory = singleAutoUploaderFactory;
            this.console = coloredConsole;
            this.modeFinder = modeFinder;
        }

        /// <summary>
        /// Runs the whole flow and turns every outcome into a process return code: a configuration
        /// problem, a missing or ambiguous adapter, or the result of the single or scanning upload.
        /// </summary>
        public ZalviRel.ProgramReturnCodes Run()
        {
            try
            {
                console.WriteLine($"Starting up with settings:\nScan mode: {settings.ScanningModeRequested}\n");

                // The product description provider, the store and
                // files.deviceDescriptions.featureGroups are all built from the loaded files, so
                // this call has to come first.
                files.LoadFiles();
                var productDescriptionProvider =
                    dependentFactory.CreateProductDescriptionProvider(files);

                var store = dependentFactory.CreateStore(files);
                (
                    ZalviRel.ProgramReturnCodes configLoadState,
                    ProductDescription productDescription,
                    long deviceHexType,
                    DriverSoftwareVersion swVersion,
                    Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> modeConfigs
                ) = LoadConfiguration(
                    store,
                    files.deviceDescriptions.featureGroups,
                    productDescriptionProvider,
                    settings.ConfigFilePath);

                // On failure the other tuple members are null or 0, so the code returns before any
                // of them is used.
                if (configLoadState != ZalviRel.ProgramReturnCodes.SUCCESS)
                {
                    return configLoadState;
                }

                IUniversalParameterUploader uploader = CreateUploader(productDescription, files, store, parser, modeFinder);

                var singleUploader = singleAutoUploaderFactory.CreateSingleAutoUploader(
                    modeConfigs,
                    productDescriptionProvider,
                    uploader,
                    store,
                    files.deviceDescriptions.featureGroups,
                    CheckDriverProgrammingStatusBy.ComparingDriverConfig,
                    null);

                // The adapter is only looked for after the configuration has loaded, so
                // configuration errors are reported even when no adapter is connected.
                var port = GetSingleNFCPort();
                if (port == null)
                {
                    return ZalviRel.ProgramReturnCodes.ERROR_PORT_NOT_AVAILABLE;
                }

                var autoUploader = new AutoUploader(
                    new DriverCompatibilityChecker(productDescriptionProvider, deviceHexType, swVersion),
                    port,
                    singleUploader,
                    new AutoUploader.UploadVerifyResultConverter(),
                    1);

                // The handlers are attached before any upload call so that the progress messages
                // show up during the first poll.
                autoUploader.ReadyToUploadDriversFound += () => { console.WriteLine("Compatible driver to program found ", ConsoleSeverity.Normal); };
                autoUploader.UploadStarted += (uint dev_index, long serial) => { console.WriteLine($"Upload started to driver serial number {serial}", ConsoleSeverity.Normal); };
                autoUploader.VerifyStarted += (uint dev_index) => { console.WriteLine($"Configuration verification started", ConsoleSeverity.Normal); };

                if (!settings.ScanningModeRequested)
                {
                    return RunSingleUpload(autoUploader);
                }

                // Collects the serials that scanning mode programs in this session; nothing reads
                // it after RunScanningUpload returns.
                List<long> tags_set_written_by_session = new List<long>();

                return RunScanningUpload(autoUploader, tags_set_written_by_session);
            }
            catch (Exception e)
            {
                // Any exception is only logged, and control falls through to the ERROR_UNKNOWN
                // return below.
                logger.Error(e);
            }

            return ZalviRel.ProgramReturnCodes.ERROR_UNKNOWN;
        }

        /// <summary>
        /// Picks the uploader for the product's memory map; the window uses the same one.
        /// </summary>
        internal static IUniversalParameterUploader CreateUploader(ProductDescription productDescription, IFileObjectStore files,
            IFeaturegroupTransactionInfoStore store, IParser parser, DriverModeFinder modeFinder)
        {
            IUniversalParameterUploader uploader = null;
            // The null-conditional makes a description without ParamMemMapInformation compare
            // false, so it gets the generic UniversalParameterUploader.
            if (productDescription.ParamMemMapInformation?.MemMapVendor == MemoryMapVendor.InfineonNLM)
            {
                uploader =
                    new InfineonNFCFullParameterUploader(files.deviceDescriptions.featureGroups);
            }

            else
            {
                var availableModeCalculator = new AvailableModeCalculator();
                var groupUploader = new GroupUploader(parser);
                // The lambda splits each requirement into group identifiers and a mode selection,
                // asks the captured store for the matching transaction infos and returns their
                // write scripts, so the uploader does not need the store directly.
                uploader = new UniversalParameterUploader(
                    availableModeCalculator,
                    groupUploader,
                    (requirements) =>
                    {
                        (IEnumerable<string> groups, ScriptGroupSelection modeSelection) = requirements;
                        var chosenGroups =
                            store.GetTxInfoMatchingMultipleGroupIdentifiers(groups, modeSelection);
                        return ScriptChooser.GetWriteScripts(
                            chosenGroups.Select(e => e.Item1), true
                            );
                    },
                    modeFinder
                    );
            }
            return uploader;
        }

        /// <summary>
        /// Polls the AutoUploader at most once per second until ESC is pressed and prints one
        /// message per state change; previous_result holds the last state so that repeated polls of
        /// the same driver don't print again.
        /// </summary>
        private ZalviRel.ProgramReturnCodes RunScanningUpload(AutoUploader autoUploader, List<long> all_programmed_serials)
        {
            List<long> tags_set_written_by_session_during_latest_poll = new List<long>() { }; //Keeps track of the special case where *another* single tag
                                                                                               //needs to be removed before driver can be removed

            AutoUploader.AutoUploadResult previous_result = AutoUploader.AutoUploadResult.NoTags;
            // MinValue makes the first pass of the loop poll at once, without waiting a second.
            DateTime last_update = DateTime.MinValue;

            console.WriteLine("Press ESC to stop", ConsoleSeverity.Normal);

            // Keys other than ESC are read and thrown away, so the loop keeps running; with no key
            // pending, ReadKey is never called and never blocks.
            while (!Console.KeyAvailable || Console.ReadKey(true).Key != ConsoleKey.Escape)
            {
                // Between polls the loop sleeps 100 ms, so ESC is noticed within about a tenth of
                // a second while uploads still happen at most once a second.
                if (DateTime.UtcNow > last_update + System.TimeSpan.FromMilliseconds(1000))
                {
                    last_update = DateTime.UtcNow;

                    AutoUploader.AutoUploadResponse auto_upload_response =
                            autoUploader.AutoUploadForPollingTimerCallbacks(tags_set_written_by_session_during_latest_poll);

                    AutoUploader.AutoUploadResult last_call_result = auto_upload_response.result;

                    switch (last_call_result)
                    {
                        case AutoUploader.AutoUploadResult.Success:
                            // The serials from this success replace the list that is passed to the
                            // next poll, so that poll is told which tags this session has just
                            // written.
                            tags_set_written_by_session_during_latest_poll = auto_upload_response.uploadResults.Select(e => e.Serial).ToList();
                            foreach (var tagresult in auto_upload_response.uploadResults)
                            {
                                // Tags reported as PreviouslyProgrammed are left out, so the
                                // session list holds only drivers written by this run.
                                if (tagresult.UploadStatus != AutoUploader.TagUploadStatus.PreviouslyProgrammed)
                                {
                                    all_programmed_serials.Add(tagresult.Serial);
                                }
                            }
                            console.WriteLine("Verify ok!", ConsoleSeverity.Success);
                            console.WriteLine("Please remove driver", ConsoleSeverity.Normal);
                            previous_result = AutoUploader.AutoUploadResult.Success;
                            break;
                        case AutoUploader.AutoUploadResult.NoTags:
                            // The removal message is printed only when leaving SameTags or
                            // NotCompatible; going straight from Success to NoTags prints nothing.
                            if (previous_result == AutoUploader.AutoUploadResult.SameTags ||
                                previous_result == AutoUploader.AutoUploadResult.NotCompatible)
                            {
                                console.WriteLine("Driver removed, waiting for next driver", ConsoleSeverity.Normal);
                            }
                            previous_result = AutoUploader.AutoUploadResult.NoTags;
                            // From here on the next poll receives null rather than an empty list,
                            // until a Success sets the list again.
                            tags_set_written_by_session_during_latest_poll = null;
                            break;
                        case AutoUploader.AutoUploadResult.SameTags:
                            previous_result = AutoUploader.AutoUploadResult.SameTags;
                            break;
                        // WrongNumberOfTags, OtherError and SomeFailures leave previous_result
                        // unchanged and print again on every poll for as long as they last.
                        case AutoUploader.AutoUploadResult.WrongNumberOfTags:
                            console.WriteLine("Wrong number of drivers detected", ConsoleSeverity.Warning);
                            break;
                        case AutoUploader.AutoUploadResult.NotCompatible:
                            // The warning is printed once per run of NotCompatible polls, for
                            // example NotCompatible, NotCompatible, NoTags, NotCompatible prints
                            // it twice.
                            if (previous_result != AutoUploader.AutoUploadResult.NotCompatible)
                            {
                                console.WriteLine("Detected driver is not compatible with loaded configuration. Please remove and try again.",
                                    ConsoleSeverity.Warning);
                            }
                            previous_result = AutoUploader.AutoUploadResult.NotCompatible;
                            break;
                        case AutoUploader.AutoUploadResult.OtherError:
                            console.WriteLine($"Other error occured", ConsoleSeverity.Fail);
                            break;
                        case AutoUploader.AutoUploadResult.SomeFailures:
                            console.WriteLine($"Driver upload failed to driver. Trying again.", ConsoleSeverity.Fail);
                            break;
                    }
                }
                else
                {
                    Thread.Sleep(100);
                }
            }

            console.WriteLine("Escape pressed, exiting...");

            // Leaving with ESC always returns SUCCESS, whatever the failures seen during the
            // session.
            return ZalviRel.ProgramReturnCodes.SUCCESS;
        }

        /// <summary>
        /// Makes one upload attempt and maps its result to a return code, for example NoTags gives
        /// ERROR_DALI_BUS_EMPTY and NotCompatible gives ERROR_DEVICE_NOT_COMPATIBLE.
        /// </summary>
        private ZalviRel.ProgramReturnCodes RunSingleUpload(AutoUploader autoUploader)
        {
            // An empty list means no tag counts as already written by this session.
            List<long> tags_set_written_by_session_during_latest_poll = new List<long>();

            AutoUploader.AutoUploadResponse auto_upload_response =
                autoUploader.AutoUploadForPollingTimerCallbacks(tags_set_written_by_session_during_latest_poll);

            AutoUploader.AutoUploadResult last_call_result = auto_upload_response.result;

            switch (last_call_result)
            {
                case AutoUploader.AutoUploadResult.Success:
                    console.WriteLine("Verify ok!", ConsoleSeverity.Success);
                    return ZalviRel.ProgramReturnCodes.SUCCESS;
                case AutoUploader.AutoUploadResult.NoTags:
                    console.WriteLine("No drivers detected by NFC adapter", ConsoleSeverity.Normal);
                    return ZalviRel.ProgramReturnCodes.ERROR_DALI_BUS_EMPTY;
                case AutoUploader.AutoUploadResult.WrongNumberOfTags:
                    console.WriteLine("Wrong number of drivers detected", ConsoleSeverity.Warning);
                    return ZalviRel.ProgramReturnCodes.ERROR_MULTIPLE_RESPONSE;
                case AutoUploader.AutoUploadResult.NotCompatible:
                    console.WriteLine("Detected driver is not compatible with loaded configuration.",
                        ConsoleSeverity.Warning);
                    return ZalviRel.ProgramReturnCodes.ERROR_DEVICE_NOT_COMPATIBLE;
                case AutoUploader.AutoUploadResult.SomeFailures:
                    console.WriteLine($"Driver upload failed to driver.", ConsoleSeverity.Fail);
                    return ZalviRel.ProgramReturnCodes.ERROR_UNKNOWN;
                case AutoUploader.AutoUploadResult.OtherError:
                // Results with no case of their own, SameTags among them, also end here and return
                // ERROR_UNKNOWN.
                default:
                    console.WriteLine($"Other error occured", ConsoleSeverity.Fail);
                    return ZalviRel.ProgramReturnCodes.ERROR_UNKNOWN;
            }
        }

        /// <summary>
        /// Returns null both when no NFC adapter is found and when more than one is, after printing
        /// why; Run turns either case into ERROR_PORT_NOT_AVAILABLE.
        /// </summary>
        private IPortNFC GetSingleNFCPort()
        {
            var ports = portWatcher.getPorts().Where(e =>
                e is IPortNFC).ToList();

            if (ports.Count() == 0)
            {
                console.WriteLine("No compatible NFC adapter was found. Exiting.",
                    ConsoleSeverity.Fail);
                return null;
            }

            if (ports.Count() > 1)
            {
                console.WriteLine("More than one NFC adapter was found. Please connect only one, and try again.",
                    ConsoleSeverity.Warning);
                return null;
            }

            console.WriteLine("Found NFC adapter", ConsoleSeverity.Normal);

            // The cast cannot fail, because the list was filtered to IPortNFC above.
            return ports.First() as IPortNFC;
        }

        /// <summary>
        /// Reads the configuration file and resolves it to a product description and per-mode group
        /// configs; on any handled failure the first element carries the error code and the rest
        /// are null or 0.
        /// </summary>
        private (
            ZalviRel.ProgramReturnCodes configLoadState,
            ProductDescription productDescription,
            long deviceHexType,
            DriverSoftwareVersion swVersion,
            Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> modeConfigs
            )
            LoadConfiguration(
                IFeaturegroupTransactionInfoStore tis,
                System.Collections.Immutable.ImmutableDictionary<string, FeatureGroup> featureGroups,
                IProductDescriptionProvider descriptionProvider,
                string fileName)
        {
            Configuration driverConfiguration;
            try
            {
                // Only ConfigurationLoadFailedException is handled here; any other exception
                // reaches the catch in Run.
                driverConfiguration = new Configuration(fileName);
            }
            catch (ConfigurationLoadFailedException error)
            {
                // Load errors other than FileNotFound and IllegalFile print nothing and return
                // ERROR_UNKNOWN.
                ZalviRel.ProgramReturnCodes returnStatus =
                    ZalviRel.ProgramReturnCodes.ERROR_UNKNOWN;
                if (error.Error == ConfigurationLoadError.FileNotFound)
                {
                    console.WriteLine($"Given configuration file at {fileName} not found",
                        ConsoleSeverity.Fail);
                    returnStatus =
                        ZalviRel.ProgramReturnCodes.ERROR_FILE_NOT_FOUND;
                }
                else if (error.Error == ConfigurationLoadError.IllegalFile)
                {
                    console.WriteLine("Given configuration file could not be parsed",
                        ConsoleSeverity.Fail);
                    returnStatus =
                        ZalviRel.ProgramReturnCodes.ERROR_ILLEGAL_CONFIGURATION_FILE;
                }

                return (returnStatus, null, 0, null, null);
            }

            // If the GTIN cannot be converted to a number, the exception reaches the catch in Run,
            // which returns ERROR_UNKNOWN.
            long gtin = Convert.ToInt64(driverConfiguration.Gtin);
            ProductDescription productDescription =
                descriptionProvider.GetDeviceInfo(gtin, driverConfiguration.SwVersion);

            // An unknown GTIN and software version pair returns ERROR_DEVICE_NOT_COMPATIBLE
            // without a console message.
            if (productDescription == null)
            {
                return
                    (ZalviRel.ProgramReturnCodes.ERROR_DEVICE_NOT_COMPATIBLE, null, 0, null, null);
            }

            MainConfigLoader loader = new MainConfigLoader(tis, parser, featureGroups);

            // Actual program does not need custom properties
            Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> modeConfigs = 
                loader.LoadConfigFromFile(driverConfiguration, productDescription.ModeDescriptions, false);

            // Only the bare file name is shown, for example "C:\cfg\lamp.xml" is printed as
            // "lamp".
            string filename = System.IO.Path.GetFileNameWithoutExtension(fileName);

            console.WriteLine($"Saved configuration \"{filename}\" for driver {productDescription.Name} loaded succesfully.",
                ConsoleSeverity.Normal);

            // The GTIN goes back as deviceHexType, and Run passes it with the software version to
            // the DriverCompatibilityChecker.
            return (
                configLoadState: ZalviRel.ProgramReturnCodes.SUCCESS,
                productDescription: productDescription,
                deviceHexType: gtin,
                swVersion: driverConfiguration.SwVersion,
                modeConfigs: modeConfigs
            );
        }
    }
}
