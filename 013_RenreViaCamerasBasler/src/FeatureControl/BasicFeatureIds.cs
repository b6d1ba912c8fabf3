/*
 * Lists the camera feature names that the feature wrappers accept. Each wrapper passes the
 * member's ToString() text to the device as the feature name, so a member must be spelled exactly
 * like the camera's node. The None members in the integer and float lists are the factory's
 * default secondary id, meaning no fallback.
 */
namespace RenreVia.Cameras.Basler.FeatureControl
{
    #region Ids

    public enum IntFeatureIds
    {
        /// <summary>
        /// Never looked up on the device: FeatureFactory compares a secondary id against None to
        /// decide whether to retry.
        /// </summary>
        None,
        BalanceRatioRaw,
        GainRaw,
        BlackLevelRaw,
        DigitalShift,
        PixelDynamicRangeMin,
        PixelDynamicRangeMax,
        Width,
        Height,
        OffsetX,
        OffsetY,
        AutoTargetValue,
        AutoGainRawLowerLimit,
        AutoGainRawUpperLimit
    }


    public enum StringFeatureIds
    {
        DeviceUserID
    }


    public enum FloatFeatureIds
    {
        None,
        ExposureTimeAbs,
        Gamma,
        AutoExposureTimeAbsUpperLimit,
        AutoExposureTimeAbsLowerLimit,
        AcquisitionFrameRateAbs,
        ResultingFrameRateAbs,
        AcquisitionFrameRate,
        ResultingFrameRate,
        ExposureTime,
        Gain,
        BlackLevel
    }


    public enum EnumFeatureIds
    {
        GainAuto,
        BalanceWhiteAuto,
        ExposureAuto,
        BalanceRatioSelector,
        PixelSize,
        GammaSelector,
        PixelFormat,
        ExposureMode,
        ParameterSelector,
        TriggerSelector,
        TriggerMode,
        TriggerSource,
        LineSelector
    }

    public enum BoolFeatureIds
    {
        ReverseX,
        GammaEnable,
        AcquisitionFrameRateEnable,
        RemoveLimits,
        LineInverter,
        CenterX,
        CenterY
    }

    #endregion
}
