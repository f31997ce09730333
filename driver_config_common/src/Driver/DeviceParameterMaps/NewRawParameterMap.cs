/*
 * Reads a JSON array of parameter entries and wraps it in a map object. In each entry the type,
 * block and instance fields are read as enums by member name, and the default value is kept as an
 * untyped object. An entry also carries an id, a size, a string under the Dali key and a memory
 * address.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace driver_config_common.src.Driver.DeviceParameterMaps
{
    public class NewRawParameterMap
    {
        public NewRawParameter[] Parameters { get; set; }

        public NewRawParameterMap(NewRawParameter[] rawParameters)
        {
            Parameters = rawParameters;
        }
        
        /// <summary>
        /// The JSON root must be a bare array, not an object with a Parameters key. A null literal
        /// gives a map whose Parameters is null.
        /// </summary>
        public static NewRawParameterMap FromJson(string json)
        {
            var parameters = JsonConvert.DeserializeObject<NewRawParameter[]>(json, Converter.Settings);
            return new NewRawParameterMap(parameters);
        }

        public class NewRawParameter
        {
            [JsonProperty("ParameterId")]
            public string ParameterId { get; set; }

            [JsonProperty("Size")]
            public long Length { get; set; }

            /// <summary>
            /// StringEnumConverter matches names such as "BigEndianValue", and by default it also
            /// accepts the plain numbers 0 to 3.
            /// </summary>
            [JsonProperty("Type")]
            [JsonConverter(typeof(StringEnumConverter))]
            public ParameterType Type { get; set; }

            /// <summary>
            /// Declared as object, so Newtonsoft keeps a number or string as a primitive and an
            /// array or object as a JSON token. Readers must check the runtime type.
            /// </summary>
            [JsonProperty("Default")]
            public object DefaultValue { get; set; }

            [JsonProperty("Dali")]
            public string DaliInformation { get; set; }

            [JsonProperty("Address")]
            public long NFCMemoryAddress { get; set; }

            /// <summary>
            /// Names outside ramParameters, eepromParameters and unimplementedParameters fail
            /// deserialization.
            /// </summary>
            [JsonProperty("ParameterBlock")]
            [JsonConverter(typeof(StringEnumConverter))]
            public ParameterBlock ParameterBlock { get; set; }

            [JsonProperty("ParameterInstance")]
            [JsonConverter(typeof(StringEnumConverter))]
            public ParameterInstance ParameterInstance { get; set; }

        }

        public enum ParameterBlock
        {
            ramParameters = 0,
            eepromParameters = 1,
            unimplementedParameters = 2
        }

        public enum ParameterInstance
        {
            SharedParameter = 0,
            Instance1 = 1,
            Instance2 = 2
        }

        public enum ParameterType
        {
            LittleEndianValue = 0,
            BigEndianValue = 1,
            BigEndian64BitValue = 2,
            ArrayValue = 3
        }
    }
}
