/*
 * Exposes vertical movement of the region of interest as a tilt value from zero up to the free
 * height left above the region.
 */
namespace RenreVia.Cameras.Pelrolia
{
    using RenreVia.Base;
    using RenreVia.Base.PropertyControls;

    internal class PelroliaTiltFeature : PelroliaPanFeatureBase
    {
        private long _value = 0;

        public PelroliaTiltFeature(PelroliaResolutionPanTiltControl PelroliaResolutionPanTiltControl) :
            base(PelroliaResolutionPanTiltControl)
        {
        }

        public override PropertyName Name => ControlNames.Tilt;
        /// <summary>
        /// Free height: a maximum of 1200 and a region of 800 give 400.
        /// </summary>
        public override long Maximum => _PelroliaResolutionPanTiltControl.MaximumSize.Height - _PelroliaResolutionPanTiltControl.Size.Height;
        public override long Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;

                // Clamped to 0..Maximum, then stored as offset Maximum - value: with Maximum 400,
                // a value of 100 puts the offset Y at 300.
                if (_value > Maximum) _value = Maximum;
                if (_value < 0) _value = 0;

                // Vertical flip is necessary
                _PelroliaResolutionPanTiltControl.Offset = new System.Drawing.Point(_PelroliaResolutionPanTiltControl.Offset.X, (int)(Maximum - _value));
            }
        }

        /// <summary>
        /// Centres the region: Maximum 400 gives value 200 and offset Y 200.
        /// </summary>
        public override void Refresh()
        {
            // No direct way to read values for Offset so we'll take a wild guess and assume it's not moved
            Value = Maximum / 2;
        }
    }
}
