/*
 * Holds the version identifiers read for a device's parameter memory map: two vendor flags, major
 * and minor numbers, an optional 64-bit id and a product and structure pair. ParameterMapLoader
 * uses the flags and the special major and minor pairs to choose which map to build or which file
 * to open.
 */
namespace driver_config_common.src.Driver.ParameterMaps
{
    public class MemMapVersions
    {
        public MemMapVersions(bool is_infineon_nlm, bool elvotra_map, uint major_, uint minor_, ulong? freedom_id_, UniParameterMapVersions uniParameterMapVersions)
        {
            this.IsNLMMap = is_infineon_nlm;
            this.IsElvotraMap = elvotra_map;
            this.major = major_;
            this.minor = minor_;
            this.freedom_map_id = freedom_id_;
            this.UniParameterMapId = uniParameterMapVersions;
        }

        public bool IsElvotraMap { get; }
        public bool IsNLMMap { get; }
        public uint major { get; }
        public uint minor { get; }
        /// <summary>
        /// Nullable, yet it is read with .Value when the version is 9.9, so it must be set in that
        /// case.
        /// </summary>
        public ulong? freedom_map_id { get; }
        public UniParameterMapVersions UniParameterMapId { get; }

        /// <summary>
        /// Both numbers must match; e.g. 10.9 counts as neither a uni map nor a Freedom map.
        /// </summary>
        public bool IsUniParameterMap => major == 10 && minor == 10;
        public bool IsFreedomParameterMap => major == 9 && minor == 9;
    }

    public class UniParameterMapVersions
    {
        public uint ProductId { get; }
        public ushort StructureId { get; }

        public UniParameterMapVersions(uint productId, ushort structureId)
        {
            this.ProductId = productId;
            this.StructureId = structureId;
        }

    }
}
