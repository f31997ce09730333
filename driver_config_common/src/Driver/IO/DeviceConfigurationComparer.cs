/*
 * Checks a configuration read back from a device against the reference configuration that was
 * written, one reference key at a time, and collects each mismatch as a (reference, current) pair.
 * Keys starting with "_", "smart_" or "statistics_" are never compared, and keys present only in
 * the read-back dictionary are not examined. Ids listed as read-is-correct are not compared at
 * all: the read value replaces the reference entry, and the result reports that the caller's
 * reference dictionary was changed. All other values go through ParserObjectComparer, so equal
 * integers boxed as different types still match.
 */
using driver_config_common.src.Driver.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.Driver.IO
{

    public class DeviceConfigurationComparer : IDeviceConfigurationComparer
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Differences is empty when everything matched. HasModifiedOriginalDynVars is true when at
        /// least one reference entry was overwritten with its read value during the comparison.
        /// </summary>
        public class Result
        {
            public Dictionary<string, (object reference, object current)> Differences {get; set;}
            public bool HasModifiedOriginalDynVars { get; set; }

        }

        /// <summary>
        /// Value equality for boxed parser values, where the same number can arrive as different
        /// integer types. Plain Equals on a boxed int 5 and a boxed long 5 returns false, but this
        /// comparer converts both and returns true.
        /// </summary>
        private class ParserObjectComparer : IEqualityComparer<object>
        {
            public bool Equals(object obj1, object obj2)
            {
                if (obj1 is bool && obj2 is bool)
                {
                    bool bool_obj1 = (bool)obj1;
                    bool bool_obj2 = (bool)obj2;
                    return bool_obj1 == bool_obj2;
                }

                // Every listed pair uses types whose full range fits in long, so converting both
                // sides to Int64 cannot overflow. For example, uint 4000000000 and long 4000000000
                // become equal longs. Pairs of the same type, and types not listed here such as
                // short, fall through to Equals.
                if ((obj1 is long && obj2 is int)
                    || (obj1 is int && obj2 is long)
                    || (obj1 is byte && obj2 is long)
                    || (obj1 is long && obj2 is byte)
                    || (obj1 is byte && obj2 is int)
                    || (obj1 is int && obj2 is byte)
                    || (obj1 is ushort && obj2 is int)
                    || (obj1 is int && obj2 is ushort)
                    || (obj1 is ushort && obj2 is long)
                    || (obj1 is long && obj2 is ushort)
                    || (obj1 is ushort && obj2 is byte)
                    || (obj1 is byte && obj2 is ushort)
                    || (obj1 is uint && obj2 is int)
                    || (obj1 is int && obj2 is uint)
                    || (obj1 is uint && obj2 is long)
                    || (obj1 is long && obj2 is uint)
                    || (obj1 is uint && obj2 is byte)
                    || (obj1 is byte && obj2 is uint)
                    || (obj1 is uint && obj2 is ushort)
                    || (obj1 is ushort && obj2 is uint)
                )
                {
                    long long_obj_1 = Convert.ToInt64(obj1);
                    long long_obj_2 = Convert.ToInt64(obj2);
                    return long_obj_1 == long_obj_2;
                }

                // Pairs with ulong go through decimal instead, which holds both ranges, so a
                // negative int or long is simply different.
                if ((obj1 is ulong && obj2 is int)
                    || (obj1 is int && obj2 is ulong)
                    || (obj1 is ulong && obj2 is uint)
                    || (obj1 is uint && obj2 is ulong)
                    || (obj1 is ulong && obj2 is byte)
                    || (obj1 is byte && obj2 is ulong)
                    || (obj1 is ulong && obj2 is ushort)
                    || (obj1 is ushort && obj2 is ulong)
                    || (obj1 is ulong && obj2 is long)
                    || (obj1 is long && obj2 is ulong)
                )
                {

                    decimal decimal_obj_1 = Convert.ToDecimal(obj1);
                    decimal decimal_obj_2 = Convert.ToDecimal(obj2);
                    return decimal_obj_1 == decimal_obj_2;

                }

                return obj1.Equals(obj2);
            }

            public int GetHashCode(object obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// This method changes reference for read-is-correct ids. Every non-skipped reference key
        /// must also exist in current; otherwise an error is logged and the KeyNotFoundException
        /// propagates, so no partial result is returned.
        /// </summary>
        public DeviceConfigurationComparer.Result Compare
            ( Dictionary<string, object> reference
            , Dictionary<string, object> current
            , IEnumerable<string> read_is_correct_var_ids)
        {
            var differences = new Dictionary<string, (object reference, object current)>();
            bool hasModifiedDynVar = false;

            // The key list is copied because HandleReadIsCorrectSpecialCase assigns into reference
            // inside the loop, and the copy keeps the iteration independent of those writes.
            var referenceKeys = reference.Keys.ToList();

            foreach (string itemKey in referenceKeys)
            {
                //skip readonly values starting with an underscore, smart data parameters and statistics variables
                if (itemKey.StartsWith("_")
                    || itemKey.StartsWith("smart_")
                    || itemKey.StartsWith("statistics_"))
                {
                    continue;
                }
                object refVal = reference[itemKey];
                object curVal;
                try
                {
                    curVal = current[itemKey];
                }
                catch(KeyNotFoundException)
                {
                    logger.Error("Key " + itemKey + " not found in newly read device configuration");
                    throw;
                }

                // Special case - hard-coded to allow handling of the following situation:
                // A config var can read 000000, and also 000001 is also correct value( so we write 000001
                // and then compare to see if it wrote ok, in order and come out with the correct read
                // value of 000000). Then we must actually modfiy item.i tself so that the file
                // that we write out is valid.
                bool readIsCorrectHandled = HandleReadIsCorrectSpecialCase(reference, itemKey, curVal, read_is_correct_var_ids);
                if (readIsCorrectHandled)
                {
                    hasModifiedDynVar = true;
                }

                if (readIsCorrectHandled)
                {
                    logger.Debug("Skipping variable " + itemKey + " for (read value is correct and differs to written)");
                }
                else
                {
                    ParserObjectComparer valueComparer = new ParserObjectComparer();

                    //oemGtin and oemIdNumber are compared as numeric values
                    if (itemKey == "oemGtin" ||
                        itemKey == "oemIdNumber")
                    {
                        // These two ids are converted to long before comparing, so a value stored
                        // as a string compares by its number: "0123" and 123 both become 123. A
                        // value that Convert.ToInt64 cannot parse throws FormatException and ends
                        // the comparison.
                        long curValAsLong = Convert.ToInt64(curVal);
                        long refValAsLong = Convert.ToInt64(refVal);
                        if (!curValAsLong.Equals(refValAsLong))
                        {
                            var logText = $"{itemKey} - device: {curVal}, configuration has {refVal}";
                            logger.Trace(logText);
                            differences.Add(itemKey, (refVal, curVal));
                        }
                    }
                    else if (!valueComparer.Equals(curVal, refVal))
                    {
                        var logText = $"{itemKey} - device: {curVal}, configuration has {refVal}";
                        logger.Trace(logText);
                        differences.Add(itemKey, (refVal, curVal));
                    }
                }
            }

            return new DeviceConfigurationComparer.Result() { Differences = differences, HasModifiedOriginalDynVars = hasModifiedDynVar } ;
        }

        /// <summary>
        /// Returns true whenever itemKey is listed, even if the read value already equals the
        /// reference, so HasModifiedOriginalDynVars is set in that case too. A null id list means
        /// no key is treated specially.
        /// </summary>
        private bool HandleReadIsCorrectSpecialCase
            ( Dictionary<string, object> reference
            , string itemKey
            , object readValue
            , IEnumerable<string> read_is_correct_var_ids)
        {
            bool specialCaseHandled = false;

            if (read_is_correct_var_ids != null && read_is_correct_var_ids.Contains(itemKey))
            {
                specialCaseHandled = true;
                reference[itemKey] = readValue;
            }

            return specialCaseHandled;
        }


    }
}
