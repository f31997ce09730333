/*
 * Builds the objects one group instance needs to read and write mapped parameters. The map is
 * first cut down to that instance's fields; then an NFC or DALI change executor is created and
 * paired with a finder chain in a MappedParameterOperator. On NFC the endpoint and close action
 * come back null. On DALI the executor opens banks on demand through the bank opener, and
 * CloseAllBanks is returned for the caller to run once writes are done.
 */
using driver_config_common.src.Driver.DeviceParameterMaps;
using driver_config_common.src.DriverInterfaces;
using driver_config_common.src.DriverInterfaces.DALI;
using System;
using System.Linq;

namespace driver_config_common.src.Driver.IO
{
    public class InstanceMappedParameterOperatorCreator
    {
        public static (IMappedParameterOperator, IDaliEndpoint, Action) Create
            (IHardwareInterfaces hw, ParameterMap map, bool viaNFC, GroupInstance instance)
        {
            IDaliEndpoint dali_endpoint = null;
            Action close_banks_function = null;
            
            //filter map to include required fields
            ParameterMapFilter filter = new ParameterMapFilter();
            ParameterMap filtered_map = filter.GetMapForGroupInstance(instance, map);

            IMappedParameterChangeExecutor mapped_parameter_executor;
            if (viaNFC)
            {
                mapped_parameter_executor = new NFCMappedParameterChangeExecutor(filtered_map, hw.Buffer);
            }
            else
            {
                if( instance == GroupInstance.Shared)
                {
                    // The shared instance uses whichever endpoint enumerates first; with no
                    // endpoints, First throws InvalidOperationException.
                    dali_endpoint = hw.DaliEndpoints.First().Value;
                }
                else
                {
                    // Other instances pick the endpoint keyed by the enum member's name.
                    dali_endpoint = hw.DaliEndpoints[instance.ToString()];
                }

                DaliBankOpener bank_opener = new DaliBankOpener(dali_endpoint);
                mapped_parameter_executor = new DaliMappedParameterChangeExecutor(filtered_map, dali_endpoint, bank_opener.OpenBank);
                close_banks_function = bank_opener.CloseAllBanks;
            }

                return (new MappedParameterOperator(
                                                        new MultipleOptionParameterFinder(
                                                            new MappedParameterFinder(filtered_map)),
                                                        mapped_parameter_executor
                                                    ),
                        dali_endpoint,
                        close_banks_function
                        );
        }
    }
}
