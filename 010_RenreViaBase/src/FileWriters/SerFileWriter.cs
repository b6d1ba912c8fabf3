using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.FileWriters
{
    /// <summary>
    /// Writes a capture to one SER video file: a 178-byte little-endian header, the frames one
    /// after another (rows top to bottom, 16-bit samples little-endian), and a trailer with the
    /// UTC start time of each frame as .NET ticks. The header is written again on Finish with the
    /// final frame count and the first frame's time.
    /// </summary>
    public class SerFileWriter : FileWriterBase
    {
        private const int HeaderSize = 178;
        private const int TextFieldSize = 40;

        // SER ColorID values
        private const int ColorIdMono = 0;
        private const int ColorIdBayerRggb = 8;
        private const int ColorIdBayerGrbg = 9;
        private const int ColorIdBayerGbrg = 10;
        private const int ColorIdBayerBggr = 11;
        private const int ColorIdBgr = 101;

        private readonly List<long> _frameTimesUtc = new List<long>();
        private FileStream _stream;
        private byte[] _frameBuffer;
        private int _pixelDepth;
        private DateTime? _firstFrameUtc;

        public SerFileWriter() : base(new SerFileWriterInfo())
        {
        }

        public override int WrittenFrameCount { get; protected set; }

        public override CaptureFormat CaptureFormat => CaptureFormat.Ser;

        protected override void Initialize()
        {
            FileNameProvider.Initialize(FileNameProviderModes.SingleFile, Extension);
            var fileName = FileNameProvider.GetFilename(null, true);
            _pixelDepth = Math.Max(1, Math.Min(SignificantBitDepth, _bytesPerPixelElement * 8));
            _stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            WriteHeader();
        }

        protected override void BeforeWriteFirstFrame(FrameInfo frameInfo)
        {
            // The significant bits of the data: e.g. 12 for a 12-bit camera in 16-bit samples.
            if (frameInfo.EffectiveBitDepth > 0)
                _pixelDepth = Math.Min(frameInfo.EffectiveBitDepth, _bytesPerPixelElement * 8);
        }

        protected override void WriteFrameImpl(FrameReference frame)
        {
            using (frame)
            {
                var info = frame.Frame.Info;
                if (info.Width != _width || info.Height != _height || info.ColorPlanes != _colourPlanes || info.BytesPerPixelElement != _bytesPerPixelElement)
                    throw new InvalidOperationException($"Frame is {info.Width}x{info.Height}x{info.ColorPlanes}x{info.BytesPerPixelElement * 8}bits, but the SER file is {_width}x{_height}x{_colourPlanes}x{_bytesPerPixelElement * 8}bits");

                var size = FrameSize;
                if (_frameBuffer == null || _frameBuffer.Length != size)
                    _frameBuffer = new byte[size];

                using (var lease = frame.Frame.GetBufferLease())
                {
                    Marshal.Copy(lease.Buffer, _frameBuffer, 0, size);
                }

                var startUtc = ToUtc(GetFrameStart(info));
                if (!_firstFrameUtc.HasValue)
                    _firstFrameUtc = startUtc;

                _stream.Write(_frameBuffer, 0, size);
                _frameTimesUtc.Add(startUtc.Ticks);
            }
        }

        private int FrameSize => _width * _height * _colourPlanes * _bytesPerPixelElement;

        private static DateTime GetFrameStart(FrameInfo info)
        {
            if (info.GPSStartTimeStamp.HasValue)
                return info.GPSStartTimeStamp.Value;
            if (info.FrameStartTime.HasValue)
                return info.FrameStartTime.Value;
            var exposure = info.ExposureMs.HasValue ? TimeSpan.FromMilliseconds(info.ExposureMs.Value) : TimeSpan.Zero;
            return info.EndTimeStamp - exposure;
        }

        private static DateTime ToUtc(DateTime time)
        {
            return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        }

        protected override void FinishImpl()
        {
            if (_stream == null)
                return;

            // The trailer holds one timestamp per frame in the file.
            _stream.Seek(HeaderSize + (long)FrameSize * _frameTimesUtc.Count, SeekOrigin.Begin);
            using (var writer = new BinaryWriter(_stream, Encoding.ASCII, true))
            {
                foreach (var ticks in _frameTimesUtc)
                    writer.Write(ticks);
            }

            WriteHeader();
            _stream.Flush();
            _stream.Dispose();
            _stream = null;
        }

        /// <summary>
        /// Writes the header at the start of the file, leaving the position after it.
        /// </summary>
        private void WriteHeader()
        {
            var utc = _firstFrameUtc ?? DateTime.UtcNow;
            var local = utc.ToLocalTime();

            _stream.Seek(0, SeekOrigin.Begin);
            using (var writer = new BinaryWriter(_stream, Encoding.ASCII, true))
            {
                writer.Write(Encoding.ASCII.GetBytes("LUCAM-RECORDER")); // FileID, 14 bytes
                writer.Write(0);                    // LuID
                writer.Write(GetColorId());         // ColorID
                // LittleEndian: 0 for little-endian 16-bit data, the value SER readers expect
                // (the published specification states the opposite meaning).
                writer.Write(0);
                writer.Write(_width);               // ImageWidth
                writer.Write(_height);              // ImageHeight
                writer.Write(_pixelDepth);          // PixelDepthPerPlane
                writer.Write(_frameTimesUtc.Count); // FrameCount: frames actually in the file
                writer.Write(TextField(Environment.UserName));  // Observer
                writer.Write(TextField(_DeviceName));           // Instrument
                writer.Write(TextField(FileNameProvider?.TargetObjectName)); // Telescope
                writer.Write(local.Ticks);          // DateTime (local)
                writer.Write(utc.Ticks);            // DateTime_UTC
            }
        }

        private int GetColorId()
        {
            switch (_colourSpaceId)
            {
                case ColourSpaceId.Bayer_RGGB: return ColorIdBayerRggb;
                case ColourSpaceId.Bayer_GRBG: return ColorIdBayerGrbg;
                case ColourSpaceId.Bayer_GBRG: return ColorIdBayerGbrg;
                case ColourSpaceId.Bayer_BGGR: return ColorIdBayerBggr;
                // Colour frames are stored B, G, R in memory
                case ColourSpaceId.RGB: return _colourPlanes == 3 ? ColorIdBgr : ColorIdMono;
                default: return ColorIdMono;
            }
        }

        private static byte[] TextField(string text)
        {
            var field = new byte[TextFieldSize];
            if (!string.IsNullOrEmpty(text))
            {
                var bytes = Encoding.ASCII.GetBytes(text);
                Array.Copy(bytes, field, Math.Min(bytes.Length, TextFieldSize));
            }
            return field;
        }

        /// <summary>
        /// SER files are written only.
        /// </summary>
        protected override BufferFrame LoadFrameImpl(string filePath, int targetColorPlanes, int targetBitDepth)
        {
            throw new NotSupportedException("SER files cannot be loaded as single frames");
        }

        protected override void Dispose(bool bDisposing)
        {
            if (bDisposing && _stream != null)
            {
                // Disposed without Finish: leave a readable file with the frames written so far.
                FinishImpl();
            }
        }
    }
}
