/*
 * Selects the highest version string in a list that does not exceed a target version, comparing
 * them as System.Version values.
 */
using System.Collections.Generic;
using System;

namespace driver_config_common.src.Driver
{
    public class ConfigurationChooser
    {
        /// <summary>
        /// Returns null for an empty list or when every entry is above the input. Entries below the
        /// current best are skipped, so list order does not matter; e.g. 1.0.0, 3.0.0, 2.1.0 with
        /// input 2.5 gives 2.1.0.
        /// </summary>
        public string GetHighestCompatibleVersion(List<string> available, string input_version)
        {
            //incase driver version contains 2 values add an extra 0 so we can compare
            if (input_version.Split(".".ToCharArray()).Length == 2)
            {
                // A two-part Version such as 2.5 would otherwise compare below 2.5.0 and miss an
                // exact match.
                input_version += ".0";
            }

            Version input = new Version(input_version);
            string result = null;
            foreach (var v in available)
            {
                Version current = new Version(v);
                if (result != null)
                {
                    var currentHighest = new Version(result);
                    if (current < currentHighest)
                    {
                        continue;
                    }
                }

                if (input >= current)
                {
                    result = v;
                }
            }

            return result;
        }
    }
}
