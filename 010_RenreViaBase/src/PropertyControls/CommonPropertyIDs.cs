/*
 * Identifiers for common camera, mount and display properties; Other is 0 and each later member
 * takes the next value in declaration order, so inserting one renumbers everything after it
 * wherever the numbers are stored or compared.
 */
namespace RenreVia.Base.PropertyControls
{
    public enum CommonPropertyIDs
    {
        Other,
        Exposure,
        FrameRate,
        Pan,
        Tilt,
        Resolution,
        ColourSpace,
        OutputFormat,
        Focus,
        FilterWheel,
        FrameFilter,
        Binning,
        Gain,
        Timestamp,
        Temperature,
        ST4,
        Mount,
        Gamma,
        BlackLevel,
        Contrast,
        WhiteBalanceRed,
        WhiteBalanceGreen,
        WhiteBalanceBlue,
        GPSFrameControl,
        SubtractDark,
        ApplyFlat,
        Brightness,
        CoolerOnOff,
        CoolerPower,
        TargetTemperature,
        Debayer,
        RedGain,
        GreenGain,
        BlueGain,
        DigitalGain,
        CameraMode,
        DisplayBlackPoint,
        DisplayMidPoint,
        DisplayWhitePoint,
        BackgroundSubtraction,
        Saturation,
        Sharpness,
        GUIDER_ENABLEGUIDER,
        ROIX,
        ROIY,
        PanTiltReset
    }
}
