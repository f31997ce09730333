using System.Collections.Generic;

namespace driver_config_common.src.Driver.Parameters
{
    public static class MergeDictionaries
    {
        /// <summary>
        /// Copies every entry of source into target; a key present in both takes source's value.
        /// </summary>
        public static void Merge(IDictionary<string, object> target, IDictionary<string, object> source)
        {
            foreach (var kv in source)
            {
                target[kv.Key] = kv.Value;
            }
        }
    }
}
