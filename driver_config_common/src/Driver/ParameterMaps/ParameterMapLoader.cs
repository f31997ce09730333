/*
 * Turns a device's memory map versions into a ParameterMap. For NLM and non-elvotra versions it
 * returns an empty map of the matching type without touching disk. For elvotra versions it reads a
 * JSON file under the configured installation folder. The subfolder and file name come from the
 * Freedom id, then the uni product and structure pair, then the plain major and minor numbers, in
 * that order of precedence.
 */
using driver_config_common.src.Driver.DeviceParameterMaps;
using System;
using System.IO;
using NLog;

namespace driver_config_common.src.Driver.ParameterMaps
{
    public class ParameterMapLoader : IParameterMapLoader
    {

        /// <summary>
        /// Root folder under which the ParameterMemoryMaps directory is expected. Every map path
        /// starts here.
        /// </summary>
        private readonly string installationConfigFilesPath;
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public ParameterMapLoader(string installationConfigFilesPath)
        {
            this.installationConfigFilesPath = installationConfigFilesPath;
        }

        public ParameterMap GetParameterMap(MemMapVersions versions)
        {
            // The NLM flag is tested first, since NLM tags clear the elvotra flag; only elvotra maps
            // are read from a file.
            if (versions.IsNLMMap)
            {
                return new ParameterMap(ParameterMap.Map_Type.NLM, new ParameterMap.Parameter[] { });
            }
            else if (!versions.IsElvotraMap)
            {
                return new ParameterMap(ParameterMap.Map_Type.EVDARIA, new ParameterMap.Parameter[] { });
            }
            else
            {
                string path;
                
                // Freedom 9.9 and uni 10.10 need different major numbers, so at most one branch
                // matches.
                if (versions.IsFreedomParameterMap)
                {
                    // Reading .Value throws InvalidOperationException if the id is null. The
                    // ushort cast keeps only bits 32 to 47.
                    ushort structureID = (ushort)(versions.freedom_map_id.Value >> 32);
                    // The lower 32 bits give the product ID. Example: 0x0000000200001234 gives
                    // product 4660 and structure 2.
                    uint productID = (uint)(versions.freedom_map_id.Value & uint.MaxValue); //mask off structure ID
                    string file_name = $"Parameters_{productID}_{structureID}.json";

                    path = Path.Combine(this.installationConfigFilesPath, "ParameterMemoryMaps", "Freedom",  file_name);
                }
                else if (versions.IsUniParameterMap)
                {
                    // E.g. product 17 with structure 3 reads
                    // UniParameterMaps/Parameters_17_3.json.
                    string file_name = $"Parameters_{versions.UniParameterMapId.ProductId}_{versions.UniParameterMapId.StructureId}.json";

                    path = Path.Combine(this.installationConfigFilesPath, "ParameterMemoryMaps", "UniParameterMaps", file_name);
                }
                else
                {
                    // E.g. version 3.1 reads ParameterMemoryMaps/Parameters_3_1.json directly,
                    // without a vendor subfolder.
                    string file_name = $"Parameters_{versions.major}_{versions.minor}.json";

                    path = Path.Combine(this.installationConfigFilesPath, "ParameterMemoryMaps", file_name);
                }

                logger.Debug("Reading parameter map file " + Path.GetFileName(path));

                // File.ReadAllText throws for a missing file, so an unmapped version surfaces as
                // an exception and not as an empty map. The text and the major and minor numbers
                // go to ParameterMap.
                return new ParameterMap(File.ReadAllText(path), versions.major, versions.minor);
            }
        }
    }
}
