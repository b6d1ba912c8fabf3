using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
    /// <summary>
    /// Mock int feature
    /// </summary>
    /// <inheritdoc />
    public class MockIntFeature : FeatureBase, IIntFeature
    {
        /// <summary>
        /// Create a new feature
        /// </summary>
        /// <param name="name">name of the feature</param>
        public MockIntFeature(PropertyName name) : base(name)
        {
            // Defaults to a range of 0..100 in steps of 1. Value is not clamped to the range.
            Minimum = 0L;
            Maximum = 100L;
            Value = 0;
            Step = 1;
        }

        /// <inheritdoc />
        public long Step { get; set; }

        /// <inheritdoc />
        public long Minimum { get; set; }

        /// <inheritdoc />
        public long Maximum { get; set; }

        /// <inheritdoc />
        public long Value { get; set; }
    }
}
