/*
 * Loads a driver configuration from a JSON file into a map from DriverMode to GroupInstance to
 * IInstanceConfig. The constructor tries the version 2 layout first and falls back to version 1,
 * which is converted into the same map. WriteToFile writes back in the version 2 layout. For the
 * GTIN in LL50iC_FD_GTIN, the in-memory Default mode keeps its parameters under Instance0, while
 * files hold them under Instance1, so MakeInternalChanges50iCFD moves them on load and moves them
 * back on a deep copy before writing. A second constructor builds the object straight from values,
 * with no file involved.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace driver_config_common.src.Driver.Config {
    public class Configuration {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Compared against Gtin on both the load and the write paths to choose the special
        /// instance handling.
        /// </summary>
        private const String LL50iC_FD_GTIN = "6418488577800";

        /// <summary>
        /// LoadV2Configuration requires exactly this value, WriteToFile writes it, and
        /// LoadV1Configuration rejects anything above 1.
        /// </summary>
        public static readonly int FormatVersion = 2;

        public String Gtin { get; set; }
        public DriverSoftwareVersion SwVersion { get; set; }
        public Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> Parameters { get; set; }

        /// <summary>
        /// Set only by the file constructor, and only when the V1 path succeeded. It stays false
        /// for V2 files and for the value constructor.
        /// </summary>
        public bool RequiredConversion { get; } = false;

        /// <summary>
        /// Any ConfigurationLoadFailedException thrown inside a loader, such as for a bad software
        /// version, leaves the constructor at once, without trying the other format.
        /// </summary>
        public Configuration(string filename) {
            ( ConfigurationLoadError? LoadError, String ConfigurationStr ) = SafeFileToStringLoader.LoadFile( filename );
            if ( LoadError != null ) {
                // The cast unwraps the nullable error value, which the check above has shown to be
                // set.
                throw new ConfigurationLoadFailedException( ( ConfigurationLoadError )LoadError );
            }

            // V2 goes first. A file whose format version is 2 would fail the V1 check anyway.
            if ( LoadV2Configuration( ConfigurationStr ) ) {
                return;
            }

            if ( LoadV1Configuration( ConfigurationStr )) {                
                RequiredConversion = true;
                return;
            };

            // Reached when neither loader accepted the text. For example, format version 3 fails
            // the V2 test (not 2) and the V1 test (above 1).
            throw new ConfigurationLoadFailedException( ConfigurationLoadError.IllegalFile );

        }

        /// <summary>
        /// Returns false when the text is not a parseable V1 document. It throws only for an
        /// unparseable software version or for an unknown key in the special-GTIN conversion.
        /// </summary>
        private bool LoadV1Configuration( String configurationStr ) {

            List<String> deSerErrors = new List<String>();

            // The handler records each error and marks it handled, so Json.NET keeps going instead
            // of throwing. Any recorded error then makes the method log them all and return false.
            var deserializedConfig = JsonConvert.DeserializeObject <SerializableConfigurationV1>( configurationStr, new JsonSerializerSettings {
                Error = ( sender, args ) => {
                    deSerErrors.Add( args.ErrorContext.Error.Message );
                    args.ErrorContext.Handled = true;
                }
            } );

            if ( deSerErrors.Count > 0) {
                foreach ( String error in deSerErrors ) {
                    logger.Error( "Error parsing device config file: " + error );
                }
                return false;
            }

            // A null result, such as from a JSON null document, is treated as not V1.
            if ( deserializedConfig == null ) {
                return false;
            }

            if ( deserializedConfig.FormatVersion > 1 ) {
                logger.Error("Formatversion > 1, not a v1 configuration");
                return false;
            }


            Gtin = deserializedConfig.Gtin;
            // "---" and null both leave SwVersion null, so a later WriteToFile writes a null
            // software version.
            if ( ( deserializedConfig.SwVersion != null ) && deserializedConfig.SwVersion != "---" ) {
                try {
                    SwVersion = new DriverSoftwareVersion( deserializedConfig.SwVersion );
                }
                catch ( ArgumentException ) {
                    logger.Error( "Invalid SoftwareVersion in config file" );
                    throw new ConfigurationLoadFailedException( ConfigurationLoadError.IllegalFile );
                }
            }

            var GTINs_HeDa = new String[] { "6418488575608", "6418488575707", "6418488575806", "6418488575905" };
            // Chooses the V1 conversion by GTIN: the special GTIN, the four listed GTINs, or
            // everything else under Default/Instance1.
            if ( Gtin == LL50iC_FD_GTIN ) {
                Parameters = CopyV1Parameters50iCFD( deserializedConfig );
            } else if ( GTINs_HeDa.Contains( Gtin ) ) {
                Parameters = CopyV1ParametersHeDa( deserializedConfig );
            } else {
                Parameters = CopyV1ParametersToDefaultInstance1( deserializedConfig );
            }

            logger.Debug( "Succesfully loaded V1 configuration" );

            return true;
        }

        /// <summary>
        /// Splits every V1 parameter into two instance configs under Default mode only. The six
        /// listed keys go to Instance1 and all other keys go to Shared. For example, "maxLevel"
        /// lands in Instance1 and "outputCurrent" lands in Shared.
        /// </summary>
        private Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> CopyV1ParametersHeDa( SerializableConfigurationV1 configuration ) {
            String[] instance_2_keys = { "maxLevel", "linearDimmingCurve", "minLevel", "systemFailureLevel", "powerOnLevel", "switch_control_settings_1_swc_poll" };

            Dictionary<String, Object> params_instance1 = new Dictionary<String, Object>();
            Dictionary<String, Object> params_instance2 = new Dictionary<String, Object>();

            foreach (var configurationParameter in configuration.Parameters) {
                if ( instance_2_keys.Contains( configurationParameter.Key ) ) {
                    params_instance2.Add( configurationParameter.Key, configurationParameter.Value );
                } else {
                    params_instance1.Add( configurationParameter.Key, configurationParameter.Value );
                }
            }

            Dictionary<GroupInstance, IInstanceConfig> params_instance = new Dictionary<GroupInstance, IInstanceConfig>();
            params_instance.Add( GroupInstance.Shared, new InstanceConfig( params_instance1 ) );
            params_instance.Add( GroupInstance.Instance1, new InstanceConfig( params_instance2 ) );

            Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> parameters = new Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>>();
            parameters.Add( DriverMode.Default,  params_instance );

            return parameters;
        }
        
        /// <summary>
        /// Builds three modes, each holding exactly one instance config. The key classification
        /// comes from GetModeForParamKey50iCFD, which throws for keys it does not list.
        /// </summary>
        private Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> CopyV1Parameters50iCFD( SerializableConfigurationV1 configuration ) {
            // Parameters only for the default mode go here
            Dictionary<String, Object> params_instance0 = new Dictionary<String, Object>();
            // Parameters common to tw and cd, and those only for tw go here 
            Dictionary<String, Object> params_instance1 = new Dictionary<String, Object>();
            // Parameters common to tw and cd, and those only for cd go here
            Dictionary<String, Object> params_instance2 = new Dictionary<String, Object>();

            foreach ( var config_parameter in configuration.Parameters ) {
                var ( isCommon, mode ) = GetModeForParamKey50iCFD( config_parameter.Key );
                // A common key is copied into both the TunableWhite and the DualChannel
                // dictionaries, never into the Default one.
                if ( isCommon ) {
                    params_instance1.Add( config_parameter.Key, config_parameter.Value );
                    params_instance2.Add( config_parameter.Key, config_parameter.Value );                    
                    continue;
                }
                if ( mode == DriverMode.Default) {
                    params_instance0.Add( config_parameter.Key, config_parameter.Value );
                } else if ( mode == DriverMode.DualChannel ) {
                    params_instance2.Add( config_parameter.Key, config_parameter.Value );
                } else if ( mode == DriverMode.TunableWhite ) {
                    params_instance1.Add( config_parameter.Key, config_parameter.Value );
                } else {
                    throw new Exception("Unknown mode encountered");
                }
            }

            // Each dictionary is wrapped in its own InstanceConfig, so the three modes do not
            // share a config object.
            InstanceConfig config0 = new InstanceConfig( params_instance0 );
            InstanceConfig config1 = new InstanceConfig( params_instance1 );
            InstanceConfig config2 = new InstanceConfig( params_instance2 );            

            // The Default mode keeps its parameters under Instance0, where the V2 load path moves
            // them too; the other modes keep theirs under Instance1.
            Dictionary<GroupInstance, IInstanceConfig> params_instance_Special = new Dictionary<GroupInstance, IInstanceConfig>();
            params_instance_Special.Add(GroupInstance.Instance0, config0);
            
            Dictionary<GroupInstance, IInstanceConfig> params_instance_TW = new Dictionary<GroupInstance, IInstanceConfig>();
            params_instance_TW.Add(GroupInstance.Instance1, config1);
            
            Dictionary<GroupInstance, IInstanceConfig> params_instance_CD = new Dictionary<GroupInstance, IInstanceConfig>();
            params_instance_CD.Add(GroupInstance.Instance1, config2);

            var parameters = new Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>>();
            parameters.Add(DriverMode.Default, params_instance_Special);
            parameters.Add(DriverMode.TunableWhite, params_instance_TW);
            parameters.Add(DriverMode.DualChannel, params_instance_CD);
            return parameters;
        }

        // Returns whether or not this paramater is common accross all modes and the mode this paramater belongs to
        private ( bool, DriverMode ) GetModeForParamKey50iCFD(string key) {
            // "outputCurrent" is the only key reported as common. The mode returned with it is
            // ignored by the caller, which only looks at the flag.
            if (key == "outputCurrent") {
                return ( true, DriverMode.Default );
            };
            // The lists are checked in order, 0, then 1, then 2. A key found in none of them
            // throws a plain Exception, which escapes the constructor rather than a
            // ConfigurationLoadFailedException. For example, "ch1Tc" maps to TunableWhite and
            // "multich_ch0_scale" maps to DualChannel.
            string[] instance_0_keys = { "internal_thermal_prot_disabled", "internal_thermal_prot_derating_temp", "internal_thermal_prot_shutdown_temp", "internal_thermal_prot_derating_level", "freedomDriverControlMode", "oemGtin", "oemIdNumber", "cloStartLevel", "cloLifeTime", "dc_detection_allow_dimming", "dc_detection_disable", "dc_detection_level_to_set" };
            string[] instance_1_keys = { "linearDimmingCurve", "minLevel", "maxLevel", "ch1Tc", "ch2Tc", "ch1Ty", "ch2Ty", "powerOnColourTc", "powerOnLevel" };
            string[] instance_2_keys = { "multich_ch0_scale", "multich_ch1_scale", "DualChannel_Settings_PoLL_Enabled", "DualChannel_Settings_PoLL_ch0", "DualChannel_Settings_PoLL_ch1" };

            if (instance_0_keys.Contains(key)) {
                return ( false, DriverMode.Default );
            }
            if (instance_1_keys.Contains(key)) {
                return ( false, DriverMode.TunableWhite );
            }
            if (instance_2_keys.Contains(key)) {
                return ( false, DriverMode.DualChannel );
            }
            throw new Exception("Unknown key found when converting 50iCFD configuration");
        }

        /// <summary>
        /// All V1 parameters go into one InstanceConfig under Default mode and Instance1, with no
        /// key filtering.
        /// </summary>
        private Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> CopyV1ParametersToDefaultInstance1( SerializableConfigurationV1 configuration ) {
            Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> parameters = new Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>>();
            InstanceConfig configDefaultInstance1 = new InstanceConfig( configuration.Parameters );
            parameters.Add( DriverMode.Default, new Dictionary<GroupInstance, IInstanceConfig>() { { GroupInstance.Instance1, configDefaultInstance1 } } ); 
            return parameters;
        }

        /// <summary>
        /// Uses the same error collection as LoadV1Configuration, but requires the format version
        /// to equal exactly 2. Unlike V1, it has no "---" check before parsing the software
        /// version.
        /// </summary>
        private bool LoadV2Configuration(String configurationStr) {
            List<String> deSerErrors = new List<String>();

            var deserializedConfig = JsonConvert.DeserializeObject<SerializableConfigurationV2>( configurationStr, new JsonSerializerSettings {
                Error = ( sender, args ) => {
                    deSerErrors.Add( args.ErrorContext.Error.Message );
                    args.ErrorContext.Handled = true;
                }
            } );

            if ( deSerErrors.Count > 0 ) {
                foreach ( String error in deSerErrors ) {
                    logger.Error( "Error parsing device config file: " + error );
                }
                return false;
            }

            if ( deserializedConfig == null ) {
                return false;
            }

            // V1 files fail here, which sends the constructor on to LoadV1Configuration.
            if ( deserializedConfig.FormatVersion != FormatVersion ) {
                logger.Error("Formatversion not 2" );
                return false;
            }

            Gtin = deserializedConfig.Gtin;
            if ( ( deserializedConfig.SwVersion != null ) ) {
                try {
                    SwVersion = new DriverSoftwareVersion( deserializedConfig.SwVersion );
                }
                catch ( ArgumentException ) {
                    logger.Error( "Invalid SoftwareVersion in config file" );
                    throw new ConfigurationLoadFailedException( ConfigurationLoadError.IllegalFile );
                }
            }

            // For the special GTIN the parsed map is adjusted afterwards, moving Default/Instance1
            // to Default/Instance0.
            if (Gtin == LL50iC_FD_GTIN) {
                Parameters = GetV2InternalParameters50iCFD( deserializedConfig );
            } else {
                Parameters = GetV2Parameters(deserializedConfig);
            }

            logger.Debug( "Succesfully loaded V2 configuration" );

            return true;
        }

        /// <summary>
        /// Builds the map the ordinary way, then relocates the Default mode's instance into its
        /// in-memory slot.
        /// </summary>
        private Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> GetV2InternalParameters50iCFD( SerializableConfigurationV2 configuration ) {
            var parameters = GetV2Parameters( configuration );            
            MakeInternalChanges50iCFD( parameters, true );
            return parameters;
        }

        /// <summary>
        /// With deserializing true it moves Default/Instance1 to Default/Instance0, and with false
        /// it moves it back. Only the Default mode is touched, and nothing changes if the source
        /// instance is absent. The map must contain a Default mode, or the indexer throws. Add
        /// throws if the target instance already exists. For example, Default{Instance1:X} becomes
        /// Default{Instance0:X} on load, and the reverse happens on write.
        /// </summary>
        private static void MakeInternalChanges50iCFD(Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> internal_config, bool deserializing) {
            var from_instance = deserializing ? GroupInstance.Instance1 : GroupInstance.Instance0;
            var to_instance = deserializing ? GroupInstance.Instance0 : GroupInstance.Instance1;
            // To hack around parameters meant to be instance 0, but present in instance 1, we move the instance in the model
            if ( internal_config[ DriverMode.Default ].ContainsKey( from_instance ) ) {
                var value = internal_config[ DriverMode.Default ][ from_instance ];
                internal_config[ DriverMode.Default ].Remove( from_instance );
                internal_config[ DriverMode.Default ].Add( to_instance, value );
            }
        }

        /// <summary>
        /// Rebuilds the nested map mode by mode and instance by instance, wrapping each inner
        /// parameter set in a new InstanceConfig. The mode and instance keys are kept as they
        /// appear in the file.
        /// </summary>
        private Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> GetV2Parameters( SerializableConfigurationV2 configuration ) {
            var ret = new Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>>();
            
            foreach ( var mode in configuration.Parameters.Keys ) {
                Dictionary<GroupInstance, IInstanceConfig> groupInstance = new Dictionary<GroupInstance, IInstanceConfig>();
                foreach ( var instance in configuration.Parameters[mode].Keys ) {
                    var serializable_config = new InstanceConfig( configuration.Parameters[mode][instance] );                    
                    groupInstance.Add( instance, serializable_config );
                }
                ret.Add(mode, groupInstance);
            }

            return ret;
        }

        /// <summary>
        /// Always writes the version 2 layout as indented JSON. File.WriteAllText replaces any
        /// existing file at the path.
        /// </summary>
        public void WriteToFile(String path_to_write) {
            Dictionary<DriverMode, Dictionary<GroupInstance, Dictionary<string, object>>> serializable_params;
            if ( Gtin == LL50iC_FD_GTIN ) {
                // Working on a deep copy keeps this object's Parameters in the Instance0 layout
                // after writing, so a later WriteToFile or in-memory use sees the same state.
                var internal_parameters = ElvotraExtensions.DeepCopy( Parameters );
                MakeInternalChanges50iCFD( internal_parameters, false );
                serializable_params = internal_parameters.GetSerializableConfig();
            } else {
                serializable_params = Parameters.GetSerializableConfig();
            }

            var serializableConfiguration = new SerializableConfigurationV2() {
                FormatVersion = Configuration.FormatVersion,
                Gtin = Gtin,
                SwVersion = SwVersion?.ToString(),
                Parameters = serializable_params
            };

            var configurationStr = JsonConvert.SerializeObject( serializableConfiguration, Formatting.Indented );
            File.WriteAllText( path_to_write, configurationStr );
        }

        /// <summary>
        /// RequiredConversion stays false here. Parameters holds the caller's dictionary reference
        /// itself. gtin.ToString() gives the plain decimal form, so the special-GTIN handling
        /// applies when the number equals that constant.
        /// </summary>
        public Configuration ( long gtin, DriverSoftwareVersion swVersion, Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> parameters ) { 
            Gtin = gtin.ToString();
            SwVersion = swVersion;
            Parameters = parameters;
        }
    }
}
