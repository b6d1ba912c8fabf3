using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.User
{
    /// <summary>
    /// Integer setting held in the program (no device behind it), with the range set by its
    /// creator. Values are clamped into the range.
    /// </summary>
    internal class IntFeature : FeatureBase, IIntFeature
    {
        private long _value;

        public IntFeature(PropertyName name) : base(name)
        {
            Step = 1;
        }

        public long Minimum { get; set; }

        public long Maximum { get; set; }

        public long Step { get; set; }

        public long Value
        {
            get => _value;
            set => _value = System.Math.Max(Minimum, System.Math.Min(Maximum, value));
        }
    }
}
