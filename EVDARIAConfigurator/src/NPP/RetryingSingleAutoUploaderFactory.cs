/*
 * Builds the uploader used for automatic NFC programming. It assembles a SingleAutoUploader from
 * the caller's configuration and services together with the parser and parameter-map loader held
 * since construction. It then returns that uploader wrapped in a RetryingSingleAutoUploader. The
 * public method hands all assembly to the private one and only adds the wrapper. Each call creates
 * fresh helper objects, so uploaders share nothing except what the caller passes in and the two
 * constructor dependencies.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Elvotra;
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.Features;
using driver_config_common.src.Driver.IO;
using driver_config_common.src.Driver.IO.InfineonNLM;
using driver_config_common.src.Driver.ParameterMaps;
using driver_config_common.src.DriverInterfaces.NFC;

namespace NPP
{
    public class RetryingSingleAutoUploaderFactory : ISingleAutoUploaderFactory
    {
        /// <summary>
        /// Both fields are set once in the constructor and reused by every uploader this factory
        /// builds.
        /// </summary>
        private readonly IParser parser;
        private readonly IParameterMapLoader parameterMapLoader;
        
        public RetryingSingleAutoUploaderFactory(IParser parser, IParameterMapLoader parameterMapLoader)
        {
            this.parser = parser;
            this.parameterMapLoader = parameterMapLoader;
        }
        
        /// <summary>
        /// Parameters are renamed on the way through. scriptGroupExecutor arrives as upUploader and
        /// is passed as exec. scriptGroupStore arrives as txInfoStore and is passed to the
        /// downloader as tis.
        /// </summary>
        private ISingleAutoUploader CreateNormalSingleAutoUploader(
            Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> config, 
            IProductDescriptionProvider productDescriptionProvider,
            IUniversalParameterUploader upUploader,
            IFeaturegroupTransactionInfoStore txInfoStore,
            IImmutableDictionary<string, FeatureGroup> featureGroups,
            CheckDriverProgrammingStatusBy checkProgrammed,
            List<long> all_programmed_serials)
        {
            ProductDescriptionLoader descriptionLoader = new ProductDescriptionLoader(parameterMapLoader, productDescriptionProvider);
            
            // A factory is passed rather than a verifier, so the uploader can build a new
            // ConfigurationVerifier from whatever mode descriptions it holds at the moment it
            // needs one.
            var verifierFunc = new System.Func<Dictionary<DriverMode, Dictionary<GroupInstance, InstanceDescription>>, IConfigurationVerifier>(
                modeDescriptions => new ConfigurationVerifier(modeDescriptions));
            
            var bufferOptimizer = new BufferWriteOptimizer(4);
            // This one calculator instance goes to both the parameter downloader and the uploader,
            // so the two share it.
            var modeAvailabilityCalculator = new AvailableModeCalculator();
            // This object reads the driver's current parameters back; the uploader uses it to
            // compare and verify.
            UniversalParameterDownloader paramDownloader =
                new UniversalParameterDownloader(
                    tis: txInfoStore,
                    ipl: new InfineonParameterLoader(),
                    p: parser,
                    fgs: featureGroups,
                    modeCalc: modeAvailabilityCalculator );
            // all_programmed_serials is handed on as the same List object, not a copy. The final
            // positional callback ignores its argument and does nothing.
            return new SingleAutoUploader(
                mainConfig: config,
                pdl: descriptionLoader,
                uParamDownloader: paramDownloader,
                exec: upUploader,
                get_cv: verifierFunc,
                opt: bufferOptimizer,
                availableModeCalculator: modeAvailabilityCalculator,
                checkDriverVia: checkProgrammed,
                all_serials: all_programmed_serials,
                (serial) => { });
        }
        
        public ISingleAutoUploader CreateSingleAutoUploader(
            Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> config, 
            IProductDescriptionProvider productDescriptionProvider,
            IUniversalParameterUploader scriptGroupExecutor,
            IFeaturegroupTransactionInfoStore scriptGroupStore,
            IImmutableDictionary<string, FeatureGroup> featureGroups,
            CheckDriverProgrammingStatusBy checkProgrammed,
            List<long> all_programmed_serials)
        {
            // The retrying wrapper receives the fully built uploader, so callers only ever hold
            // the wrapper.
            return new RetryingSingleAutoUploader(
                CreateNormalSingleAutoUploader(config, productDescriptionProvider, scriptGroupExecutor, scriptGroupStore, featureGroups, checkProgrammed, all_programmed_serials));
        }
    }
}
