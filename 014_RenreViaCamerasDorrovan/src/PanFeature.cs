/*
 * Horizontal pan offset presented in binned pixels, capped so the image region stays within the
 * maximum binned width at the current resolution.
 */
using System;
using RenreVia.Base;
using TIS.Imaging;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Dorrovan
{
    internal class PanFeature : IntFeature
    {
        private readonly IBinInformation _bin;
        private readonly IResolution _resolutionControl;

        public PanFeature(VCDPropertyElement pan, IResolution resolutionControl, IBinInformation bin) : 
            base(RenreVia.Base.ControlNames.Pan, pan)
        {
            _resolutionControl = resolutionControl;
            _bin = bin;
        }

        /// <summary>
        /// E.g. a maximum binned width of 1920 and a current width of 640 allow at most 1280.
        /// </summary>
        public override long Maximum
            => Math.Min(base.Maximum, _resolutionControl.GetMaxBinnedSize().Width - _resolutionControl.GetSize().Width);

        public override void Refresh()
        {
            base.Refresh();
            Value = Math.Min(Value, Maximum);
        }

        public override long Value
        {
            // Integer division: a raw 401 with BinX 2 reads as 200; writing 200 stores 400.
            get => base.Value / BinX;
            set => base.Value = value * BinX;
        }

        private int BinX => _bin?.BinX ?? 1;
    }
}
