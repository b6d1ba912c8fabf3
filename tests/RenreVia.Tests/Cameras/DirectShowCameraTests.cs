using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DirectShowLib;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.NewDirectShow;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The DirectShow camera plug-in (RenreVia.Cameras.DS3 over RenreVia.Cameras.NewDirectShow):
    /// its enumeration of the stand-in's simulated webcam, and the control code that reads a device's
    /// stream formats and camera controls, fed by a filter made in the test.
    /// </summary>
    public class DirectShowCameraTests
    {
        /// <summary>
        /// A capture filter with camera controls only: exposure runs -11..1 (2^n s), set manually.
        /// </summary>
        private class CameraControlFilter : IBaseFilter, IAMCameraControl
        {
            private const int E_NOTIMPL = unchecked((int)0x80004001);

            public readonly Dictionary<CameraControlProperty, int> Values = new Dictionary<CameraControlProperty, int>
            {
                {CameraControlProperty.Exposure, -5},
            };

            public int EnumPins(out IEnumPins ppEnum)
            {
                ppEnum = null;
                return E_NOTIMPL;
            }

            public int GetRange(CameraControlProperty property, out int min, out int max, out int step, out int def, out CameraControlFlags flags)
            {
                min = -11; max = 1; step = 1; def = -5; flags = CameraControlFlags.Manual;
                return Values.ContainsKey(property) ? 0 : E_NOTIMPL;
            }

            public int Set(CameraControlProperty property, int value, CameraControlFlags flags)
            {
                if (!Values.ContainsKey(property)) return E_NOTIMPL;
                Values[property] = value;
                return 0;
            }

            public int Get(CameraControlProperty property, out int value, out CameraControlFlags flags)
            {
                flags = CameraControlFlags.Manual;
                return Values.TryGetValue(property, out value) ? 0 : E_NOTIMPL;
            }
        }

        [Fact]
        public void EnumeratorFoundByAttributeListsTheSimulatedWebcam()
        {
            var enumerator = new InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute>().Execute()
                .Single(e => e.ProviderDescription == "DirectShow Cameras");

            Assert.Equal("Simulated Webcam", enumerator.GetDevices().Single().DeviceName);
            Assert.NotNull(enumerator.CreateCaptureProvider());
        }

        [Fact]
        public void StreamFormatIsReadFromTheMediaType()
        {
            var vih = new VideoInfoHeader { AvgTimePerFrame = 333333 };
            vih.BmiHeader.Width = 640;
            vih.BmiHeader.Height = 480;
            vih.BmiHeader.BitCount = 24;
            vih.BmiHeader.XPelsPerMeter = 2;
            vih.BmiHeader.YPelsPerMeter = 2;
            var mediaType = new AMMediaType { majorType = MediaType.Video, subType = MediaSubType.RGB24, formatType = FormatType.VideoInfo };
            mediaType.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));
            mediaType.formatPtr = Marshal.AllocCoTaskMem(mediaType.formatSize);
            try
            {
                Marshal.StructureToPtr(vih, mediaType.formatPtr, false);

                var mode = StreamConfigPropertyControl.BuildModeInfoFromMediaType(mediaType, 3);

                Assert.Equal(3, mode.Index);
                Assert.Equal(640, mode.Width);
                Assert.Equal(480, mode.Height);
                Assert.Equal(30.0f, mode.FrameRate);
                Assert.Equal("RGB24", mode.Compression);
                Assert.Equal(2, mode.XBin);
                Assert.Equal(2, mode.YBin);
            }
            finally
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
            }
        }

        [Fact]
        public void ExposureControlWritesPowersOfTwoSecondsToTheDevice()
        {
            var filter = new CameraControlFilter();
            var graph = new CaptureGraphBuilder((ICaptureGraphBuilder2)new CaptureGraphBuilder2(), (IGraphBuilder)new FilterGraph());
            graph.SetSource(filter);
            var map = new ControlMap();

            new CaptureControlFactory(graph, null, "Test camera", null).Execute(map);

            var exposure = (IIntExposureProperty)map.Find(CommonPropertyIDs.Exposure);
            Assert.Equal(CommonPropertyIDs.Exposure, exposure.Id);
            Assert.Equal(-11, exposure.Minimum);
            Assert.Equal(1, exposure.Maximum);
            Assert.Equal(1000.0 / 32, exposure.ExposureMs, 3);

            exposure.ExposureMs = 100; // nearest power of two: 2^-3 s
            Assert.Equal(-3, filter.Values[CameraControlProperty.Exposure]);
            Assert.Equal(125.0, exposure.ExposureMs, 3);
        }
    }
}
