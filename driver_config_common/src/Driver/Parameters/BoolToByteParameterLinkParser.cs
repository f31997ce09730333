using System;
using System.Collections.Generic;
using System.Linq;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.Features;

namespace driver_config_common.src.Driver.Parameters
{
    public class BoolToByteParameterLinkParser
    {
        private readonly IEnumerable<BooleanToByteLink> b2blinks;
        private readonly Func<string, object> getValue;

        public BoolToByteParameterLinkParser(IEnumerable<BooleanToByteLink> links, Func<string, object> get_value)
        {
            this.b2blinks = links;
            if (this.b2blinks == null)
            {
                throw new ArgumentNullException("Given links were null");
            }

            this.getValue = get_value;
        }

        /// <summary>
        /// Keeps a byte setting and a set of bools in sync. ValueMap maps a byte value to the bool
        /// id that represents it.
        /// </summary>
        public IDictionary<string, object> ParseBooleanToByteLinks(string key, object value)
        {
            Dictionary<string, object> r = new Dictionary<string, object>();

            // find all boolean to byte ids that have this key as an element
            // and could therefore potentially be updated when it changes
            foreach (var link in this.b2blinks.Where((a) => a.ValueMap.ContainsValue(key)))
            {
                // Cases
                //  1. triggered true -> byte value.
                if ((bool)value)
                {
                    var mappedValue = link.ValueMap.Where((a) => a.Value == key).First().Key;

                    r.Add(link.ByteId, mappedValue);
                }
                //  2. byte rx'd and all bools set to false == triggered false.
                //  3. triggered false but any remaining bool is true.
                else
                {
                    // if the false value is being set becase the bool being set to true.
                    // first check the other value, if its false, then we must explicitly
                    // set control because dims are default.
                    // otherwise try to read table output for withOne and set
                    // control appropriately

                    if ((bool)this.getValue.Invoke(key))
                    {
                        byte setByteTo;
                        if (link.ValueMap.Count == 2)
                        {
                            setByteTo = link.ValueMap.Where((a) => a.Value != key).First().Key;
                        }
                        else
                        {
                            setByteTo = link.ByteDefaultValue;
                        }

                        r.Add(link.ByteId, setByteTo);
                    }
                }
            }

            // Check if the sent value is a byte being linked to
            // another value and modify that value
            foreach (var link in this.b2blinks.Where((a) => a.ByteId == key))
            {
                byte byte_value = Convert.ToByte(value);
                if (link.ValueMap.ContainsKey(byte_value))
                {
                    r.Add(link.ValueMap[byte_value], true);

                    foreach (var pair in link.ValueMap.Where(a => !(a.Key == byte_value)))
                    {
                        r.Add(pair.Value, false);
                    }
                }
                else
                {
                    foreach (var pair in link.ValueMap)
                    {
                        r.Add(pair.Value, false);
                    }
                }
            }

            return r;
        }
    }
}
