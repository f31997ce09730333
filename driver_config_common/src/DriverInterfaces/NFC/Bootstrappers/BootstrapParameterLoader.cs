using driver_config_common.src.Driver.IO;
using driver_config_common.src.Driver.ParameterMaps;

namespace driver_config_common.src.DriverInterfaces.NFC.Bootstrappers
{
    public class BootstrapParameterLoaderFactory : IBootstrapParameterLoaderFactory
    {
        private readonly IParameterMapLoader parameterMapLoader;

        public BootstrapParameterLoaderFactory(ParameterMapLoader parameterMapLoader)
        {
            this.parameterMapLoader = parameterMapLoader;
        }

        /// <summary>
        /// The loader reads through the parameter map of the tag's map version.
        /// </summary>
        public BootstrapParameterLoader GetLoader(MemMapVersions versions, ILiveByteReader reader)
        {
            return new BootstrapParameterLoader(new MappedParameterFinder(parameterMapLoader.GetParameterMap(versions)), reader);
        }
    }

    /// <summary>
    /// Reads a named parameter's bytes straight from the tag, at the address the map gives it.
    /// </summary>
    public class BootstrapParameterLoader
    {
        private readonly MappedParameterFinder finder;
        private readonly ILiveByteReader reader;

        public BootstrapParameterLoader(MappedParameterFinder finder, ILiveByteReader reader)
        {
            this.finder = finder;
            this.reader = reader;
        }

        /// <summary>
        /// Null when the map has no such parameter or the tag read fails.
        /// </summary>
        public byte[] Load(string name)
        {
            var parameter = finder.FindMapParameterByName(name);
            if (parameter?.MemoryAddress == null)
            {
                return null;
            }
            return reader.Read((uint)parameter.MemoryAddress.Value, (uint)parameter.Length);
        }
    }
}
