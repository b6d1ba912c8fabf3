using System.Drawing;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.QHY
{
    /// <summary>
    /// The pan tilt features are not real features of the camera like anything else, as they must calculate an allowable range based
    /// on the current resolution and binning, which has to happen each frame.
    /// </summary>
    /// <remarks>
    /// If we had a refreshed-before-each frame event to hook we would use that, but as it is we attach to the resolution change event
    /// as tht will probably cover most cases, although note that if the capture is in progress it will fail, as you can't change resolution 
    /// when streaming frames.
    /// </remarks>
    internal abstract class PanTiltFeature : FeatureBase, IIntFeature
    {
        private readonly ResolutionPropertyControl _res;
        private bool _maxSize = false;

        protected PanTiltFeature(PropertyName name, ResolutionPropertyControl res, BinPropertyControl bin) : base(name)
        {
            _res = res;
            _res.Changed += _res_Changed;
            bin.Changed += _res_Changed;


            RefreshRange();
            // Step is assigned after RefreshRange; it has no effect on the clamping, which does
            // not round to the step.
            Step = 4;
        }

        private void _res_Changed(object sender, System.EventArgs e)
        {
            RefreshRange();
        }

        /// <summary>
        /// The offset range is the difference between the largest binned size and the current size
        /// along one axis, e.g. 1920 max and 640 current gives 0..1280.
        /// </summary>
        private void RefreshRange()
        {
            Minimum = 0;
            var sizeMax = _res.GetMaxBinnedSize();
            var size = _res.GetSize();
            Minimum = 0;
            Maximum = Select(sizeMax) - Select(size);
            var val = Value;
            // The current offset is clamped into the new range so a shrinking range cannot leave
            // it out of bounds.
            val = System.Math.Max(Minimum, val);
            val = System.Math.Min(Maximum, val);
            // Coming from full size (where the only offset was 0), an offset of 0 is re-centred in
            // the new range.
            if (_maxSize && val == 0)
            {
                val = Minimum + (Maximum / 2);
            }

            Value = val;
            // Recorded after use so the next range refresh knows whether the previous size was the
            // full size.
            _maxSize = size == sizeMax;
        }

        protected abstract int Select(Size sz);


        public long Minimum { get; private set; }
        public long Maximum { get; private set; }
        public long Value { get; set; }
        public long Step { get; }
    }

    internal class PanFeature : PanTiltFeature
    {
        public PanFeature(ResolutionPropertyControl res, BinPropertyControl bin) : base(ControlNames.Pan, res, bin)
        {
        }

        protected override int Select(Size sz)
        {
            return sz.Width;
        }
    }
    internal class TiltFeature : PanTiltFeature
    {
        public TiltFeature(ResolutionPropertyControl res, BinPropertyControl bin) : base(ControlNames.Tilt, res, bin)
        {
        }

        protected override int Select(Size sz)
        {
            return sz.Height;
        }
    }
    
}
