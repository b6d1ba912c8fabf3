namespace RenreVia.Base
{
    /// <summary>
    /// Unit of the raw value behind an exposure control. Several names are kept for one unit,
    /// as the camera plug-ins spell them differently.
    /// </summary>
    public enum RawExposureValueType
    {
        /// <summary>DirectShow's log2-seconds integer exposure.</summary>
        DirectShow,
        MicroSeconds,
        MilliSeconds,
        Seconds,
        /// <summary>Seconds, applied through a DirectShow exposure property.</summary>
        SecondsBackedByDirectShow,
        /// <summary>A raw device value with no fixed unit.</summary>
        Raw,
        /// <summary>The control's own value, with no conversion.</summary>
        Value,

        Microseconds = MicroSeconds,
        RawMicroSeconds = MicroSeconds,
        Milliseconds = MilliSeconds,
        ExposureTimeMs = MilliSeconds,
        /// <summary>Microseconds scaled by 10^-6, i.e. seconds.</summary>
        UsMinus6 = Seconds,
        Integral = DirectShow
    }
}
