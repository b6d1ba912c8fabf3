using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.User
{
    /// <summary>
    /// Floating-point setting held in the program (no device behind it), with the range set by
    /// its creator. Values are clamped into the range.
    /// </summary>
    internal class DoubleFeature : FeatureBase, IDoubleFeature
    {
        private double _value;

        public DoubleFeature(PropertyName name) : base(name)
        {
        }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public double Value
        {
            get => _value;
            set => _value = System.Math.Max(Minimum, System.Math.Min(Maximum, value));
        }
    }
}
