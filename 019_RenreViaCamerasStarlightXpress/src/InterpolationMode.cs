namespace RenreVia.Cameras.StarlightXpress
{
    /// <summary>
    /// The sizes quoted refer to M25 sensor output. Capturing a single field halves the height to
    /// 247 rows.
    /// </summary>
    internal enum InterpolationMode
    {
        CaptureOddThenEven, // Capture both fields in odd even scan order. Camera driver returns interpolated pixels in the missing rows so output is 659x494 for M25
        InterpolateFromOdd, // Captured image interpolates odd rows from even at 659x494
        InterpolateFromEven, //  Captured image interpolates even rows from odd at 659x494
        CaptureOddOnly, //  Capture odd lines only at 659x247
        CaptureEvenOnly, //  Capture even lines only at 659x247
        CaptureBothFields //  Capture both fields in natural W*2xH/2 order in field minimising smear - only enabled on M25C rev 2 and up
    }

}
