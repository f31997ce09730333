/*
 * Builds an in-memory list of device parameters from a JSON parameter map in one of three layouts,
 * chosen by the version pair passed to the constructor. Freedom and Unified entries are each
 * converted straight into a Parameter. Legacy entries go through RawParameterConverter, which
 * gathers entries whose names carry byte suffixes into one multi-byte Parameter. That grouping
 * relies on the multi-byte Parameter constructor: it picks the first byte of a group to supply the
 * address and takes the group size as the length. Only the Unified path parses default values and
 * byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.Driver.DeviceParameterMaps
{
    public class ParameterMap
    {
        public enum Map_Type
        {
            Legacy,
            Freedom,
            Unified,
            EVDARIA,
            NLM
        }

        /// <summary>
        /// Set only from Freedom and legacy JSON and read only by GetDescription; they stay 0 for
        /// the Unified layout and for maps built from a parameter list.
        /// </summary>
        private readonly long majorVersion;
        private readonly long minorVersion;
        public Map_Type MapType { get; }
        /// <summary>
        /// Freedom and Unified maps get a fixed text; every other type reports its version pair,
        /// e.g. major 3 and minor 1 give "map version (3, 1)", and a Legacy map built from a list
        /// gives "map version (0, 0)".
        /// </summary>
        public string GetDescription()
        {
            if (MapType == Map_Type.Freedom)
            {
                return "freedom map";
            }
            else if (MapType == Map_Type.Unified)
            {
                return "unified map";
            }
            else
            {
                return $"map version ({majorVersion}, {minorVersion})";
            }
        }

        /// <summary>
        /// True only for maps read from the Unified layout, whose entries carry default values; the
        /// other constructors leave it false.
        /// </summary>
        public bool HasDefaults { get; }

        public Parameter[] Parameters { get; set; }

        /// <summary>
        /// The major and minor arguments only pick the layout: 9 and 9 select Freedom, 10 and 10
        /// select Unified, and any other pair, e.g. 2 and 0, falls back to legacy. For Freedom and
        /// legacy maps the stored version comes from the JSON itself, not from these arguments.
        /// </summary>
        public ParameterMap(string json, uint major, uint minor)
        {
            if (major == 9 && minor == 9)
            {
                var rawParameterMap = FreedomRawParameterMap.FromJson(json);
                majorVersion = rawParameterMap.MajorVersion;
                minorVersion = rawParameterMap.MinorVersion;
                var nonRawParams = new List<Parameter>();
                foreach (var param in rawParameterMap.Parameters)
                {
                    nonRawParams.Add(new Parameter(param));
                }
                Parameters = nonRawParams.ToArray();
                MapType = Map_Type.Freedom;
            }
            else if(major == 10 && minor == 10)
            {
                var rawParameterMap = NewRawParameterMap.FromJson(json);
                var nonRawParams = new List<Parameter>();
                // Unimplemented entries are dropped here because the Parameter constructor for
                // this layout throws on them, so they never appear in Parameters.
                foreach (var param in rawParameterMap.Parameters.Where(param => param.ParameterBlock != NewRawParameterMap.ParameterBlock.unimplementedParameters))
                {
                    nonRawParams.Add(new Parameter(param));
                }
                Parameters = nonRawParams.ToArray();
                HasDefaults = true;
                MapType = Map_Type.Unified;
            }
            else
            {
                var rawParameterMap = RawParameterMap.FromJson(json);
                majorVersion = rawParameterMap.MajorVersion;
                minorVersion = rawParameterMap.MinorVersion;
                MapType = Map_Type.Legacy;
                var converter = new RawParameterConverter();
                // Byte-suffixed parts of one legacy value are merged into a single Parameter;
                // single entries come first, followed by the merged groups.
                Parameters = converter.ParseRawParameters(rawParameterMap.Parameters);
            }
        }

        /// <summary>
        /// Copies the given sequence into an array; the versions stay 0 and HasDefaults stays
        /// false, whatever the parameters hold.
        /// </summary>
        public ParameterMap(Map_Type mapType, IEnumerable<Parameter> parameters)
        {
            MapType = mapType;
            Parameters = parameters.ToArray();
        }

        public enum ParameterSerializationType
        {
            BigEndian,
            LittleEndian,
            Array
        }
        /// <summary>
        /// One value in the device memory image: its memory address, an optional DALI bank and
        /// address, its byte count and, for the Unified layout, its default value and byte order.
        /// </summary>
        public class Parameter
        {
            public string Name { get; }
            public long? MemoryAddress { get; }
            public GroupInstance DaliInstance { get; }
            public long? DaliBank { get; }
            public long? DaliAddress { get; }
            /// <summary>
            /// Defaults to 1, which is what entries built from a single legacy RawParameter keep.
            /// </summary>
            public long Length { get; } = 1;
            public long DefaultValue { get; }
            public byte[] DefaultByteArray { get; }
            public ParameterSerializationType? SerializationType { get; }
            public bool InEeprom { get; }
            /// <summary>
            /// Copies only the location fields, so Length stays 1 and SerializationType stays null.
            /// The multi-byte constructor also uses such an object just to carry the address fields
            /// of a group's first byte.
            /// </summary>
            public Parameter(RawParameter rp)
            {
                Name = rp.Name;
                MemoryAddress = rp.MemoryAddress;
                DaliBank = rp.DaliBank;
                DaliAddress = rp.DaliAddress;
            }

            /// <summary>
            /// Every Freedom entry is marked as EEPROM-resident and keeps its own length, but it
            /// gets no DALI location, default value or byte order.
            /// </summary>
            public Parameter(FreedomRawParameter frp)
            {
                Name = frp.Name;
                MemoryAddress = frp.MemoryAddress;
                Length = frp.Length;
                InEeprom = true;
            }

            /// <summary>
            /// Throws for unimplemented entries, unknown instances, unknown value types and
            /// unparseable string defaults, so callers must filter unimplemented entries first, as
            /// the map constructor does.
            /// </summary>
            public Parameter(NewRawParameterMap.NewRawParameter nrp)
            {
                if (nrp.ParameterBlock == NewRawParameterMap.ParameterBlock.unimplementedParameters)
                {
                    throw new ArgumentException("Parameter is unimplemented and not supported as a Parameter");
                }
                Name = nrp.ParameterId;
                MemoryAddress = nrp.NFCMemoryAddress;
                Length = nrp.Length;
                // True only for entries in the EEPROM block; every other implemented block gives
                // false.
                InEeprom = nrp.ParameterBlock == NewRawParameterMap.ParameterBlock.eepromParameters;
                switch (nrp.ParameterInstance)
                {
                    case NewRawParameterMap.ParameterInstance.SharedParameter:
                        DaliInstance = GroupInstance.Shared;
                        break;
                    case NewRawParameterMap.ParameterInstance.Instance1:
                        DaliInstance = GroupInstance.Instance1;
                        break;
                    case NewRawParameterMap.ParameterInstance.Instance2:
                        DaliInstance = GroupInstance.Instance2;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("nrp.ParameterInstance");
                }
                //only DALI available
                if(nrp.DaliInformation != null)
                {
                    // Splitting on parentheses and commas puts the bank and address at indexes 1
                    // and 2. For example, "A(2,5)" yields "A", "2", "5" and an empty last item,
                    // giving bank 2 and address 5. Text with fewer parts throws
                    // IndexOutOfRangeException, and non-numeric parts throw FormatException.
                    var daliInformation = nrp.DaliInformation.Split(new string[] { "(", ",",")" }, StringSplitOptions.None);
                    DaliBank = Convert.ToInt32(daliInformation[1]);
                    DaliAddress = Convert.ToInt32(daliInformation[2]);
                }
                switch (nrp.Type)
                {
                    case NewRawParameterMap.ParameterType.LittleEndianValue:
                        SerializationType = ParameterSerializationType.LittleEndian;
                        break;
                    case NewRawParameterMap.ParameterType.BigEndianValue:
                    // Both big-endian types map to the same order, because the number of bytes
                    // written is taken from Length, not from the type.
                    case NewRawParameterMap.ParameterType.BigEndian64BitValue:
                        SerializationType = ParameterSerializationType.BigEndian;
                        break;
                    case NewRawParameterMap.ParameterType.ArrayValue:
                        SerializationType = ParameterSerializationType.Array;
                        break;
                    default: 
                        throw new Exception($"Unsupported parametertype '{nrp.Type}'");
                }
                // The hex prefix is checked before the array case, so an array parameter whose
                // default starts with 0x gets DefaultValue and no DefaultByteArray. For example,
                // "0x1F" gives 31, and "[1,2,3]" on an array parameter gives three bytes.
                if (nrp.DefaultValue is string defaultValue)
                {
                    if (defaultValue.StartsWith("0x"))
                    {
                        DefaultValue = Convert.ToInt64(defaultValue, 16);
                    }
                    else if (SerializationType == ParameterSerializationType.Array)
                    {
                        var array = Newtonsoft.Json.JsonConvert.DeserializeObject<List<byte>>(defaultValue, Converter.Settings);
                        DefaultByteArray = array.ToArray();
                    }
                    else
                    {
                        throw new InvalidOperationException("Default string value could not be parsed for parameter "+nrp.ParameterId);
                    }
                }
                else
                {
                    // Non-string defaults such as JSON numbers are converted directly, and a null
                    // default gives 0.
                    DefaultValue = Convert.ToInt64(nrp.DefaultValue);
                }
            }

            /// <summary>
            /// Suffix sets searched in this order to find the first byte of a legacy group: byte 0,
            /// then byte 1, then LSB.
            /// </summary>
            private static readonly string[] byteZero = new[] { "BYTE0", "BYTE_0" };
            private static readonly string[] byteOne = new[] { "BYTE1", "BYTE_1" };
            private static readonly string[] byteWithLSB = new[] { "LSB" };
            /// <summary>
            /// The address and DALI location come from the single part named with byte 0, else byte
            /// 1, else LSB, else the unsuffixed part of a two-part pair. Length is the number of
            /// parts; e.g. X_BYTE_0, X_BYTE_1 and X_BYTE_2 give X_BYTE_0's address and length 3.
            /// </summary>
            public Parameter(string name, List<RawParameter> allPartsOfMultiByte)
            {
                var constructorValues = GetConstructorValuesFromContaining(allPartsOfMultiByte, byteZero);
                if (constructorValues == null)
                {
                    constructorValues = GetConstructorValuesFromContaining(allPartsOfMultiByte, byteOne);
                }
                if (constructorValues == null)
                {
                    constructorValues = GetConstructorValuesFromContaining(allPartsOfMultiByte, byteWithLSB);
                }
                if (constructorValues == null)
                {
                    constructorValues = GetFirstParameterDataIfWithoutPostFix(allPartsOfMultiByte);
                }
                if (constructorValues == null)
                {
                    throw new ArgumentException("No First byte could be found in multi byte List");
                }
                MemoryAddress = constructorValues.MemoryAddress;
                DaliBank = constructorValues.DaliBank;
                DaliAddress = constructorValues.DaliAddress;
                Length = allPartsOfMultiByte.Count();
                Name = name;
            }

            /// <summary>
            /// Returns a Parameter built from the one part whose name contains a filter string, or
            /// null when no part matches. It throws when two or more parts match, since the start
            /// byte would then be ambiguous.
            /// </summary>
            private Parameter GetConstructorValuesFromContaining(List<RawParameter> allPartsOfMultiByte, string[] filter)
            {
                if (filter.Length > 2)
                {
                    throw new ArgumentException("Filter must contain a max of two strings");
                }
                List<RawParameter> matchingParts;
                if (filter.Length == 2)
                {
                    matchingParts = allPartsOfMultiByte.Where(a => a.Name.Contains(filter[0]) || a.Name.Contains(filter[1])).ToList();
                }
                else
                {
                    matchingParts = allPartsOfMultiByte.Where(a => a.Name.Contains(filter[0])).ToList();
                }
                if (matchingParts.Count() > 0 && matchingParts.Count() < 2)
                {
                    return new Parameter(matchingParts.First());
                }
                else if (matchingParts.Count() >= 2)
                {
                    throw new ArgumentException("Multiple first byte values in given RawParameter List!");
                }
                return null;
            }
            /// <summary>
            /// Handles a pair where one part has no suffix, e.g. "Level" and "Level_MSB": stripping
            /// the suffixed name gives the other name, so the unsuffixed part is taken as the
            /// start. The pair is accepted in either order.
            /// </summary>
            private Parameter GetFirstParameterDataIfWithoutPostFix(List<RawParameter> allPartsOfMultiByte)
            {
                // Other group sizes are not resolved here and lead to the caller's exception.
                if (allPartsOfMultiByte.Count() != 2)
                {
                    return null;
                }
                var firstParameterName = allPartsOfMultiByte[0].Name;
                var secondParameterName = allPartsOfMultiByte[1].Name;

                var rawConverter = new RawParameterConverter();
                var firstVariableName = rawConverter.GetVariableNameFromMultiByte(firstParameterName);
                var secondVariableName = rawConverter.GetVariableNameFromMultiByte(secondParameterName);

                if (secondVariableName != null && firstParameterName == secondVariableName)
                {
                    return new Parameter(allPartsOfMultiByte[0]);
                }
                else if (firstVariableName != null && secondParameterName == firstVariableName)
                {
                    return new Parameter(allPartsOfMultiByte[1]);
                }
                return null;
            }
        }

        /// <summary>
        /// Groups legacy raw entries into Parameters, recognising multi-byte values by suffix hints
        /// in their names.
        /// </summary>
        internal class RawParameterConverter
        {
            /// <summary>
            /// The first hint found in a name decides what is stripped, so the two-digit suffixes
            /// must come before "BYTE_1". With "BYTE_1" first, "X_BYTE_10" would reduce to "X0"
            /// instead of "X".
            /// </summary>
            private string[] MultiByteHints = new[] {
                            "BYTE_10","BYTE_11", "BYTE_12",
                            "BYTE0"  , "BYTE1"  , "BYTE2"  , "BYTE3"  , "BYTE4"  , "BYTE5"  , "BYTE6"  , "BYTE7"  ,
                            "BYTE_0" , "BYTE_1" , "BYTE_2" , "BYTE_3" , "BYTE_4" , "BYTE_5" , "BYTE_6" , "BYTE_7" , "BYTE_8" , "BYTE_9",
                            "LSB", "MSB" };

            /// <summary>
            /// Entries that carry no hint and are no other entry's base name become single-byte
            /// Parameters in input order. The rest are collected under their base name, and each
            /// group becomes one Parameter appended after the singles. For example, "Level_LSB",
            /// "Level_MSB" and "Mode" give Mode followed by a two-byte Level addressed at
            /// Level_LSB.
            /// </summary>
            public Parameter[] ParseRawParameters(RawParameter[] array)
            {
                var resultList = new List<Parameter>();
                var multibyteParameterList = new Dictionary<string, List<RawParameter>>();

                for (int i = 0; i < array.Length; i++)
                {
                    var currentRawParameter = array[i];
                    var isMultiByte = IsNormalMultiByte(currentRawParameter.Name);
                    // An unsuffixed entry counts as multi-byte when some other entry's stripped
                    // name equals it, e.g. "Level" next to "Level_MSB"; it is then grouped under
                    // its own name.
                    var isMultiByteWithoutPostFix = IsMultiByteWithoutPostFix(currentRawParameter.Name, array);
                    if (!isMultiByte && !isMultiByteWithoutPostFix)
                    {
                        resultList.Add(new Parameter(currentRawParameter));
                        continue;
                    }
                    string parameterName;
                    if (isMultiByte)
                    {
                        parameterName = GetVariableNameFromMultiByte(currentRawParameter.Name);
                        if (parameterName == null)
                        {
                            throw new System.InvalidOperationException("Name doesn't contain any of the multibyte hints");
                        }
                    }
                    else
                    {
                        parameterName = currentRawParameter.Name;
                    }


                    // Keying by base name places parts from anywhere in the input into the same
                    // group.
                    if (!multibyteParameterList.ContainsKey(parameterName))
                    {
                        multibyteParameterList.Add(parameterName, new List<RawParameter>());
                    }
                    multibyteParameterList[parameterName].Add(currentRawParameter);
                }
                resultList.AddRange(ParseMultiByteVariables(multibyteParameterList));
                return resultList.ToArray();
            }

            /// <summary>
            /// A name with no hint can match only another entry's stripped name, because its own
            /// lookup returns null.
            /// </summary>
            private bool IsMultiByteWithoutPostFix(string name, RawParameter[] array)
            {
                foreach (var rawParameter in array)
                {
                    if (GetVariableNameFromMultiByte(rawParameter.Name) == name)
                    {
                        return true;
                    }
                }
                return false;
            }

            private bool IsNormalMultiByte(string name)
            {
                foreach (var hint in MultiByteHints)
                {
                    if (name.Contains(hint))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Removes "_" plus the first hint found. If the hint appears without a leading
            /// underscore, e.g. "LevelLSB", nothing is removed and the name comes back unchanged.
            /// Returns null when no hint occurs.
            /// </summary>
            public string GetVariableNameFromMultiByte(string name)
            {
                foreach (var hint in MultiByteHints)
                {
                    if (name.Contains(hint))
                    {
                        string additionToRemove = "_" + hint;
                        return name.Replace(additionToRemove, "");
                    }
                }
                return null;
            }

            /// <summary>
            /// Each group becomes one Parameter named by its base name.
            /// </summary>
            private Parameter[] ParseMultiByteVariables(Dictionary<string, List<RawParameter>> keyValuePairs)
            {
                List<Parameter> result = new List<Parameter>();
                foreach (var keyvalue in keyValuePairs)
                {
                    result.Add(new Parameter(keyvalue.Key, keyvalue.Value));
                }
                return result.ToArray();
            }
        }
    }
}
