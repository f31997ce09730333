/*
 * Holds one group's NFC and DALI script sets plus an optional calculation script shared by both
 * interfaces. The read properties return the interface's own read script followed by the shared
 * script, so the shared calculation is placed after whichever read was chosen.
 */
using System.Collections.Generic;

namespace driver_config_common.src.Driver.IO
{
    public class ScriptGroup
    {
        public GroupHWInterfaceScripts nfc_scripts {get; private set;}
        public GroupHWInterfaceScripts dali_scripts {get; private set;}
        public Script common_post_read_calculate {get; private set;} //Like calculator script, but common for dali/nfc

        public List<Script> NFCReadScripts
        {
            get
            {
                return CombineCommonIfExists(nfc_scripts.read);
            }
        }
        public List<Script> DaliReadScripts
        {
            get
            {
                return CombineCommonIfExists(dali_scripts.read);
            }
        }

        /// <summary>
        /// Each access builds a new list, so callers may change it without affecting the group. A
        /// null shared script yields a one-item list.
        /// </summary>
        private List<Script> CombineCommonIfExists(Script original)
        {
            if (common_post_read_calculate != null)
            {
                return new List<Script>() {original, common_post_read_calculate};
            }
            else
            {
                return new List<Script>() {original};
            }
        }

        public ScriptGroup(GroupHWInterfaceScripts nfc, GroupHWInterfaceScripts dali, Script common_post_read_calc)
        {
            this.nfc_scripts = nfc;
            this.dali_scripts = dali;
            this.common_post_read_calculate = common_post_read_calc;
        }
    }
      
}
