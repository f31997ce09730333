/*
 * Resolves a parameter from a list of candidate names, then hands the read or write to the change
 * executor, which does the device access and decides how as_bytes is treated. If no candidate name
 * exists, the finder throws ArgumentException before the executor is called.
 */
using System.Collections.Generic;
using NLog;
using driver_config_common.src.Driver.DeviceParameterMaps;
using driver_config_common.src.DriverInterfaces;
using driver_config_common.src.DriverInterfaces.DALI;

namespace driver_config_common.src.Driver.IO
{
    public class MappedParameterOperator : IMappedParameterOperator
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private MultipleOptionParameterFinder parameter_finder;
        IMappedParameterChangeExecutor mappedParameterExecutor;

        public MappedParameterOperator
                ( MultipleOptionParameterFinder parameter_finder_
                , IMappedParameterChangeExecutor mappedParameterExecutor_)
        {
            parameter_finder = parameter_finder_;
            mappedParameterExecutor = mappedParameterExecutor_;
        }

        public object Read(IEnumerable<string> parameter_map_ids, bool as_bytes)
        {
            var found_parameter = parameter_finder.FindMappedParameter(parameter_map_ids);
            return mappedParameterExecutor.ReadMappedParameterValue(found_parameter, as_bytes);
        }

        public void Write(IEnumerable<string> parameter_map_ids, object value, bool as_bytes)
        {
            var found_parameter = parameter_finder.FindMappedParameter(parameter_map_ids);
            // Calling GetType here means a null value throws NullReferenceException before
            // anything is written.
            logger.Trace($"Write value {value}, type {value.GetType()} to parameter id '{found_parameter.Name}'");

            mappedParameterExecutor.WriteMappedParameterValue(found_parameter, value, as_bytes);
        }

    }
}
