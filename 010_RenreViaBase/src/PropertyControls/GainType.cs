/*
 * Units a gain value is expressed in; Unknown is the zero default.
 */
namespace RenreVia.Base.PropertyControls
{
    public enum GainType
    {
        Unknown,
        Decibels,
        TenthDecibels,
        Multiplicative,
        OtherCalibrated
    }
}
