/*
 * Adapts the integer feature for tilt, showing the device value in binned units and capping it at
 * the room between the largest binned height and the current image height.
 */
using System;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using TIS.Imaging;

namespace RenreVia.Cameras.Dorrovan
{
    internal class TiltFeature : IntFeature
    {
        private readonly IResolution _resolutionControl;
        private readonly IBinInformation _bin;

        public TiltFeature(VCDPropertyElement tilt, IResolution resolutionControl, IBinInformation _bin) : base(ControlNames.Tilt, tilt)
        {
            _resolutionControl = resolutionControl;
            this._bin = _bin;
        }

        /// <summary>
        /// Example: largest binned height 1024 and current height 768 give a cap of 256, unless the
        /// base maximum is lower.
        /// </summary>
        public override long Maximum => Math.Min(base.Maximum, _resolutionControl.GetMaxBinnedSize().Height - _resolutionControl.GetSize().Height);

        public override void Refresh()
        {
            base.Refresh();
            // Clamps after reloading; the base setter writes only when the scaled value differs.
            Value = Math.Min(Value, Maximum);
        }

        public override long Value
        {
            // Example: BinY 2 and device value 10 read as 5, and setting 5 writes 10.
            get { return base.Value / BinY; }
            set { base.Value = value * BinY; }
        }

        private int BinY
        {
            get
            {
                return _bin?.BinY ?? 1;
            }
        }
    }
}
