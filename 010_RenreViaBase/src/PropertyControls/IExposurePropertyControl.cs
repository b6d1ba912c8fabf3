namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// The exposure setting of a camera, in milliseconds whatever unit the camera uses
    /// (ExposureValueType).
    /// </summary>
    public interface IExposurePropertyControl : IBasePropertyControl
    {
        double ExposureMs { get; set; }
        RawExposureValueType ExposureValueType { get; }

        /// <summary>
        /// The smallest exposure step, in milliseconds.
        /// </summary>
        double ResolutionMs { get; }
    }
}
