/*
 * Decodes a 44-byte big-endian GPS record from an unmanaged buffer into a sequence number,
 * position and shutter timestamps, and relates them to the system time at which the frame arrived.
 * The system start and end times come from the delivery time and the exposure length passed to the
 * constructor. The GPS start and end times come from the parsed shutter times plus their
 * microsecond parts. The status is taken from the "now" flag byte and overridden when the start
 * time is implausible. Optional CSV logging is switched by a persisted setting, writes to its own
 * file and is rate-limited across all instances.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using RenreVia.Base.Utilities;
using DateTime = System.DateTime;

namespace RenreVia.Cameras.QHY
{
    internal class GPSStatus
    {
        /// <summary>
        /// NoGPS through Locked come from two bits of NowFlag. BadTimestamp is set only by the
        /// plausibility check on the start time.
        /// </summary>
        internal enum StatusFlag
        {
            NoGPS = 0,
            Initializing = 1,
            PartialData = 2,
            Locked = 3,
            BadTimestamp = 4
        };

        private readonly double _exposureTimeSeconds;
        private readonly DateTime _sysTimeStampFrameDeliverd;

        private const string _logName = "gps";
        /// <summary>
        /// This is static, so the 0.1 s log spacing and the one-time CSV header are shared by every
        /// instance in the process.
        /// </summary>
        private static DateTime _lastLogTime = DateTime.MinValue;
        private static bool _logGPS;

        static GPSStatus()
        {
            // The setting is read once per process, so changing it takes effect only after a
            // restart.
            _logGPS = new PersistedBool("QHY.GPS.LogData", false).Value;
            if (_logGPS)
            {
                var logger = (log4net.Repository.Hierarchy.Logger) Logger.Logger;
                // The message-only layout makes each logged line a bare CSV row. The appender is
                // added to the "gps" logger alone, so other logs do not go to this file.
                var appender = new FileAppender
                {
                    AppendToFile = true,
                    Encoding = Encoding.UTF8,
                    File = GetLogFile(),
                    Threshold = log4net.Core.Level.All,
                    Layout = new log4net.Layout.PatternLayout("%message%newline"),
                    ImmediateFlush = true
                };
                logger.AddAppender(appender);
                appender.ActivateOptions();
            }
        }

        private static string GetLogFile()
        {
            // The "s" format contains colons, which are invalid in Windows file names, so they
            // become underscores. The process id keeps the file names of parallel runs apart.
            var file = $"GPSLog_{DateTime.UtcNow.ToString("s").Replace(":", "_")}-{Process.GetCurrentProcess().Id}.log";
            if (!string.IsNullOrEmpty(Properties.Settings.Default.CaptureFolder) &&
                Directory.Exists(Properties.Settings.Default.CaptureFolder))
            {
                return Path.Combine(Properties.Settings.Default.CaptureFolder, file);
            }

            // If there is no usable capture folder, the file goes to
            // LocalApplicationData\RenreVia\logs, which is created if it is missing.
            var logFolder =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"RenreVia\logs");
            Directory.CreateDirectory(logFolder);
            return Path.Combine(logFolder, file);
        }

        public GPSStatus(IntPtr buffer, DateTime timeStamp, double exposureTimeSeconds)
        {
            _sysTimeStampFrameDeliverd = timeStamp;
            _exposureTimeSeconds = exposureTimeSeconds;
            Initialize(buffer);
        }

        /// <summary>
        /// Estimated time that the camera became ready to record this frame, in the system clock. 
        /// System.DateTime.UtcNow at this point may be somewhat later, due to data moving from the camera and copying between the driver and the application.
        /// </summary>
        public DateTime SystemTimeFrameStart
        {
            // Subtracts the exposure from the delivery time. For example, a frame delivered at
            // 12:00:02.000 with a 0.5 s exposure starts at 12:00:01.500.
            get { return _sysTimeStampFrameDeliverd - TimeSpan.FromSeconds(_exposureTimeSeconds); }
        }

        /// <summary>
        /// Time that this frame was delivered, in the system clock.
        /// </summary>
        public DateTime SystemTimeFrameEnd => _sysTimeStampFrameDeliverd;

        /// <summary>
        /// GPS timestamp of when the camera became ready to record this frame. 
        /// Comparing with SystemTimeFrameStart will give you the offset between system time on the GPS and control PC.
        /// </summary>
        public DateTime GPSTimeFrameStart
        {
            // A tick is 100 ns, so microseconds times 10 gives ticks; for example, 1234.5 µs
            // becomes 12345 ticks.
            get { return StartShutterTime + TimeSpan.FromTicks((long) (StartShutterMicroSeconds * 10)); }
        }

        /// <summary>
        /// GPS timestamp of when images was recorded in this frame from the camera.
        /// Comparing with SystemTimeFrameStart will give you the offset between system time on the GPS and control PC.
        /// </summary>
        public DateTime GPSTimeFrameEnd
        {
            get { return EndShutterTime + TimeSpan.FromTicks((long)(EndShutterMicroSeconds * 10)); }
        }

        unsafe private void Initialize(IntPtr buffer)
        {
            // The stream is limited to 44 bytes, which is exactly the sum of the field widths read
            // below (4+1+2+2+4+4+1+4+3+1+4+3+1+4+3+3).
            using (var us = new UnmanagedMemoryStream((byte*) buffer.ToPointer(), 44))
            {
                var rawData = new byte[44];
                us.Read(rawData, 0, 44);
                // Rewinds after the bulk read so that the BinaryReader parses from byte 0.
                us.Position = 0;
                using (var br = new BinaryReader(us))
                {
                    SequenceNum = ReadInt32(br);
                    TempSequenceNum = br.ReadByte();
                    Width = ReadInt16(br);
                    Height = ReadInt16(br);
                    Latitude = ParseLatitude(ReadInt32(br));
                    Longitude = ParseLongitude(ReadInt32(br));
                    StartFlag = br.ReadByte();
                    StartShutterTime = ParseTime(ReadInt32(br));
                    // The 24-bit raw count is divided by 10, so a raw value of 12345 gives 1234.5
                    // µs.
                    StartShutterMicroSeconds = ReadInt24(br) / 10.0;
                    EndFlag = br.ReadByte();
                    EndShutterTime = ParseTime(ReadInt32(br));
                    EndShutterMicroSeconds = ReadInt24(br) / 10.0;
                    NowFlag = br.ReadByte();
                    NowShutterTime = ParseTime(ReadInt32(br));
                    NowShutterMicroSeconds = ReadInt24(br) / 10.0;
                    PPSCounter = ReadInt24(br);
                    // Takes bits 4–5 of NowFlag. For example, a flag of 0x30 (48) gives 48/16 = 3,
                    // which is Locked.
                    Status = (StatusFlag) ((NowFlag / 16) % 4);
                }

                // A start time more than 86400 s (24 × 3600) from the current system UTC replaces
                // whatever the flag said.
                if (Math.Abs((StartShutterTime - DateTime.UtcNow).TotalSeconds) > 24 * 3600)
                    Status = StatusFlag.BadTimestamp;
            }
        }

        public StatusFlag Status { get; private set; }

        private static DateTime ParseTime(uint js)
        {
            // js is treated as seconds after Julian date 2450000.5. Dividing by 86400 gives days,
            // and subtracting 2415018.5, the Julian date where OLE Automation dates start, turns
            // the sum into an OA date. Rebuilding the DateTime drops fractional seconds and marks
            // the result as UTC.
            var oa = DateTime.FromOADate(js / 60.0 / 60.0 / 24.0 + 2450000.5 - 2415018.5);
            return new DateTime(oa.Year, oa.Month, oa.Day, oa.Hour, oa.Minute, oa.Second, DateTimeKind.Utc);
        }

        private static double ParseLongitude(uint i)
        {
            // Static, so it holds the raw value from the most recently parsed record of any
            // instance.
            RAWLongitude = i;
            bool E = i > 1000000000;
            // Uses integer division on uint: degrees, then whole minutes, then the fractional
            // minutes. For example, 12345678 gives 12 + (34 + 0.5678)/60 = 12.57613, which is
            // negated only when the raw value is above 1000000000.
            var i1 = (i % 1000000000) / 1000000;
            var j1 = (i % 1000000) / 10000;
            var j1o = (i % 10000) / 10000.0;
            return (i1 + (j1 + j1o) / 60) * (E ? -1 : 1);
        }

        private static double ParseLatitude(uint i)
        {
            RAWLatitude = i;
            bool N = i > 1000000000;
            // Same scheme as longitude, but with one more digit for degrees. For example,
            // 1051234567 gives 5 + (12 + 0.34567)/60 = 5.2057612, which is negated because the raw
            // value is above 1000000000.
            var i1 = (i % 1000000000) / 10000000;
            var j1 = (i % 10000000) / 100000;
            var j1o = (i % 100000) / 100000.0;

            return (i1 + (j1 + j1o) / 60) * (N ? -1 : 1);
        }

        private uint ReadInt32(BinaryReader br)
        {
            // C# evaluates operands left to right, so the first byte read is the most significant;
            // for example, the bytes 00 00 01 02 give 258.
            return (uint) (br.ReadByte() * 65536 * 256 + br.ReadByte() * 65536 + br.ReadByte() * 256 + br.ReadByte());
        }

        private short ReadInt16(BinaryReader br)
        {
            // Big-endian, and a first byte of 0x80 or above becomes negative through the short
            // cast; for example, 80 00 gives -32768.
            return (short) (br.ReadByte() * 256 + br.ReadByte());
        }

        private int ReadInt24(BinaryReader br)
        {
            // Three bytes in big-endian order, so the result is always between 0 and 16777215.
            return br.ReadByte() * 65536 + br.ReadByte() * 256 + br.ReadByte();
        }

        public int PPSCounter { get; private set; }

        public double NowShutterMicroSeconds { get; private set; }
        public DateTime NowShutterTime { get; private set; }
        public byte NowFlag { get; private set; }
        public DateTime EndShutterTime { get; private set; }
        public double EndShutterMicroSeconds { get; private set; }
        public byte EndFlag { get; private set; }
        public double StartShutterMicroSeconds { get; private set; }
        public DateTime StartShutterTime { get; private set; }
        public byte StartFlag { get; private set; }
        public double Longitude { get; private set; }
        public double Latitude { get; private set; }
        public short Width { get; private set; }
        public short Height { get; private set; }
        public byte TempSequenceNum { get; private set; }
        public uint SequenceNum { get; private set; }
        public static uint RAWLatitude { get; set; }

        public static uint RAWLongitude { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Format("Status     : {0}", Status));
            sb.AppendLine(string.Format("Sequence # : {0}", SequenceNum));
            sb.AppendLine(string.Format("Latitude   : {0:F7}", Latitude));
            sb.AppendLine(string.Format("Longitude  : {0:F7}", Longitude));
            sb.AppendLine("Start      : " + StartShutterTime.ToString("O"));
            sb.AppendLine(string.Format("Start (us) : {0}", StartShutterMicroSeconds));
            sb.AppendLine("End        : " + EndShutterTime.ToString("O"));
            sb.AppendLine(string.Format("End   (us) : {0}", EndShutterMicroSeconds));
            sb.AppendLine("Now        : " + NowShutterTime.ToString("O"));
            sb.AppendLine(string.Format("Now   (us) : {0}", NowShutterMicroSeconds));
            sb.AppendLine(string.Format("PPS Counter: {0}", PPSCounter));
            // Whole-second difference in µs plus the difference of the sub-second parts. For
            // example, start 10:00:00 + 500 µs and end 10:00:01 + 200 µs give 1000000 - 300 =
            // 999700.
            var expUs = (EndShutterTime - StartShutterTime).TotalMilliseconds * 1000 +
                        (EndShutterMicroSeconds - StartShutterMicroSeconds);
            sb.AppendLine(string.Format("Exp. (us)  : {0}", expUs));
            // A positive offset means the system clock reads later than GPS at frame end.
            var offset = SystemTimeFrameEnd - GPSTimeFrameEnd;
            var offsetSecs = offset.TotalSeconds;
            sb.AppendLine(offsetSecs > 0
                ? string.Format("Sys Clock  : {0:F3}s ahead of GPS", offsetSecs)
                : string.Format("Sys Clock  : {0:F3}s behind GPS", -offsetSecs));
            return sb.ToString();
        }

        /// <summary>
        /// Estimate what the current GPS time would be, from the clock offset measured on this frame
        /// </summary>
        public DateTime GetGPSTimeNow()
        {
            // Adds the GPS-minus-system offset measured at frame end to the high-resolution
            // current time. The estimate is only as good as the delivery timestamp passed to the
            // constructor.
            var offset = GPSTimeFrameEnd - SystemTimeFrameEnd;
            return Base.HighResolutionDateTime.UtcNow + offset;
        }

        public string DescribeStatus()
        {
            var symbol = Status == StatusFlag.Locked ? "***" : "!!!";
            return $"GPS: {symbol}{Status}{symbol}";
        }

        public void LogToCSV()
        {
            if (!_logGPS)
                return;
            // The header is written once per process, on the first call, because _lastLogTime is
            // still at its initial value then.
            if (_lastLogTime == DateTime.MinValue)
            {
                Logger.Info(
                    "System Time (UTC), Status, Sequence Num, GPS Start Frame Time, GPS End Frame Time, Lat, Long, RAW Lat, RAW Long");
            }

            var now = DateTime.UtcNow;
            // Rows are at least 0.1 s apart across all instances; frames arriving faster are
            // skipped, not queued.
            if ((now - _lastLogTime).TotalSeconds > 0.1)
            {
                _lastLogTime = now;
                Logger.Info(ToCSV(now));
            }
        }

        private string ToCSV(DateTime now)
        {
            return string.Format("{0:O}, {1}, {2}, {3:O}, {4:O}, {5:F7}, {6:F7}, {7}, {8}", now, Status, SequenceNum,
                GPSTimeFrameStart, GPSTimeFrameEnd, Latitude, Longitude, RAWLatitude, RAWLongitude);
        }

        /// <summary>
        /// Looked up by name on each use, so it resolves to the same "gps" logger that the static
        /// constructor gave the file appender.
        /// </summary>
        private static ILog Logger => LogManager.GetLogger(_logName);
    }
}
