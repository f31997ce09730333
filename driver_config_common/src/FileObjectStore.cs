/*
 * Locates and loads the device descriptions file, and defines the names, paths and factories built
 * around it. LoadFiles picks one of three paths, deserializes the JSON into AppConfigDefinition
 * with Json.NET, and then raises OnFilesUpdated. The factory interface builds the components that
 * depend on the loaded store, such as product description providers and config loaders.
 */
namespace driver_config_common
{
    /// <summary>
    /// LoadFiles reads OverrideDeviceConfigPath, ReadableDeviceConfigPath and
    /// InstallationConfigFilesPath from here.
    /// </summary>
    public interface IFileNames
    {
        string OverrideDeviceConfigPath { get; }
        string logging_path { get; }
        string logging_file { get; }
        string cloud_programversioninfo { get; }
        string cloud_deviceconfig_path { get; }

        string appAppdataFolder { get; }

        string BackupDriverDescriptionsFolder { get; }
        string InstallationConfigFilesPath { get; }
        string ReadableDeviceConfigPath { get; }
    }

    public interface IAppNames
    {
        string AppName { get; }
        string AppNameCompact { get; }
    }

    /// <summary>
    /// Each Create method builds one component from the store or from objects derived from it, so
    /// the store should be loaded before these are called.
    /// </summary>
    public interface IFileObjectDependentFactory
    {
        src.Driver.IO.IFeaturegroupTransactionInfoStore CreateStore(IFileObjectStore fos);
        src.Driver.IProductDescriptionLoader CreateLoader(src.Driver.IProductDescriptionProvider pdp);
        src.Driver.IProductDescriptionProvider CreateProductDescriptionProvider(IFileObjectStore fs);

        src.Driver.IO.InfineonNLM.InfineonNFCFullParameterUploader CreateInfineonNFCFullParameterUploader(System.Collections.Immutable.ImmutableDictionary<string, src.Driver.Features.FeatureGroup> featureGroups);

        src.Driver.Config.IMainConfigLoader CreateMainConfigLoader(src.Driver.IO.IFeaturegroupTransactionInfoStore tis, src.Driver.IO.IParser pa, System.Collections.Immutable.ImmutableDictionary<string, src.Driver.Features.FeatureGroup> groups);
    }

    public interface IFileObjectStore
    {
        /// <summary>
        /// Raised after a load has replaced the loaded values.
        /// </summary>
        event System.Action OnFilesUpdated;

        void LoadFiles();

        LanguageDefinition language { get; }

        AppConfigDefinition deviceDescriptions { get; }

        bool overrideDeviceDescriptions { get; }

        /// <summary>
        /// Becomes true only after a successful load and is never reset.
        /// </summary>
        bool has_loaded { get; }
    }

    /// <summary>
    /// The device descriptions file: the products by GTIN, and the feature groups they are made of.
    /// </summary>
    public class AppConfigDefinition
    {
        /// <summary>
        /// Required.Always makes deserialization throw if the devices key is absent or null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("devices", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<src.Driver.ProductDescription>> devices { get; set; }

        /// <summary>
        /// Same rule as devices: the featureGroups key must be present and not null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("featureGroups", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Immutable.ImmutableDictionary<string, src.Driver.Features.FeatureGroup> featureGroups { get; set; }
    }

    public class FileObjectStore : IFileObjectStore
    {
        /// <summary>
        /// Used only for the installed fallback, joined to InstallationConfigFilesPath.
        /// </summary>
        public static readonly string DeviceDescriptionsFileName = "devices.json";

        private readonly IFileNames fileNames;

        public FileObjectStore(IFileNames fileNames)
        {
            this.fileNames = fileNames;
        }

        public event System.Action OnFilesUpdated;

        public LanguageDefinition language { get; private set; }
        public AppConfigDefinition deviceDescriptions { get; private set; }
        public bool overrideDeviceDescriptions { get; private set; }
        public bool has_loaded { get; private set; }

        /// <summary>
        /// Reads the override file when there is one, else the copy kept up to date in the user's
        /// folder, else the one installed with the program. A missing or broken file throws.
        /// </summary>
        public void LoadFiles()
        {
            // This is set before the file is read, so it stays true even if reading the override
            // file throws.
            overrideDeviceDescriptions = System.IO.File.Exists(fileNames.OverrideDeviceConfigPath);
            string path = overrideDeviceDescriptions ? fileNames.OverrideDeviceConfigPath
                : System.IO.File.Exists(fileNames.ReadableDeviceConfigPath) ? fileNames.ReadableDeviceConfigPath
                : System.IO.Path.Combine(fileNames.InstallationConfigFilesPath, DeviceDescriptionsFileName);

            // If this throws, has_loaded and language keep their earlier values and no event is
            // raised.
            deviceDescriptions = Newtonsoft.Json.JsonConvert.DeserializeObject<AppConfigDefinition>(System.IO.File.ReadAllText(path));
            // Each load replaces language with a fresh instance.
            language = new LanguageDefinition();
            has_loaded = true;
            // Raised last, so subscribers see deviceDescriptions, language and has_loaded already
            // updated.
            OnFilesUpdated?.Invoke();
        }
    }
}
