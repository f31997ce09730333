/*
 * Holds the current setting printed on a driver label, tagged with how the driver's current is
 * selected, and turns it into label text. Each constructor accepts exactly one Method and throws
 * LabelCurrentException for any other, so the stored method always matches the value field that
 * was filled. ToString then reads only that field.
 */
using ZalviRel.Printing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalviRel.Printing
{
    public class ChannelLabelCurrentValue
    {
        public ChannelLabelCurrentValue(Method m)
        {
            if (m != Method.Resistance)
            {
                throw new LabelCurrentException("Using software should set current value as well");
            }
            this.method = m;
        }
        /// <summary>
        /// A single software-set current; ToString adds a unit, so 700 becomes "700 mA".
        /// </summary>
        public ChannelLabelCurrentValue(Method m, UInt32 currentVal)
        {
            method = m;
            if (m != Method.SW)
            {
                throw new LabelCurrentException("Current selection method should be 'SW' for a single current value");
            }
            this.current = currentVal;
        }
        public ChannelLabelCurrentValue(Method m, UInt32 ch1, UInt32 ch2)
        {
            method = m;
            if (m != Method.DualChannelSw)
            {
                throw new LabelCurrentException("Current choice method should be 'DualChannelSw' for two current values");
            }
            this.ch_currents = new() { ch1, ch2 };
        }
        /// <summary>
        /// The four-position and eight-position dipswitch tables share Method.Dipswitch; only the
        /// list length tells them apart.
        /// </summary>
        public ChannelLabelCurrentValue(Method m, UInt32 dip_0, UInt32 dip_1, UInt32 dip_2, UInt32 dip_3)
        {
            method = m;
            if (m != Method.Dipswitch)
            {
                throw new LabelCurrentException("Current choice method should be 'Dipswitch' for four current values");
            }
            this.dip_currents = new() { dip_0, dip_1, dip_2, dip_3 };
        }
        public ChannelLabelCurrentValue(Method m, UInt32 dip_0, UInt32 dip_1, UInt32 dip_2, UInt32 dip_3, UInt32 dip_4, UInt32 dip_5, UInt32 dip_6, UInt32 dip_7)
        {
            method = m;
            if (m != Method.Dipswitch)
            {
                throw new LabelCurrentException("Current choice method should be 'Dipswitch' for four current values");
            }
            this.dip_currents = new() { dip_0, dip_1, dip_2, dip_3, dip_4, dip_5, dip_6, dip_7 };
        }

        /// <summary>
        /// Dipswitch and dual-channel values are joined with "/" and no unit, so 350, 500, 700 and
        /// 1050 give "350/500/700/1050". Resistance prints nothing, and any Method value outside
        /// the four named ones prints "-".
        /// </summary>
        public override string ToString()
        {
            if (method == Method.Resistance) { return ""; }
            if (method == Method.SW) { return current.ToString() + " mA"; }
            if (method == Method.Dipswitch)
            {
                return string.Join("/", dip_currents);
            }
            if (method == Method.DualChannelSw)
            {
                return string.Join("/", ch_currents);
            }
            return "-";
        }

        /// <summary>
        /// The constructor sets only the field that matches method; the others stay null.
        /// </summary>
        UInt32? current = null;
        List<UInt32> dip_currents = null;
        List<UInt32> ch_currents = null;
        Method method;

        public class LabelCurrentException : Exception
        {
            public LabelCurrentException(string msg) : base(msg) { }
        }
        public enum Method
        {
            SW,
            Resistance,
            Dipswitch,
            DualChannelSw,

        }
    }
}
