/*
 * Defines the property contract for a smart parameter and three plain structs for multi-channel
 * current data. The scale struct pairs one ushort base current with a byte array of scale values.
 * Its _AsFloat twin has the same shape in floats.
 */
namespace driver_config_common.src.Driver.Features
{
    public interface ISmartParameter
    {
        string Id { get; set; }
        string Label { get; set; }
        string Unit { get; set; }
        SmartParameter.ValueType Type { get; set; }
        bool IsResettable { get; set; }
        SmartParameterEditSettingsType EditSettings { get; set; }
        /// <summary>
        /// Null means no mask is set. Because the type is nullable, a mask of 0 can be told apart
        /// from having no mask.
        /// </summary>
        long? Mask { get; set; }
    }

    public struct MultiChannelCurrentScaleData
    {
        public ushort base_current;
        public byte[] scale_values;
    }

    public struct MultiChannelCurrentScaleData_AsFloat
    {
        public float base_current;
        public float[] scale_values;
    }

    public struct MultiChannelCurrentSettings
    {
        public float[] current_values;
    }
}
