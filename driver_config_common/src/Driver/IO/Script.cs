/*
 * Holds a script as an array of JSON tokens, one per line, built from a token array, a JSON string
 * that must parse to an array, or a JArray.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace driver_config_common.src.Driver.IO
{
    public class Script
    {
        public JToken[] ScriptLines { get; private set; }

        /// <summary>
        /// Only null is rejected here; an empty array is accepted, unlike the JArray paths.
        /// </summary>
        public Script(JToken[] lines)
        {
            if (lines == null)
            {
                throw new ArgumentException("lines was null");
            }
            ScriptLines = lines;
        }

        public Script(string scriptString)
        {
            // Throws if the JSON is not an array.
            var v_script = (JArray)JsonConvert.DeserializeObject(scriptString);
            InitializeFromArray(v_script);
        }

        public Script(JArray array)
        {
            InitializeFromArray(array);
        }

        private void InitializeFromArray(JArray array)
        {
            // Both the string and JArray constructors reject an empty array here.
            if (array.Count == 0)
            {
                throw new ArgumentException("Scriptstring evaluated to empty script");
            }
            List<JToken> lines = new List<JToken>();
            foreach (var jObj in array)
            {
                lines.Add(jObj);
            }
            ScriptLines = lines.ToArray();
        }
    }
}
