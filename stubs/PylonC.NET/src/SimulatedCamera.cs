// Stands in for a pylon camera device (Basler): one simulated colour area-scan camera,
// "Basler acA1300-30gc (Simulated)", 1296x966 sensor, Bayer RG. Its GenICam node map holds the
// features the plug-in uses; frames are made from exposure, gain, black level, gamma, digital shift
// and white balance, in Mono8, BayerRG8, BayerRG12 or BayerRG12Packed. ExposureMode TriggerWidth
// exposes while LineInverter is high (a software-driven Line1 trigger). No hardware, no network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace PylonC.NET
{
    internal sealed class SimNode
    {
        public string Name;
        public EGenApiNodeType Type;
        public long IntValue, IntMin, IntMax, IntInc = 1;
        public double FloatValue, FloatMin, FloatMax;
        public bool BoolValue;
        public string EnumValue;
        public List<string> Entries = new List<string>();
        public Func<bool> Available = () => true;
        public bool Writable = true;
    }

    internal sealed class SimulatedCamera
    {
        public const int SensorWidth = 1296;
        public const int SensorHeight = 966;
        public const string ModelName = "Basler acA1300-30gc (Simulated)";

        private readonly Dictionary<string, SimNode> _nodes = new Dictionary<string, SimNode>();
        private readonly List<string> _order = new List<string>();
        private readonly Dictionary<string, long> _balance = new Dictionary<string, long> { { "Red", 64 }, { "Green", 64 }, { "Blue", 64 } };
        private readonly object _lock = new object();
        private readonly Queue<int> _queued = new Queue<int>();
        private readonly Queue<PylonGrabResult_t> _results = new Queue<PylonGrabResult_t>();
        private readonly Dictionary<int, Tuple<IntPtr, uint>> _buffers = new Dictionary<int, Tuple<IntPtr, uint>>();
        private readonly AutoResetEvent _resultReady = new AutoResetEvent(false);
        private Thread _acqThread;
        private volatile bool _acquiring;
        private long _blockId;
        private DateTime _lineHighSince = DateTime.MaxValue;
        private double _pendingTriggerExposureUs;
        private readonly AutoResetEvent _triggerDone = new AutoResetEvent(false);

        public bool IsOpen;

        public SimulatedCamera()
        {
            Int("Width", 1280, 16, SensorWidth, 4);
            Int("Height", 960, 16, SensorHeight, 2);
            Int("OffsetX", 0, 0, SensorWidth - 16, 4);
            Int("OffsetY", 0, 0, SensorHeight - 16, 2);
            Int("DigitalShift", 0, 0, 4);
            Int("GainRaw", 136, 136, 542);
            Int("BlackLevelRaw", 32, 0, 255);
            Int("BalanceRatioRaw", 64, 0, 255);
            Int("PayloadSize", 0, 0, long.MaxValue).Writable = false;
            Float("ExposureTimeAbs", 10000, 35, 1000000);
            Float("AcquisitionFrameRateAbs", 30, 1, 250);
            Float("ResultingFrameRateAbs", 30, 0, 1000).Writable = false;
            Float("Gamma", 1.0, 0, 3.99998);
            Bool("AcquisitionFrameRateEnable", false);
            Bool("GammaEnable", false);
            Bool("LineInverter", false);
            Bool("RemoveLimits", false);
            Bool("CenterX", false);
            Bool("CenterY", false);
            Enum("PixelFormat", "BayerRG8", "Mono8", "BayerRG8", "BayerRG12", "BayerRG12Packed");
            Enum("GainAuto", "Off", "Off", "Once", "Continuous");
            Enum("ExposureAuto", "Off", "Off", "Once", "Continuous");
            Enum("BalanceWhiteAuto", "Off", "Off", "Once", "Continuous");
            Enum("BalanceRatioSelector", "Red", "Red", "Green", "Blue");
            Enum("ExposureMode", "Timed", "Timed", "TriggerWidth");
            Enum("TriggerSelector", "FrameStart", "AcquisitionStart", "FrameStart");
            Enum("TriggerMode", "Off", "Off", "On");
            Enum("TriggerSource", "Line1", "Line1", "Software");
            Enum("LineSelector", "Line1", "Line1");
            Enum("ParameterSelector", "Gain", "Gain", "ExposureTime", "Framerate");
            Node("AcquisitionStart", EGenApiNodeType.CommandNode);
            Node("AcquisitionStop", EGenApiNodeType.CommandNode);
            Node("DeviceModelName", EGenApiNodeType.StringNode).EnumValue = ModelName;
            Node("DeviceUserID", EGenApiNodeType.StringNode).EnumValue = "";
        }

        private SimNode Node(string name, EGenApiNodeType type)
        {
            var n = new SimNode { Name = name, Type = type };
            _nodes[name] = n;
            _order.Add(name);
            return n;
        }

        private SimNode Int(string name, long v, long min, long max, long inc = 1)
        {
            var n = Node(name, EGenApiNodeType.IntegerNode);
            n.IntValue = v; n.IntMin = min; n.IntMax = max; n.IntInc = inc;
            return n;
        }

        private SimNode Float(string name, double v, double min, double max)
        {
            var n = Node(name, EGenApiNodeType.FloatNode);
            n.FloatValue = v; n.FloatMin = min; n.FloatMax = max;
            return n;
        }

        private SimNode Bool(string name, bool v)
        {
            var n = Node(name, EGenApiNodeType.BooleanNode);
            n.BoolValue = v;
            return n;
        }

        private SimNode Enum(string name, string v, params string[] entries)
        {
            var n = Node(name, EGenApiNodeType.EnumerationNode);
            n.EnumValue = v;
            n.Entries.AddRange(entries);
            return n;
        }

        // ---- node map -------------------------------------------------------------------------

        public int NodeCount => _order.Count;
        public string NodeNameAt(uint i) => _order[(int)i];

        public SimNode Find(string name)
        {
            lock (_lock)
            {
                if (_nodes.TryGetValue(name, out var n)) return n;
                // Enumeration entries: EnumEntry_<feature>_<value>
                if (name.StartsWith("EnumEntry_"))
                {
                    var rest = name.Substring("EnumEntry_".Length);
                    var us = rest.LastIndexOf('_');
                    if (us > 0 && _nodes.TryGetValue(rest.Substring(0, us), out var en) && en.Entries.Contains(rest.Substring(us + 1)))
                        return new SimNode { Name = name, Type = EGenApiNodeType.EnumEntryNode, Writable = false };
                }
                return null;
            }
        }

        public SimNode Get(string name)
        {
            var n = Find(name);
            if (n == null) throw new GenApiException("Node not existing: " + name);
            return n;
        }

        // While acquiring, the image format cannot change (as on the device); offsets can
        public bool IsWritable(SimNode n)
        {
            return n.Writable && n.Available()
                   && !(_acquiring && (n.Name == "Width" || n.Name == "Height" || n.Name == "PixelFormat"));
        }

        private void CheckWritable(SimNode n)
        {
            if (!IsWritable(n)) throw new GenApiException("Node not writable: " + n.Name);
        }

        public long GetInt(string name)
        {
            lock (_lock)
            {
                if (name == "BalanceRatioRaw") return _balance[_nodes["BalanceRatioSelector"].EnumValue];
                if (name == "PayloadSize") return PayloadSize();
                return Get(name).IntValue;
            }
        }

        public long GetIntMin(string name) { lock (_lock) return Get(name).IntMin; }

        public long GetIntMax(string name)
        {
            lock (_lock)
            {
                switch (name)
                {
                    case "Width": return SensorWidth - _nodes["OffsetX"].IntValue;
                    case "Height": return SensorHeight - _nodes["OffsetY"].IntValue;
                    case "OffsetX": return SensorWidth - _nodes["Width"].IntValue;
                    case "OffsetY": return SensorHeight - _nodes["Height"].IntValue;
                }
                return Get(name).IntMax;
            }
        }

        public long GetIntInc(string name) { lock (_lock) return Get(name).IntInc; }

        public void SetInt(string name, long value)
        {
            lock (_lock)
            {
                var n = Get(name);
                CheckWritable(n);
                if (value < n.IntMin || value > GetIntMax(name) || (value - n.IntMin) % n.IntInc != 0)
                    throw new GenApiException("Value " + value + " out of range for " + name);
                if (name == "BalanceRatioRaw") _balance[_nodes["BalanceRatioSelector"].EnumValue] = value;
                else n.IntValue = value;
            }
        }

        public double GetFloat(string name)
        {
            lock (_lock)
            {
                if (name == "ResultingFrameRateAbs") return ResultingFrameRate();
                return Get(name).FloatValue;
            }
        }

        public double GetFloatMin(string name) { lock (_lock) return Get(name).FloatMin; }
        public double GetFloatMax(string name) { lock (_lock) return Get(name).FloatMax; }

        public void SetFloat(string name, double value)
        {
            lock (_lock)
            {
                var n = Get(name);
                CheckWritable(n);
                if (value < n.FloatMin || value > n.FloatMax) throw new GenApiException("Value " + value + " out of range for " + name);
                n.FloatValue = value;
            }
        }

        public bool GetBool(string name) { lock (_lock) return Get(name).BoolValue; }

        public void SetBool(string name, bool value)
        {
            lock (_lock)
            {
                var n = Get(name);
                CheckWritable(n);
                var was = n.BoolValue;
                n.BoolValue = value;
                if (name == "LineInverter" && was != value) OnLineChanged(value);
            }
        }

        public string ToStringValue(string name)
        {
            lock (_lock)
            {
                var n = Get(name);
                switch (n.Type)
                {
                    case EGenApiNodeType.IntegerNode: return GetInt(name).ToString();
                    case EGenApiNodeType.FloatNode: return GetFloat(name).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    case EGenApiNodeType.BooleanNode: return n.BoolValue ? "1" : "0";
                    default: return n.EnumValue;
                }
            }
        }

        public void FromStringValue(string name, string value)
        {
            lock (_lock)
            {
                var n = Get(name);
                switch (n.Type)
                {
                    case EGenApiNodeType.IntegerNode: SetInt(name, long.Parse(value)); return;
                    case EGenApiNodeType.FloatNode: SetFloat(name, double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)); return;
                    case EGenApiNodeType.BooleanNode: SetBool(name, value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase)); return;
                    case EGenApiNodeType.EnumerationNode:
                        CheckWritable(n);
                        if (!n.Entries.Contains(value)) throw new GenApiException("Invalid entry " + value + " for " + name);
                        n.EnumValue = value;
                        if (name == "BalanceWhiteAuto" && value == "Once") _balanceOncePending = true;
                        return;
                    default:
                        CheckWritable(n);
                        n.EnumValue = value;
                        return;
                }
            }
        }

        public void Execute(string name)
        {
            var n = Get(name);
            if (n.Type != EGenApiNodeType.CommandNode) throw new GenApiException(name + " is not a command");
            if (name == "AcquisitionStart") StartAcquisition();
            else if (name == "AcquisitionStop") StopAcquisition();
        }

        // ---- image geometry ---------------------------------------------------------------------

        private string PixelFormat => _nodes["PixelFormat"].EnumValue;

        public static EPylonPixelType PixelTypeOf(string format)
        {
            return (EPylonPixelType)System.Enum.Parse(typeof(EPylonPixelType), "PixelType_" + format);
        }

        private long PayloadSize()
        {
            long pixels = _nodes["Width"].IntValue * _nodes["Height"].IntValue;
            switch (PixelFormat)
            {
                case "BayerRG12": return pixels * 2;
                case "BayerRG12Packed": return pixels * 3 / 2;
                default: return pixels;
            }
        }

        private double ResultingFrameRate()
        {
            // Sensor readout: 30 frames/s for the full 966 rows, faster for fewer rows, at most 250
            var fps = 1e6 / Math.Max(_nodes["ExposureTimeAbs"].FloatValue, 1);
            fps = Math.Min(fps, Math.Min(250, 30.0 * SensorHeight / _nodes["Height"].IntValue));
            if (_nodes["AcquisitionFrameRateEnable"].BoolValue) fps = Math.Min(fps, _nodes["AcquisitionFrameRateAbs"].FloatValue);
            return fps;
        }

        // ---- stream grabber ---------------------------------------------------------------------

        private int _nextBuffer = 1;
        private bool _balanceOncePending;

        public int RegisterBuffer(IntPtr p, uint size)
        {
            lock (_lock)
            {
                var id = _nextBuffer++;
                _buffers[id] = Tuple.Create(p, size);
                return id;
            }
        }

        public void DeregisterBuffer(int id) { lock (_lock) _buffers.Remove(id); }

        /// <summary>
        /// The context argument is dropped in this stub: no result is ever given a pContext, so it
        /// stays IntPtr.Zero, unlike the pylon C API, whose grab result hands back the context that
        /// was passed when the buffer was queued.
        /// </summary>
        public void QueueBuffer(int id, IntPtr context)
        {
            lock (_lock)
            {
                if (!_buffers.ContainsKey(id)) throw new GenApiException("Buffer not registered");
                _queued.Enqueue(id);
            }
        }

        public void CancelGrab()
        {
            lock (_lock)
            {
                while (_queued.Count > 0)
                {
                    var id = _queued.Dequeue();
                    _results.Enqueue(new PylonGrabResult_t { hBuffer = new PYLON_STREAMBUFFER_HANDLE { Id = id }, Status = EPylonGrabStatus.Canceled });
                }
            }
            _resultReady.Set();
        }

        public bool WaitForResult(uint timeoutMs)
        {
            lock (_lock) if (_results.Count > 0) return true;
            _resultReady.WaitOne((int)Math.Min(timeoutMs, int.MaxValue));
            lock (_lock) return _results.Count > 0;
        }

        public bool RetrieveResult(out PylonGrabResult_t result)
        {
            lock (_lock)
            {
                if (_results.Count == 0) { result = default(PylonGrabResult_t); return false; }
                result = _results.Dequeue();
                return true;
            }
        }

        private void StartAcquisition()
        {
            if (_acquiring) return;
            _acquiring = true;
            _acqThread = new Thread(AcquisitionLoop) { IsBackground = true, Name = "Simulated pylon acquisition" };
            _acqThread.Start();
        }

        private void StopAcquisition()
        {
            _acquiring = false;
            _triggerDone.Set();
            _acqThread?.Join();
            _acqThread = null;
        }

        private bool TriggerWidthMode
        {
            get
            {
                lock (_lock) return _nodes["ExposureMode"].EnumValue == "TriggerWidth" && _nodes["TriggerMode"].EnumValue == "On";
            }
        }

        private void OnLineChanged(bool high)
        {
            if (high) _lineHighSince = DateTime.UtcNow;
            else if (_lineHighSince != DateTime.MaxValue)
            {
                _pendingTriggerExposureUs = (DateTime.UtcNow - _lineHighSince).TotalMilliseconds * 1000;
                _lineHighSince = DateTime.MaxValue;
                _triggerDone.Set();
            }
        }

        private void AcquisitionLoop()
        {
            var next = DateTime.UtcNow;
            while (_acquiring)
            {
                double exposureUs;
                if (TriggerWidthMode)
                {
                    // Exposes for as long as Line1 (LineInverter) stays high
                    if (!_triggerDone.WaitOne(50)) continue;
                    if (!_acquiring) break;
                    exposureUs = _pendingTriggerExposureUs;
                }
                else
                {
                    double periodMs;
                    lock (_lock)
                    {
                        exposureUs = _nodes["ExposureTimeAbs"].FloatValue;
                        periodMs = 1000.0 / ResultingFrameRate();
                    }
                    next = next.AddMilliseconds(periodMs);
                    var wait = next - DateTime.UtcNow;
                    if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                    else next = DateTime.UtcNow;
                    if (!_acquiring) break;
                }
                ProduceFrame(exposureUs);
            }
        }

        private void ProduceFrame(double exposureUs)
        {
            lock (_lock)
            {
                if (_queued.Count == 0) return; // no buffer: frame lost, as on the device
                var id = _queued.Dequeue();
                var buf = _buffers[id];
                var payload = PayloadSize();
                var result = new PylonGrabResult_t
                {
                    hBuffer = new PYLON_STREAMBUFFER_HANDLE { Id = id },
                    PixelType = PixelTypeOf(PixelFormat),
                    SizeX = (int)_nodes["Width"].IntValue,
                    SizeY = (int)_nodes["Height"].IntValue,
                    OffsetX = (int)_nodes["OffsetX"].IntValue,
                    OffsetY = (int)_nodes["OffsetY"].IntValue,
                    BlockID = ++_blockId,
                    TimeStamp = DateTime.UtcNow.Ticks,
                };
                if (payload > buf.Item2)
                {
                    result.Status = EPylonGrabStatus.Failed;
                    result.ErrorCode = 0xE1000014;
                }
                else
                {
                    Render(buf.Item1, exposureUs);
                    result.Status = EPylonGrabStatus.Grabbed;
                    result.PayloadSize = (uint)payload;
                }
                _results.Enqueue(result);
            }
            _resultReady.Set();
        }

        // 12-bit level of one sensor pixel, with the Bayer RG channel of its position
        private double Level(int x, int y, double exposureUs, double gainFactor, double gamma, int black, int shift)
        {
            var scene = 0.15 + 0.7 * ((x * 3 + y * 2) % 1024) / 1023.0;
            string ch = (y % 2 == 0) ? (x % 2 == 0 ? "Red" : "Green") : (x % 2 == 0 ? "Green" : "Blue");
            var channelResponse = ch == "Red" ? 1.0 : ch == "Green" ? 0.8 : 0.55;
            var ratio = _balance[ch] / 64.0;
            var signal = scene * channelResponse * ratio * exposureUs / 20000.0 * gainFactor;
            if (gamma > 0) signal = Math.Pow(Math.Max(0, Math.Min(1, signal)), gamma);
            var v = black + signal * 4095;
            v *= (1 << shift);
            return Math.Max(0, Math.Min(4095, v));
        }

        private void Render(IntPtr dst, double exposureUs)
        {
            var w = (int)_nodes["Width"].IntValue;
            var h = (int)_nodes["Height"].IntValue;
            var ox = (int)_nodes["OffsetX"].IntValue;
            var oy = (int)_nodes["OffsetY"].IntValue;
            RunAutoFunctions(exposureUs);
            var gainFactor = Math.Pow(10, (_nodes["GainRaw"].IntValue - 136) * 0.0359 / 20);
            var gamma = _nodes["GammaEnable"].BoolValue ? _nodes["Gamma"].FloatValue : 0;
            var black = (int)(_nodes["BlackLevelRaw"].IntValue);
            var shift = (int)_nodes["DigitalShift"].IntValue;
            var mono = PixelFormat == "Mono8";
            var row = new ushort[w];
            var bytes = new byte[PayloadSize()];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    double v;
                    if (mono)
                    {
                        // Luminance of the 2x2 cell the pixel sits in
                        int cx = (ox + x) & ~1, cy = (oy + y) & ~1;
                        v = (Level(cx, cy, exposureUs, gainFactor, gamma, black, shift) + Level(cx + 1, cy, exposureUs, gainFactor, gamma, black, shift) * 2
                             + Level(cx + 1, cy + 1, exposureUs, gainFactor, gamma, black, shift)) / 4;
                    }
                    else
                    {
                        v = Level(ox + x, oy + y, exposureUs, gainFactor, gamma, black, shift);
                    }
                    row[x] = (ushort)v;
                }
                switch (PixelFormat)
                {
                    case "Mono8":
                    case "BayerRG8":
                        for (int x = 0; x < w; x++) bytes[y * w + x] = (byte)(row[x] >> 4);
                        break;
                    case "BayerRG12":
                        for (int x = 0; x < w; x++) { bytes[(y * w + x) * 2] = (byte)row[x]; bytes[(y * w + x) * 2 + 1] = (byte)(row[x] >> 8); }
                        break;
                    case "BayerRG12Packed":
                        // Basler 12-bit packed: two pixels in three bytes, [p0 11..4][p1 3..0 | p0 3..0][p1 11..4]
                        for (int x = 0; x + 1 < w; x += 2)
                        {
                            var o = (y * w + x) * 3 / 2;
                            bytes[o] = (byte)(row[x] >> 4);
                            bytes[o + 1] = (byte)((row[x] & 0x0f) | ((row[x + 1] & 0x0f) << 4));
                            bytes[o + 2] = (byte)(row[x + 1] >> 4);
                        }
                        break;
                }
            }
            Marshal.Copy(bytes, 0, dst, bytes.Length);
        }

        // Gain auto / exposure auto aim the mean at 40 % of full scale; white balance once evens the channels
        private void RunAutoFunctions(double exposureUs)
        {
            var gainAuto = _nodes["GainAuto"];
            var expAuto = _nodes["ExposureAuto"];
            if (gainAuto.EnumValue != "Off" || expAuto.EnumValue != "Off")
            {
                double gf = Math.Pow(10, (_nodes["GainRaw"].IntValue - 136) * 0.0359 / 20);
                double mean = 0;
                for (int i = 0; i < 64; i++) mean += Level(i * 17 % SensorWidth, i * 13 % SensorHeight, exposureUs, gf, 0, 0, 0);
                mean /= 64 * 4095.0;
                var factor = 0.4 / Math.Max(mean, 1e-4);
                if (gainAuto.EnumValue != "Off")
                {
                    var g = _nodes["GainRaw"];
                    var raw = g.IntValue + 20 / 0.0359 * Math.Log10(factor);
                    g.IntValue = (long)Math.Max(g.IntMin, Math.Min(g.IntMax, Math.Round(raw)));
                    if (gainAuto.EnumValue == "Once") gainAuto.EnumValue = "Off";
                }
                else
                {
                    var e = _nodes["ExposureTimeAbs"];
                    e.FloatValue = Math.Max(e.FloatMin, Math.Min(e.FloatMax, e.FloatValue * factor));
                    if (expAuto.EnumValue == "Once") expAuto.EnumValue = "Off";
                }
            }
            var wb = _nodes["BalanceWhiteAuto"];
            if (_balanceOncePending || wb.EnumValue == "Continuous")
            {
                // Channel responses are 1.0 (R), 0.8 (G), 0.55 (B); green stays, red and blue follow it
                _balance["Red"] = (long)Math.Round(_balance["Green"] * 0.8 / 1.0);
                _balance["Blue"] = Math.Min(255, (long)Math.Round(_balance["Green"] * 0.8 / 0.55));
                _balanceOncePending = false;
                if (wb.EnumValue == "Once") wb.EnumValue = "Off";
            }
        }
    }
}
