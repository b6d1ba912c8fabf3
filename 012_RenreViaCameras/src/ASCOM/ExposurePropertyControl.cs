using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.ASCOM
{
    /// <summary>
    /// The exposure of an ASCOM camera in seconds. It is held here and passed to each
    /// StartExposure, so nothing is written to the driver when it changes.
    /// </summary>
    internal class ExposurePropertyControl : DoublePropertyControl, IDoubleExposureProperty
    {
        private readonly double _resolutionSeconds;

        /// <param name="resolutionSeconds">The driver's ExposureResolution; 0 when it has none.</param>
        public ExposurePropertyControl(double resolutionSeconds)
        {
            _resolutionSeconds = resolutionSeconds;
            StopPreviewWhenChanging = false;
        }

        public double ExposureMs
        {
            get => Value * 1000.0;
            set => Value = value / 1000.0;
        }

        public RawExposureValueType ExposureValueType => RawExposureValueType.Seconds;

        public double ResolutionMs => _resolutionSeconds * 1000.0;
    }
}
