using System.Collections.Generic;

namespace driver_config_common.src.Driver
{
    /// <summary>
    /// Links between parameters, read from the device descriptions, that ParameterLinkParser
    /// follows when one parameter changes. Every kind of link may be absent (null).
    /// </summary>
    public class ParameterLinks
    {
        public List<BooleanModifier> Boolean { get; set; }
        public List<BooleanToByteLink> BooleanToByte { get; set; }
        public List<OverrideValueLink> OverrideValueLinks { get; set; }
        public MultiChannelCurrentScalingModifier MultiChannelCurrentScaling { get; set; }
        public MultiChannelPowerCalculations MultiChannelPowerCalculations { get; set; }
        public PowerOnLastLevelSafetyModifier PowerOnLastLevelModifier { get; set; }
        public SumIntegerLink SumInteger { get; set; }
        public OnChangedCallbackOpts OnChangedCallbacks { get; set; }
    }

    /// <summary>
    /// Every id in Positive takes the value given to any one of them.
    /// </summary>
    public class BooleanModifier
    {
        public List<string> Positive { get; set; }
    }

    /// <summary>
    /// ValueMap maps each value of the byte ByteId to the bool id that stands for it.
    /// </summary>
    public class BooleanToByteLink
    {
        public string ByteId { get; set; }
        public byte ByteDefaultValue { get; set; }
        public Dictionary<byte, string> ValueMap { get; set; }
    }

    public class OverrideValueLink
    {
        public string Val1Id { get; set; }
        public uint Val1OverrideValue { get; set; }
        public uint Val1DefaultValue { get; set; }
        public string Val2Id { get; set; }
        public uint Val2OverrideValue { get; set; }
        public uint Val2DefaultValue { get; set; }
    }

    public class MultiChannelCurrentScalingModifier
    {
        /// <summary>Channel current id to the id of its scale value.</summary>
        public Dictionary<string, string> IdsToScaleIds { get; set; }
        public string BaseCurrentId { get; set; }
        public string SumCurrentId { get; set; }
    }

    /// <summary>
    /// VoltageIds and CurrentIds are index-aligned, one entry per channel.
    /// </summary>
    public class MultiChannelPowerCalculations
    {
        public string[] VoltageIds { get; set; }
        public string[] CurrentIds { get; set; }
        public string SumPowerId { get; set; }
    }

    /// <summary>
    /// Each slave maps to { override value, default value }.
    /// </summary>
    public class PowerOnLastLevelSafetyModifier
    {
        public string MasterId { get; set; }
        public Dictionary<string, int[]> SlavesWithOverrideAndDefaultMap { get; set; }
    }

    /// <summary>
    /// IdTotal follows SourceId1 + SourceId2.
    /// </summary>
    public class SumIntegerLink
    {
        public string SourceId1 { get; set; }
        public string SourceId2 { get; set; }
        public string IdTotal { get; set; }
    }

    public class OnChangedCallbackOpts
    {
        public BoolControlCallbackOpts BoolOpts { get; set; }
    }

    public class BoolControlCallbackOpts
    {
        public List<BoolOnChangedCallbackOpts> OnChanged { get; set; }
        public List<BoolOnCheckedCallbackOpts> OnChecked { get; set; }
        public List<BoolOnCheckedCallbackOpts> OnUnChecked { get; set; }
    }

    /// <summary>
    /// When any of MasterIds changes, ToSetOnChange is applied.
    /// </summary>
    public class BoolOnChangedCallbackOpts
    {
        public List<string> MasterIds { get; set; }
        public Dictionary<string, object> ToSetOnChange { get; set; }
    }

    /// <summary>
    /// Applied only when the master is set to true (OnChecked) or to false (OnUnChecked).
    /// </summary>
    public class BoolOnCheckedCallbackOpts : BoolOnChangedCallbackOpts
    {
    }
}
