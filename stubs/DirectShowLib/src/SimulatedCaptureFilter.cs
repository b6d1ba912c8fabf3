// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the capture filter of the one simulated webcam (internal). While the graph
// runs, a worker thread sends frames of the pin's format, at its frame rate, to the connected
// sample grabber; their level follows the exposure, gain and brightness set on the filter. Frames
// whose time passes while the grabber still holds the last one are dropped and counted. It lists
// 30, 15, 10 and 5 fps for each format and has the camera control and proc amp property pages.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;

namespace DirectShowLib
{
    internal class SimulatedCaptureFilter : IBaseFilter, IAMCameraControl, IAMVideoProcAmp, IAMVideoControl, IAMDroppedFrames, ISpecifyPropertyPages
    {
        // Ranges as {min, max, step, default}: exposure in 2^n seconds, as webcams report it.
        private static readonly Dictionary<CameraControlProperty, int[]> CameraRanges = new Dictionary<CameraControlProperty, int[]>
        {
            {CameraControlProperty.Exposure, new[] {-11, -1, 1, -5}},
        };

        private static readonly Dictionary<VideoProcAmpProperty, int[]> ProcAmpRanges = new Dictionary<VideoProcAmpProperty, int[]>
        {
            {VideoProcAmpProperty.Brightness, new[] {0, 255, 1, 128}},
            {VideoProcAmpProperty.Gain, new[] {0, 100, 1, 0}},
        };

        private readonly Dictionary<CameraControlProperty, int> _cameraValues = new Dictionary<CameraControlProperty, int>();
        private readonly Dictionary<VideoProcAmpProperty, int> _procAmpValues = new Dictionary<VideoProcAmpProperty, int>();
        private readonly object _lock = new object();
        private Thread _worker;
        private volatile bool _running;
        private int _sent, _dropped, _frameSize;

        // The frame times (100 ns units) offered for every format: 30, 15, 10 and 5 fps.
        private static readonly long[] FrameTimes = {333333, 666667, 1000000, 2000000};

        public SimulatedCaptureFilter()
        {
            Pin = new SimulatedCapturePin(this);
            foreach (var range in CameraRanges)
                _cameraValues[range.Key] = range.Value[3];
            foreach (var range in ProcAmpRanges)
                _procAmpValues[range.Key] = range.Value[3];
        }

        public SimulatedCapturePin Pin { get; }

        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = new PinList(new IPin[] {Pin});
            return HR.S_OK;
        }

        public int GetRange(CameraControlProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out CameraControlFlags pCapsFlags)
        {
            pCapsFlags = CameraControlFlags.Manual;
            return GetRange(CameraRanges, Property, out pMin, out pMax, out pSteppingDelta, out pDefault);
        }

        public int Set(CameraControlProperty Property, int lValue, CameraControlFlags Flags)
        {
            return Set(CameraRanges, _cameraValues, Property, lValue);
        }

        public int Get(CameraControlProperty Property, out int lValue, out CameraControlFlags Flags)
        {
            Flags = CameraControlFlags.Manual;
            lock (_lock)
                return _cameraValues.TryGetValue(Property, out lValue) ? HR.S_OK : HR.E_NOTIMPL;
        }

        public int GetRange(VideoProcAmpProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out VideoProcAmpFlags pCapsFlags)
        {
            pCapsFlags = VideoProcAmpFlags.Manual;
            return GetRange(ProcAmpRanges, Property, out pMin, out pMax, out pSteppingDelta, out pDefault);
        }

        public int Set(VideoProcAmpProperty Property, int lValue, VideoProcAmpFlags Flags)
        {
            return Set(ProcAmpRanges, _procAmpValues, Property, lValue);
        }

        public int Get(VideoProcAmpProperty Property, out int lValue, out VideoProcAmpFlags Flags)
        {
            Flags = VideoProcAmpFlags.Manual;
            lock (_lock)
                return _procAmpValues.TryGetValue(Property, out lValue) ? HR.S_OK : HR.E_NOTIMPL;
        }

        private static int GetRange<T>(Dictionary<T, int[]> ranges, T property, out int min, out int max, out int step, out int def)
        {
            min = max = step = def = 0;
            if (!ranges.TryGetValue(property, out var r))
                return HR.E_NOTIMPL;
            min = r[0]; max = r[1]; step = r[2]; def = r[3];
            return HR.S_OK;
        }

        private int Set<T>(Dictionary<T, int[]> ranges, Dictionary<T, int> values, T property, int value)
        {
            if (!ranges.TryGetValue(property, out var r))
                return HR.E_NOTIMPL;
            if (value < r[0] || value > r[1])
                return HR.E_INVALIDARG;
            lock (_lock)
                values[property] = value;
            return HR.S_OK;
        }

        public int GetMaxAvailableFrameRate(IPin pPin, int iIndex, Size Dimensions, out long MaxAvailableFrameRate)
        {
            MaxAvailableFrameRate = FrameTimes[0];
            return HR.S_OK;
        }

        /// <summary>The list is task memory, which the caller frees.</summary>
        public int GetFrameRateList(IPin pPin, int iIndex, Size Dimensions, out int ListSize, out IntPtr FrameRates)
        {
            ListSize = FrameTimes.Length;
            FrameRates = Marshal.AllocCoTaskMem(8 * FrameTimes.Length);
            Marshal.Copy(FrameTimes, 0, FrameRates, FrameTimes.Length);
            return HR.S_OK;
        }

        public int GetNumDropped(out int plDropped)
        {
            plDropped = _dropped;
            return HR.S_OK;
        }

        public int GetNumNotDropped(out int plNotDropped)
        {
            plNotDropped = _sent;
            return HR.S_OK;
        }

        public int GetAverageFrameSize(out int plAverageSize)
        {
            plAverageSize = _frameSize;
            return HR.S_OK;
        }

        /// <summary>The proc amp and camera control pages (CLSID_VideoProcAmpPropertyPage, CLSID_CameraControlPropertyPage).</summary>
        public int GetPages(out DsCAUUID pPages)
        {
            return MakePages(out pPages, new Guid("71F96464-78F3-11d0-A18C-00A0C9118956"), new Guid("71F96465-78F3-11d0-A18C-00A0C9118956"));
        }

        /// <summary>A page list in task memory, which the caller frees.</summary>
        internal static int MakePages(out DsCAUUID pages, params Guid[] ids)
        {
            pages = new DsCAUUID {cElems = ids.Length, pElems = Marshal.AllocCoTaskMem(16 * ids.Length)};
            for (int i = 0; i < ids.Length; i++)
                Marshal.StructureToPtr(ids[i], new IntPtr(pages.pElems.ToInt64() + 16 * i), false);
            return HR.S_OK;
        }

        /// <summary>Starts sending frames to the connected grabber (the graph runs).</summary>
        public void Run()
        {
            if (_running)
                return;
            _running = true;
            _worker = new Thread(Stream) {IsBackground = true, Name = "Simulated Webcam"};
            _worker.Start();
        }

        /// <summary>Stops sending frames and waits for the frame being sent.</summary>
        public void Stop()
        {
            _running = false;
            if (_worker != null && _worker != Thread.CurrentThread)
                _worker.Join();
            _worker = null;
        }

        private void Stream()
        {
            var start = DateTime.UtcNow;
            var next = start;
            for (int frame = 0; _running; frame++)
            {
                var format = Pin.CurrentFormat;
                var sink = Pin.Peer;
                int exposure, gain, brightness;
                lock (_lock)
                {
                    exposure = _cameraValues[CameraControlProperty.Exposure];
                    gain = _procAmpValues[VideoProcAmpProperty.Gain];
                    brightness = _procAmpValues[VideoProcAmpProperty.Brightness];
                }
                // A frame lasts its frame time, or the exposure when that is longer.
                var frameTime = TimeSpan.FromTicks(Math.Max(format.AvgTimePerFrame, (long)(Math.Pow(2, exposure) * TimeSpan.TicksPerSecond)));
                var level = brightness - 128 + 64 * Math.Pow(2, exposure + 5) * (1 + gain / 25.0);
                var header = format.BmiHeader;
                int length = header.Width * header.Height * (header.BitCount / 8);
                var pixels = new byte[length];
                int stride = header.Width * (header.BitCount / 8);
                for (int i = 0; i < length; i++)
                    pixels[i] = (byte)Math.Max(0, Math.Min(255, level + (i % stride / 8 + i / stride / 8 + frame) % 16 - 8));
                var buffer = Marshal.AllocCoTaskMem(length);
                try
                {
                    Marshal.Copy(pixels, 0, buffer, length);
                    sink?.Deliver((DateTime.UtcNow - start).TotalSeconds, buffer, length);
                    _sent++;
                    _frameSize = length;
                }
                finally
                {
                    Marshal.FreeCoTaskMem(buffer);
                }
                var late = DateTime.UtcNow - (next + frameTime);
                if (late > TimeSpan.Zero)
                    _dropped += (int)(late.Ticks / frameTime.Ticks);
                next = late > TimeSpan.Zero ? DateTime.UtcNow : next + frameTime;
                while (_running && DateTime.UtcNow < next)
                    Thread.Sleep(Math.Max(1, Math.Min(20, (int)(next - DateTime.UtcNow).TotalMilliseconds)));
            }
        }
    }
}
