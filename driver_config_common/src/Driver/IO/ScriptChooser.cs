/*
 * Extension methods that take, from each script group, the scripts for one hardware interface: the
 * NFC set when isNFC is true, otherwise the DALI set.
 */
using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.Driver.IO
{
    public static class ScriptChooser
    {
        /// <summary>
        /// Select is deferred, so the groups are read only when the result is enumerated, and each
        /// group yields one write script.
        /// </summary>
        public static IEnumerable<Script> GetWriteScripts(this IEnumerable<ScriptGroup> scriptGroups, bool isNFC)
        {
            if (isNFC)
            {
                return scriptGroups.Select((a)=>a.nfc_scripts.write);
            }
            else
            {
                return scriptGroups.Select((a)=>a.dali_scripts.write);
            }
        }
        public static IEnumerable<Script> GetReadScripts(this IEnumerable<ScriptGroup> scriptGroups, bool isNFC)
        {
            if (isNFC)
            {
                return scriptGroups.GetNFCReadScripts();
            }
            else
            {
                return scriptGroups.GetDaliReadScripts();
            }
        }

    }
}
