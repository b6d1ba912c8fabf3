using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
    /// <summary>
    /// Mock Double Feature
    /// </summary>
    /// <inheritdoc />
    public class MockFloatFeature: FeatureBase, IDoubleFeature
    {
        /// <summary>
        /// Create a new feature
        /// </summary>
        /// <param name="name">Name of the feature</param>
        public MockFloatFeature(PropertyName name):
            base(name)
        {
            // Value is not clamped to Minimum..Maximum by these auto-properties.
            Minimum = 0d;
            Maximum = 1000000d;
            Value = 0;
        }
        /// <inheritdoc />
        public double Minimum { get; set; }

        /// <inheritdoc />
        public double Maximum { get; set; }

        /// <inheritdoc />
        public double Value { get; set; }
    }
}
