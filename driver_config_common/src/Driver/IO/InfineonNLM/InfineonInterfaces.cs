/*
 * Declares the Infineon NLM contracts. One loads parameters from an NFC buffer into an instance
 * configuration. The others compute CLO reference points and convert them to and from bytes,
 * either four at a time, eight at a time, or as the two values of a two-point CLO.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.Features;
using driver_config_common.src.DriverInterfaces.NFC;

namespace driver_config_common.src.Driver.IO.InfineonNLM
{
    public interface IInfineonParameterLoader
    {
        /// <summary>
        /// read_smart_data decides whether smart data groups are read as well.
        /// </summary>
        void LoadAllParametersInfineon(IInstanceConfig instanceConfig, INFCBuffer buffer, IEnumerable<string> groupsToRead, IImmutableDictionary<string, FeatureGroup> featureGroups, bool read_smart_data);
    }

    internal interface IInfineonReferencePointCalculator
    {
        (uint dc, uint otc)[] GetPointsWhenSettingCLO_EndingPoint(uint current_start_dc_value, uint clo_end_otc_value);
    }

    internal interface IInfineonClo4RefPointSerializer
    {
        FourReferenceBytes GetFullBytesFor4RefPoints(IEnumerable<(uint, uint)> reference_points_4pcs);
        (uint dc, uint otc)[] Get4ReferencePoints(FourReferenceBytes ref_bytes);
    }

    internal interface IAllCloRefPointSerializer
    {
        List<(uint dc, uint otc)> GetReferencePointValues(InfineonRefPointBytes bytes);
        InfineonRefPointBytes GetReferencePointBytes((uint dc, uint otc)[] refPointsValues);
    }

    internal interface IInfineonCLOByteCalculator
    {
        (uint dc, uint otc) GetTwoPointCLOValues(InfineonRefPointBytes bytes);
        InfineonRefPointBytes GetRefPointBytesForTwoPointCLO(uint dc, uint otc);
    }
}
