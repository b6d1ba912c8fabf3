namespace RenreVia.Base.PropertyControls
{
    public static class PropertyControlExtensions
    {
        /// <summary>
        /// The exposure time in seconds when the control is an exposure control, otherwise null
        /// (also for a null control).
        /// </summary>
        public static double? GetExposureSeconds(this IBasePropertyControl control)
        {
            return control is IExposurePropertyControl exposure ? exposure.ExposureMs / 1000.0 : (double?)null;
        }
    }
}
