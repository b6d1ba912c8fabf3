/*
 * Shared base for pan-style integer features over the pan/tilt control. These features are always
 * available and writable, with a range starting at 0 in steps of 2.
 */
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    abstract class PelroliaPanFeatureBase : IIntFeature
    {
        protected PelroliaResolutionPanTiltControl _PelroliaResolutionPanTiltControl;
        /// <summary>
        /// Id is the canonical form of the subclass's Name.
        /// </summary>
        public string Id => Name.CanonicalName;
        public abstract PropertyName Name { get; }
        public bool IsImplemented => true;
        public bool IsAvailable => true;
        public bool IsReadable => true;
        public bool IsWritable => true;
        public abstract long Maximum { get; }

        public abstract long Value { get; set; }

        public abstract void Refresh();

        /// <summary>
        /// Empty because subclasses write to the control directly in their Value setters.
        /// </summary>
        public void ApplyValue()
        {
        }

        public long Minimum => 0;
        public long Step => 2;


        protected PelroliaPanFeatureBase(PelroliaResolutionPanTiltControl PelroliaResolutionPanTiltControl)
        {
            _PelroliaResolutionPanTiltControl = PelroliaResolutionPanTiltControl;
        }

    }
}
