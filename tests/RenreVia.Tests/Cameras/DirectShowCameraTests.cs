/*
 * Tests the DirectShow camera plug-in. One test finds its enumerator through the attribute-driven
 * factory and checks the single listed device. The other tests feed the plug-in's control code
 * hand-made filters and media types, then read back what it wrote. Each fake filter implements
 * only the COM interfaces it is queried for and answers E_NOTIMPL elsewhere. The assertions trace
 * values through three conversions: 100 ns frame times to frame rates, power-of-two exponents to
 * milliseconds, and an inverted raw exposure scale.
 */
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
    /// stream formats and camera controls, and drives a Philips SPC 900 through its driver's own
    /// property set, fed by filters made in the test.
    /// </summary>
    public class DirectShowCameraTests
    {
        /// <summary>
        /// A capture filter with camera controls only: exposure runs -11..1 (2^n s), set manually.
        /// </summary>
        private class CameraControlFilter : IBaseFilter, IAMCameraControl
        {
            /// <summary>
            /// Returned for each call or property the filter does not support, so the control code
            /// gets a failing HRESULT instead of a value.
            /// </summary>
            private const int E_NOTIMPL = unchecked((int)0x80004001);

            /// <summary>
            /// Only keys present here count as supported. The default -5 means 2^-5 s, so the
            /// exposure control reads 31.25 ms before anything is set.
            /// </summary>
            public readonly Dictionary<CameraControlProperty, int> Values = new Dictionary<CameraControlProperty, int>
            {
                {CameraControlProperty.Exposure, -5},
            };

            public int EnumPins(out IEnumPins ppEnum)
            {
                // Gives no pin enumerator, because these tests exercise only the filter's control
                // interfaces.
                ppEnum = null;
                return E_NOTIMPL;
            }

            public int GetRange(CameraControlProperty property, out int min, out int max, out int step, out int def, out CameraControlFlags flags)
            {
                // The out values are filled for every property, as the signature requires, but
                // success is returned only for properties held in Values.
                min = -11; max = 1; step = 1; def = -5; flags = CameraControlFlags.Manual;
                return Values.ContainsKey(property) ? 0 : E_NOTIMPL;
            }

            public int Set(CameraControlProperty property, int value, CameraControlFlags flags)
            {
                // Unsupported properties are refused without adding a key, so Values holds exactly
                // what the control code wrote.
                if (!Values.ContainsKey(property)) return E_NOTIMPL;
                Values[property] = value;
                return 0;
            }

            public int Get(CameraControlProperty property, out int value, out CameraControlFlags flags)
            {
                flags = CameraControlFlags.Manual;
                // On a miss, TryGetValue leaves value at 0, and the E_NOTIMPL return tells the
                // caller not to use it.
                return Values.TryGetValue(property, out value) ? 0 : E_NOTIMPL;
            }
        }

        /// <summary>
        /// A Philips SPC 900 driver: no camera control interface, a proc amp with nothing
        /// adjustable, and its own kernel-streaming property set (raw exposure 0..10, gain 0..63).
        /// </summary>
        private class Spc900Filter : IBaseFilter, IAMVideoProcAmp, IKsControl
        {
            private const int E_NOTIMPL = unchecked((int)0x80004001);
            /// <summary>
            /// The driver's private property set. KsProperty answers only requests that carry this
            /// set's identifier.
            /// </summary>
            private static readonly Guid DriverSet = new Guid("1b3c6c20-cce8-11d3-a59b-00104b13eaf2");
            /// <summary>
            /// Upper ends of the ranges for exposure (id 8, raw 0..10) and gain (id 9, 0..63).
            /// Other ids get no basic-support answer.
            /// </summary>
            private static readonly Dictionary<int, int> Maximum = new Dictionary<int, int> { { 8, 10 }, { 9, 63 } };

            /// <summary>Driver values by property id (6 flicker free, 7 auto exposure, 8 exposure, 9 gain, 23 auto all).</summary>
            public readonly Dictionary<int, int> Values = new Dictionary<int, int>();

            public void KsProperty(IntPtr property, uint propertyLength, IntPtr data, uint dataLength, out uint bytesReturned)
            {
                // Reports the whole data buffer as returned for every request, including ignored
                // ones.
                bytesReturned = dataLength;
                // The header follows the kernel-streaming layout: a 16-byte set GUID, then the
                // property id at byte 16 and the request flags at byte 20.
                var id = Marshal.ReadInt32(property, 16);
                var action = Marshal.ReadInt32(property, 20);
                // A request for a foreign set leaves data unwritten, so a get on it reads back
                // whatever the caller's buffer held.
                if ((Guid)Marshal.PtrToStructure(property, typeof(Guid)) != DriverSet)
                    return;
                if (action == 2) // set: the value follows the property header
                    Values[id] = Marshal.ReadInt32(property, 24);
                else if (action == 1) // get: the value is the data's eighth word
                    Marshal.WriteInt32(data, 28, Values.TryGetValue(id, out var value) ? value : 0);
                else if (action == 0x200 && Maximum.TryGetValue(id, out var max)) // basic support: the range ends the data
                    Marshal.WriteInt32(data, 68, max);
            }

            /// <summary>
            /// Only KsProperty is expected here; any method or event call throws and fails the
            /// test.
            /// </summary>
            public void KsMethod(KsPropertyOrMethod method, uint methodLength, IntPtr methodData, uint dataLength, out uint bytesReturned) => throw new NotSupportedException();

            public void KsEvent(KsPropertyOrMethod ksEvent, uint eventLength, IntPtr eventData, uint dataLength, out uint bytesReturned) => throw new NotSupportedException();

            public int EnumPins(out IEnumPins ppEnum)
            {
                ppEnum = null;
                return E_NOTIMPL;
            }

            public int GetRange(VideoProcAmpProperty property, out int min, out int max, out int step, out int def, out VideoProcAmpFlags flags)
            {
                // Every proc amp property fails, so exposure and gain can only come from the
                // driver's property set.
                min = max = step = def = 0;
                flags = VideoProcAmpFlags.None;
                return E_NOTIMPL;
            }

            public int Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags) => E_NOTIMPL;

            public int Get(VideoProcAmpProperty property, out int value, out VideoProcAmpFlags flags)
            {
                value = 0;
                flags = VideoProcAmpFlags.None;
                return E_NOTIMPL;
            }
        }

        [Fact]
        public void EnumeratorFoundByAttributeListsTheSimulatedWebcam()
        {
            // Found the way the program finds plug-ins, by the enumerator attribute. Single throws
            // if the description matches no enumerator or several.
            var enumerator = new InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute>().Execute()
                .Single(e => e.ProviderDescription == "DirectShow Cameras");

            Assert.Equal("Simulated Webcam", enumerator.GetDevices().Single().DeviceName);
            Assert.NotNull(enumerator.CreateCaptureProvider());
        }

        [Fact]
        public void StreamFormatIsReadFromTheMediaType()
        {
            // AvgTimePerFrame is in 100 ns units. 333333 is 33.3333 ms, and 10^7 / 333333 gives
            // the asserted 30.0 fps.
            var vih = new VideoInfoHeader { AvgTimePerFrame = 333333 };
            vih.BmiHeader.Width = 640;
            vih.BmiHeader.Height = 480;
            vih.BmiHeader.BitCount = 24;
            // The pixels-per-meter fields are what the mode's XBin and YBin are asserted from
            // below.
            vih.BmiHeader.XPelsPerMeter = 2;
            vih.BmiHeader.YPelsPerMeter = 2;
            var mediaType = new AMMediaType { majorType = MediaType.Video, subType = MediaSubType.RGB24, formatType = FormatType.VideoInfo };
            mediaType.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));
            // The format block is unmanaged COM memory, so it is freed in finally even when an
            // assert fails.
            mediaType.formatPtr = Marshal.AllocCoTaskMem(mediaType.formatSize);
            try
            {
                Marshal.StructureToPtr(vih, mediaType.formatPtr, false);

                // 3 is the mode's position in the device's list and comes back as mode.Index.
                var mode = StreamConfigPropertyControl.BuildModeInfoFromMediaType(mediaType, 3);

                Assert.Equal(3, mode.Index);
                Assert.Equal(640, mode.Width);
                Assert.Equal(480, mode.Height);
                Assert.Equal(30.0f, mode.FrameRate);
                Assert.Equal("RGB24", mode.Compression);
                Assert.Equal(2, mode.XBin);
                Assert.Equal(2, mode.YBin);
                // The current mode is read without an index and matches the listed one in a hash set.
                Assert.Single(new HashSet<ModeInfo> { mode, StreamConfigPropertyControl.BuildModeInfoFromMediaType(mediaType, -1) });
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
            // Real graph builder objects with the fake filter set as the source, for the factory
            // to query.
            var graph = new CaptureGraphBuilder((ICaptureGraphBuilder2)new CaptureGraphBuilder2(), (IGraphBuilder)new FilterGraph());
            graph.SetSource(filter);
            var map = new ControlMap();

            // Fills map with the controls the factory builds for the graph's source filter.
            new CaptureControlFactory(graph, null, "Test camera", null).Execute(map);

            var exposure = (IIntExposureProperty)map.Find(CommonPropertyIDs.Exposure);
            Assert.Equal(CommonPropertyIDs.Exposure, exposure.Id);
            Assert.Equal(-11, exposure.Minimum);
            Assert.Equal(1, exposure.Maximum);
            // The default -5 read back: 2^-5 s = 1000/32 = 31.25 ms.
            Assert.Equal(1000.0 / 32, exposure.ExposureMs, 3);

            exposure.ExposureMs = 100; // nearest power of two: 2^-3 s
            Assert.Equal(-3, filter.Values[CameraControlProperty.Exposure]);
            // log2 of 0.1 s is about -3.32, so -3 is written, and the control then reads 2^-3 s =
            // 125 ms rather than the 100 ms asked for.
            Assert.Equal(125.0, exposure.ExposureMs, 3);
        }

        [Fact]
        public void Spc900ExposureAndGainGoThroughTheDriversOwnPropertySet()
        {
            var driver = new Spc900Filter();
            var graph = new CaptureGraphBuilder((ICaptureGraphBuilder2)new CaptureGraphBuilder2(), (IGraphBuilder)new FilterGraph());
            graph.SetSource(driver);
            var map = new ControlMap();

            new CaptureControlFactory(graph, null, "Philips SPC 900NC PC Camera", null).Execute(map);

            // Opening switches the driver's automatic modes off, auto exposure on and flicker-free off.
            Assert.Equal(new[] { 0, 1, 0 }, new[] { driver.Values[23], driver.Values[7], driver.Values[6] });
            var exposure = (IIntExposureProperty)map.Find(CommonPropertyIDs.Exposure);
            Assert.Equal(new[] { -14, -4 }, new[] { exposure.Minimum, exposure.Maximum }); // raw 10..0, inverted
            exposure.ExposureMs = 16; // 2^-6 s
            // The asserted mapping is raw = -4 - exponent. 2^-6 s gives -4 - (-6) = 2, and the
            // range ends -14 and -4 give raw 10 and 0.
            Assert.Equal(2, driver.Values[8]);
            var gain = (IIntPropertyControl)map.Find(CommonPropertyIDs.Gain);
            // Gain's maximum comes from the basic-support answer for id 9 in Maximum.
            Assert.Equal(63, gain.Maximum);
            gain.Value = 40;
            Assert.Equal(40, driver.Values[9]);
        }
    }
}
