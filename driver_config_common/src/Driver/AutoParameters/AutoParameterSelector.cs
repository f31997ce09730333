/*
 * Filters a configured list of parameter definitions down to those whose parameter-map ids are all
 * available on the chosen access path. Select checks each definition in the order given to the
 * constructor. It narrows the map entries to usable candidates and keeps a definition only when
 * every one of its ids is among them. The returned list is new, but it holds the same definition
 * objects.
 */
using driver_config_common.src.Driver.DeviceParameterMaps;
using driver_config_common.src.Driver.Features;
using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.Driver.AutoParameters
{
    public class AutoParameterSelector : IAutoSmartDataSelector
    {
        private readonly List<IBasedOnParameterIds> parameters;

        public AutoParameterSelector(List<IBasedOnParameterIds> smartParams)
        {
            parameters = smartParams;
        }

        public List<IBasedOnParameterIds> Select(IEnumerable<ParameterMap.Parameter> map_params, bool for_nfc)
        {
            // For NFC, only entries stored in EEPROM count and the DALI address rule is dropped;
            // otherwise any entry counts but it must have both a DALI bank and a DALI address.
            bool allow_all_parameters = !for_nfc;
            bool restrict_to_direct_access = !for_nfc;

            List<IBasedOnParameterIds> toBeIncludedParams = new List<IBasedOnParameterIds>();
            foreach (IBasedOnParameterIds param in parameters)
            {
                // The query is deferred, so it runs again for Count() and again for each Any() in
                // the helper.
                var suitable_parameters = map_params
                    .Where(a => a.InEeprom || allow_all_parameters)
                    .Where(a => param.PmIds.Contains(a.Name));
                if(restrict_to_direct_access)
                {
                    suitable_parameters = suitable_parameters.Where(a => a.DaliBank != null && a.DaliAddress != null);
                }

                // All included
                if (suitable_parameters.Count() != 0)
                {
                    // With a single id, a non-empty candidate set already proves that id was
                    // found; a definition with no ids never gets here because its candidate set is
                    // empty.
                    if (param.PmIds.Count() == 1)
                    {
                        toBeIncludedParams.Add(param);
                    }
                    else
                    {
                        // Combine all requirements
                        if (AllRequiredParametersFoundInCandidates(param, suitable_parameters))
                        {
                            toBeIncludedParams.Add(param);
                        }
                    }
                }
            }

            return toBeIncludedParams;
        }

        /// <summary>
        /// Returns false at the first required id that no candidate has by name; for example, ids
        /// {A, B} with candidates {A} gives false.
        /// </summary>
        private static bool AllRequiredParametersFoundInCandidates(IBasedOnParameterIds param, IEnumerable<ParameterMap.Parameter> all_candidates)
        {
            bool allSubParamsFound = true;
            foreach (string required in param.PmIds)
            {
                if(!all_candidates.Any(a => a.Name == required))
                {
                    allSubParamsFound = false;
                    break;
                }
            }
            return allSubParamsFound;
        }
    }
}
