namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Feature holding a value within a range.
    /// </summary>
    public interface IValueFeature<T> : IFeatureBase
    {
        T Value { get; set; }
        T Minimum { get; }
        T Maximum { get; }

        /// <summary>
        /// Re-reads the value (and range) from the device.
        /// </summary>
        void Refresh();
    }
}
