/*
 * Fakes a camera for testing resolutions and formats. It offers six colour spaces across RGB, mono
 * and RGGB Bayer at 8 or 16 bits, defaults to RGB24 and allows sizes up to 16000 by 10000. Each
 * grab sleeps for the exposure time and then builds the frame with CreateFrame.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
    internal class ResTestCameraProxy : FakeCameraProxyBase
    {
        public ResTestCameraProxy(DeviceTagData dtd) : base(dtd)
        {
        }

        protected override BufferFrame GrabFrame(CancellationToken token)
        {
            // The exposure is truncated to whole milliseconds for the sleep.
            Thread.Sleep((int)_exposureControl.ExposureMs);
            return CreateFrame();
        }

        protected override List<ColourSpace> GetColourSpaces()
        {
            return new List<ColourSpace>
            {
                new ColourSpace(ColourSpaceId.RGB, "RGB24", 1, 3, false, 8),
                new ColourSpace(ColourSpaceId.RGB, "RGB32", 1, 4, false, 8),
                new ColourSpace(ColourSpaceId.Mono, "MONO8", 1, 1, false, 8),
                new ColourSpace(ColourSpaceId.Mono, "MONO16", 2, 1, false, 16),
                new ColourSpace(ColourSpaceId.Bayer_RGGB, "RAW16", 2, 1, false, 16),
                new ColourSpace(ColourSpaceId.Bayer_RGGB, "RAW8", 1, 1, false, 8)
            };
        }

        protected override string GetDefaultColourSpace()
        {
            return "RGB24";
        }

        protected override void AddMoreControls(IPreviewControl previewControl, ControlMap result)
        {
        }

        protected override FakeResolutionControl CreateResolutionPropertyControl(IPreviewControl previewControl)
        {
            // Configure a set of resolution to do stuff with
            return new FakeResolutionControl(previewControl, new Size(16000, 10000),new Size[0] );
        }
    }
}
