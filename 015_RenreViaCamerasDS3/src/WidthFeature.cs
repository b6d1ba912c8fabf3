/*
 * Reports an integer width feature fixed at 1024, with minimum, maximum and value all equal.
 */
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.DS3
{
    internal class WidthFeature : FeatureBase, IIntFeature
    {
        public WidthFeature() : base(ControlNames.Dummy)
        {
            // Equal minimum and maximum leave 1024 as the only valid width, though Value stays
            // settable.
            Minimum = 1024;
            Maximum = 1024;
            Value = 1024;
            Step = 1;
        }

        public long Minimum { get; }

        public long Maximum { get; }

        public long Value { get; set; }

        public long Step { get; }
    }
}
