// Stands in for TIS.Imaging.ICImagingControl (The Imaging Source IC Imaging Control): here one
// simulated camera, a 1280x960 colour sensor with raw (Y800, Y16) and RGB formats, binning 1, 2
// and 4, a partial-scan offset, and the usual VCD settings. Live mode delivers frames of the set
// format through ImageAvailable, at the set frame rate or exposure, whichever is slower; their
// level follows exposure, gain (auto gain picks the gain that fills the range), brightness and the
// IR cut filter, a few hot pixels show until Denoise is on, and the partial-scan offset moves the
// pattern.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace TIS.Imaging
{
    /// <summary>
    /// Unlike the real ICImagingControl, which is a Windows Forms control, this is a plain
    /// IDisposable class with no window of its own.
    /// </summary>
    public class ICImagingControl : IDisposable
    {
        public const string SimulatedDeviceName = "TIS Simulated Camera";
        internal const int SensorWidth = 1280;
        internal const int SensorHeight = 960;
        private static readonly Guid BinningItemGuid = new Guid("{4F95A06D-9C15-407B-96AB-CF3FED047BA4}");
        private static readonly string[] FourCCs = {"Y800", "Y16 ", "RGB24", "RGB32"};
        private static readonly int[] Binnings = {1, 2, 4};

        private readonly object _lock = new object();
        private string _device;
        private VideoFormat _current;
        private int _binning = 1;
        private Thread _liveThread;
        private volatile bool _live;
        private int _frameCount;

        public ICImagingControl()
        {
            Devices = new[] {new Device(SimulatedDeviceName, "46910001")};
        }

        public class ImageAvailableEventArgs : EventArgs
        {
            public ImageAvailableEventArgs(ImageBuffer buffer)
            {
                ImageBuffer = buffer;
            }

            public ImageBuffer ImageBuffer { get; }
        }

        public event EventHandler<ImageAvailableEventArgs> ImageAvailable;

        public Device[] Devices { get; }

        /// <summary>
        /// This value is stored but never read, because nothing is drawn here. The real control
        /// shows live video in its window while LiveDisplay is set.
        /// </summary>
        public bool LiveDisplay { get; set; } = true;

        public string Device
        {
            get => _device;
            set
            {
                if (_live)
                    LiveStop();
                _device = null;
                VideoFormats = new VideoFormat[0];
                VideoFormatDescs = new VideoFormatDesc[0];
                VCDPropertyItems = new VCDPropertyItems(new VCDPropertyItem[0]);
                _current = null;
                if (value == null)
                    return;
                if (Devices.All(d => d.Name != value))
                    throw new ArgumentException("No device named " + value);
                _device = value;
                OpenSimulatedDevice();
            }
        }

        public bool DeviceValid => _device != null;

        public VideoFormat[] VideoFormats { get; private set; } = new VideoFormat[0];

        public VideoFormatDesc[] VideoFormatDescs { get; private set; } = new VideoFormatDesc[0];

        public VCDPropertyItems VCDPropertyItems { get; private set; } = new VCDPropertyItems(new VCDPropertyItem[0]);

        public VideoFormat VideoFormatCurrent => _current;

        /// <summary>
        /// The current format by name, "FOURCC (WxH)", with " [Binning Nx]" for a binned format.
        /// </summary>
        public string VideoFormat
        {
            get => _current == null ? null : (string)_current + (_binning > 1 ? $" [Binning {_binning}x]" : "");
            set
            {
                var match = Regex.Match(value ?? "", @"^(?<name>.*?)( \[Binning (?<bin>\d+)x\])?$");
                var format = VideoFormats.FirstOrDefault(x => x.Name == match.Groups["name"].Value);
                var bin = match.Groups["bin"].Success ? int.Parse(match.Groups["bin"].Value) : 1;
                var desc = VideoFormatDescs.FirstOrDefault(x => x.BinningFactorHorizontal == bin && format != null && x.FourCC == format.FrameType.FourCC);
                if (format == null || desc == null || !desc.IsValidSize(format.Width, format.Height))
                    throw new ArgumentException("Invalid video format " + value);
                _current = format;
                _binning = bin;
                SetBinningProperty(bin);
            }
        }

        public DeBayerStartPatterns DeBayerStartPattern { get; set; } = DeBayerStartPatterns.BayerRGGB;

        public ICImagingControlColorformats MemoryCurrentGrabberColorformat { get; set; }

        /// <summary>
        /// This sink is stored but never used. Frames reach callers only through ImageAvailable,
        /// whereas the real control hands frames to the sink that is set.
        /// </summary>
        public FrameHandlerSink Sink { get; set; }

        public bool DeviceFrameRateAvailable => DeviceValid;

        public float[] DeviceFrameRates => new[] {7.5f, 15f, 30f};

        public float DeviceFrameRate { get; set; } = 15f;

        /// <summary>
        /// Nothing here ever sets this, so it stays 0. The real property counts frames the device
        /// dropped.
        /// </summary>
        public int DeviceCountOfFramesDropped { get; private set; }

        public bool LiveCaptureContinuous { get; set; }

        public bool LivePause { get; set; }

        public bool LiveVideoRunning => _live;

        public void LiveStart()
        {
            if (!DeviceValid)
                throw new InvalidOperationException("No device");
            if (_live)
                return;
            _live = true;
            _liveThread = new Thread(LiveLoop) {IsBackground = true, Name = "TIS simulated live"};
            _liveThread.Start();
        }

        public void LiveStop()
        {
            _live = false;
            var thread = _liveThread;
            _liveThread = null;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join(5000);
        }

        public void Dispose()
        {
            LiveStop();
            _device = null;
        }

        private void OpenSimulatedDevice()
        {
            var formats = new List<VideoFormat>();
            var descs = new List<VideoFormatDesc>();
            foreach (var fourcc in FourCCs)
            {
                foreach (var size in new[] {new[] {1280, 960}, new[] {640, 480}, new[] {320, 240}})
                    formats.Add(new VideoFormat(new FrameType(fourcc, size[0], size[1], BytesPerPixel(fourcc))));
                foreach (var bin in Binnings)
                    descs.Add(new VideoFormatDesc(fourcc, bin, SensorWidth, SensorHeight));
            }
            VideoFormats = formats.ToArray();
            VideoFormatDescs = descs.ToArray();
            _current = formats[0];
            _binning = 1;
            VCDPropertyItems = new VCDPropertyItems(BuildProperties());
        }

        private static int BytesPerPixel(string fourcc)
        {
            switch (fourcc)
            {
                case "Y16 ": return 2;
                case "RGB24": return 3;
                case "RGB32": return 4;
                default: return 1;
            }
        }

        private static VCDPropertyElement Value(VCDInterface value) => new VCDPropertyElement(VCDGUIDs.VCDElement_Value, "Value", value);

        private static VCDPropertyElement Auto(bool on) => new VCDPropertyElement(VCDGUIDs.VCDElement_Auto, "Auto", new VCDSwitchProperty(on));

        private static IEnumerable<VCDPropertyItem> BuildProperties()
        {
            yield return new VCDPropertyItem(VCDGUIDs.VCDID_Brightness, "Brightness", Value(new VCDRangeProperty(0, 255, 0)));
            yield return new VCDPropertyItem(VCDGUIDs.VCDID_Contrast, "Contrast", Value(new VCDRangeProperty(-10, 30, 0)));
            yield return new VCDPropertyItem(VCDGUIDs.VCDID_Hue, "Hue", Value(new VCDRangeProperty(-180, 180, 0)));
            yield return new VCDPropertyItem(VCDGUIDs.VCDID_Saturation, "Saturation", Value(new VCDRangeProperty(0, 200, 100)));
            yield return new VCDPropertyItem(VCDGUIDs.VCDID_Sharpness, "Sharpness", Value(new VCDRangeProperty(0, 14, 0)));
            yield return new VCDPropertyItem(VCDGUIDs.VCDID_Gamma, "Gamma", Value(new VCDRangeProperty(1, 500, 100)));
            yield return new VCDPropertyItem(VCDGUIDs.VCDID_ColorEnable, "Color Enable", Value(new VCDSwitchProperty(true)));
            yield return new VCDPropertyItem(VCDGUIDs.VCDID_Denoise, "Denoise", Value(new VCDMapStringsProperty(new[] {"Off", "Low", "High"}, "Off")));
            yield return new VCDPropertyItem(VCDGUIDs.VCDID_IRCutFilter, "IRCutFilter", Value(new VCDSwitchProperty(false)));
            yield return new VCDPropertyItem(VCDGUIDs.VCDID_Gain, "Gain", Value(new VCDRangeProperty(0, 480, 0)), Auto(false));
            yield return new VCDPropertyItem(VCDGUIDs.VCDID_Exposure, "Exposure", Value(new VCDAbsoluteValueProperty(0.0001, 30.0, 0.01)), Auto(false));
            yield return new VCDPropertyItem(VCDGUIDs.VCDID_WhiteBalance, "WhiteBalance",
                Auto(false),
                new VCDPropertyElement(VCDGUIDs.VCDElement_WhiteBalanceRed, "White Balance Red", new VCDRangeProperty(0, 255, 64)),
                new VCDPropertyElement(VCDGUIDs.VCDElement_WhiteBalanceGreen, "White Balance Green", new VCDRangeProperty(0, 255, 64)),
                new VCDPropertyElement(VCDGUIDs.VCDElement_WhiteBalanceBlue, "White Balance Blue", new VCDRangeProperty(0, 255, 64)));
            yield return new VCDPropertyItem(VCDGUIDs.VCDID_PartialScanOffset, "Partial scan offset",
                new VCDPropertyElement(VCDGUIDs.VCDElement_PartialScanOffsetX, "X Offset", new VCDRangeProperty(0, SensorWidth - 1, 0)),
                new VCDPropertyElement(VCDGUIDs.VCDElement_PartialScanOffsetY, "Y Offset", new VCDRangeProperty(0, SensorHeight - 1, 0)),
                new VCDPropertyElement(VCDGUIDs.VCDElement_PartialScanAutoCenter, "Auto-center", new VCDSwitchProperty(true)));
            yield return new VCDPropertyItem(BinningItemGuid, "Binning factor", Value(new VCDMapStringsProperty(new[] {"1", "2", "4"}, "1")));
        }

        private void SetBinningProperty(int bin)
        {
            var binning = VCDPropertyItems.Find(BinningItemGuid)?.FindElement(VCDGUIDs.VCDElement_Value)?.OfType<VCDMapStringsProperty>().FirstOrDefault();
            if (binning != null)
                binning.String = bin.ToString();
        }

        private T Get<T>(Guid item, Guid element) where T : VCDInterface =>
            VCDPropertyItems.Find(item)?.FindElement(element)?.OfType<T>().FirstOrDefault();

        private void LiveLoop()
        {
            while (_live)
            {
                var exposure = Get<VCDAbsoluteValueProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value)?.Value ?? 0.01;
                var frameMs = Math.Max(1000.0 / Math.Max(DeviceFrameRate, 1f), exposure * 1000.0);
                Thread.Sleep(TimeSpan.FromMilliseconds(frameMs));
                if (!_live || LivePause)
                    continue;
                var format = _current;
                if (format == null)
                    continue;
                using (var buffer = MakeFrame(format, exposure))
                {
                    _frameCount++;
                    ImageAvailable?.Invoke(this, new ImageAvailableEventArgs(buffer));
                }
            }
        }

        /// <summary>
        /// A diagonal ramp over the sensor, from 0 at the top left to full scale at the bottom
        /// right, scaled by exposure (1 at 10 ms), by gain (dB/10) and by the IR cut filter (0.7),
        /// raised by brightness, seen through the partial-scan window at the set binning. RGB rows
        /// are stored bottom up, as in a Windows bitmap.
        /// </summary>
        private unsafe ImageBuffer MakeFrame(VideoFormat format, double exposure)
        {
            var bpp = format.FrameType.BytesPerPixel;
            var buffer = new ImageBuffer(format.Width * bpp, format.Height);
            var gainProperty = Get<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value);
            if (gainProperty != null && Get<VCDSwitchProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Auto)?.Switch == true)
                gainProperty.Value = (int)Math.Max(gainProperty.RangeMin, Math.Min(gainProperty.RangeMax, 200 * Math.Log10(0.01 / exposure)));
            var gain = gainProperty?.Value ?? 0;
            var irCut = Get<VCDSwitchProperty>(VCDGUIDs.VCDID_IRCutFilter, VCDGUIDs.VCDElement_Value)?.Switch == true ? 0.7 : 1;
            var hotPixels = Get<VCDMapStringsProperty>(VCDGUIDs.VCDID_Denoise, VCDGUIDs.VCDElement_Value)?.String == "Off";
            var brightness = Get<VCDRangeProperty>(VCDGUIDs.VCDID_Brightness, VCDGUIDs.VCDElement_Value)?.Value ?? 0;
            var offsetX = Get<VCDRangeProperty>(VCDGUIDs.VCDID_PartialScanOffset, VCDGUIDs.VCDElement_PartialScanOffsetX)?.Value ?? 0;
            var offsetY = Get<VCDRangeProperty>(VCDGUIDs.VCDID_PartialScanOffset, VCDGUIDs.VCDElement_PartialScanOffsetY)?.Value ?? 0;
            var scale = exposure / 0.01 * Math.Pow(10, gain / 200.0) * irCut;
            var max = bpp == 2 ? 65535 : 255;
            for (var y = 0; y < format.Height; y++)
            {
                var row = buffer.Ptr + (bpp >= 3 ? format.Height - 1 - y : y) * buffer.BytesPerLine;
                for (var x = 0; x < format.Width; x++)
                {
                    var sx = offsetX + x * _binning;
                    var sy = offsetY + y * _binning;
                    var ramp = (sx + sy) * 255 / (SensorWidth + SensorHeight - 2) * (bpp == 2 ? 256 : 1);
                    var level = (int)Math.Min(max, ramp * scale + brightness * (bpp == 2 ? 256 : 1));
                    if (hotPixels && (sx * 7 + sy * 13) % 101 == 0)
                        level = max;
                    switch (bpp)
                    {
                        case 2:
                            ((ushort*)row)[x] = (ushort)level;
                            break;
                        case 1:
                            row[x] = (byte)level;
                            break;
                        default:
                            for (var c = 0; c < bpp; c++)
                                row[x * bpp + c] = (byte)(c == 3 ? 255 : level);
                            break;
                    }
                }
            }
            return buffer;
        }
    }
}
