/*
 * Supplies the hooks of FakeCameraProxyBase for a fake camera. It lists six colour spaces with
 * RGB24 as the default, adds no extra controls, and offers one fixed resolution of 7360 by 4912.
 * Each grab waits for the exposure time and then returns the result of CreateFrame.
 */
using System.Collections.Generic;
using System.Drawing;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.ImageProcessing;

namespace RenreVia.Cameras.Fake
{
    internal class ResTestCameraProxy : FakeCameraProxyBase
    {

        public ResTestCameraProxy(DeviceTagData dtd) : base(dtd)
        {
            
        }

        protected override ICapturedFrame GrabFrame()
        {
            // Blocks the grabbing thread for the exposure time, so longer exposures give fewer
            // frames per second.
            System.Threading.Thread.Sleep((int) _exposureControl.ExposureMs);
            return CreateFrame();
        }

        protected override List<ColourSpace> GetColourSpaces()
        {
            return new List<ColourSpace>
            {
                new ColourSpace(ColourSpaceId.Colour, "RGB24", 1, 3, false, 8),
                new ColourSpace(ColourSpaceId.Colour, "RGB32", 1, 4, false, 8),
                new ColourSpace(ColourSpaceId.Raw, "MONO8", 1, 1, false, 8),
                new ColourSpace(ColourSpaceId.Raw, "MONO16", 2, 1, false, 16),
                new ColourSpace(ColourSpaceId.RawBayerRG, "RAW16", 2, 1, false, 16),
                new ColourSpace(ColourSpaceId.RawBayerRG, "RAW8", 1, 1, false, 8)
            };
        }

        protected override string GetDefaultColourSpace()
        {
            // This name must match an entry in GetColourSpaces; here it is the first one.
            return "RGB24";
        }

        protected override void AddMoreControls(IPreviewControl previewControl, ControlMap result)
        {
        }
        
        protected override FakeResolutionControl CreateResolutionPropertyControl(IPreviewControl previewControl)
        {
            return new FakeResolutionControl(previewControl, new Size(7360, 4912), new Size[0]);
        }
    }
}
