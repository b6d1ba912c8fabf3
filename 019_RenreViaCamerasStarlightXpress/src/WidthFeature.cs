/*
 * Fixed width feature under the dummy control name: minimum, maximum and start value are all 1024
 * with step 1, and only Value can be set.
 */
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.StarlightXpress
{
    internal class WidthFeature : FeatureBase, IIntFeature
    {
        public WidthFeature() : base(ControlNames.Dummy)
        {
            Minimum = 1024;
            Maximum = 1024;
            Value = 1024;
            Step = 1;
        }

        public long Minimum { get; }
        public long Maximum { get; }
        

        public long Value
        {
            get; set;
        }

        public long Step { get; }
    }
}
