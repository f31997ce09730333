namespace driver_config_common
{
    /// <summary>
    /// File and folder locations the program reads and writes.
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
    /// Builds services that need an IFileObjectStore or the objects that come from it.
    /// </summary>
    public interface IFileObjectDependentFactory
    {
        src.Driver.IO.IFeaturegroupTransactionInfoStore CreateStore(IFileObjectStore fos);
        src.Driver.IProductDescriptionLoader CreateLoader(src.Driver.IProductDescriptionProvider pdp);
        src.Driver.IProductDescriptionProvider CreateProductDescriptionProvider(IFileObjectStore fs);

        src.Driver.IO.InfineonNLM.InfineonNFCFullParameterUploader CreateInfineonNFCFullParameterUploader(System.Collections.Immutable.ImmutableDictionary<string, src.Driver.Features.FeatureGroup> featureGroups);

        src.Driver.Config.IMainConfigLoader CreateMainConfigLoader(src.Driver.IO.IFeaturegroupTransactionInfoStore tis, src.Driver.IO.IParser pa, System.Collections.Immutable.ImmutableDictionary<string, src.Driver.Features.FeatureGroup> groups);
    }

    /// <summary>
    /// Loaded description and language files; OnFilesUpdated fires when they change.
    /// </summary>
    public interface IFileObjectStore
    {
        event System.Action OnFilesUpdated;

        void LoadFiles();

        LanguageDefinition language { get; }

        AppConfigDefinition deviceDescriptions { get; }

        bool overrideDeviceDescriptions { get; }

        /// <summary>
        /// Tells whether LoadFiles has already run.
        /// </summary>
        bool has_loaded { get; }
    }

}
