// Stands in for Adv (the ADV video recorder library, AdvLib), not served on NuGet: the recorder. It writes its own simple, self-consistent
// binary layout, described below; it is NOT the published ADV version 2 format, so ADV readers
// (e.g. Tangra) will not open these files.
//
// All numbers little-endian; "str" is a .NET BinaryWriter string (7-bit encoded byte count, UTF-8).
//   Header: "RVADVSTD" (8 bytes), int32 layout version (1), int64 index offset and int32 frame
//           count (both 0 until FinishRecording), int64 time stamp accuracy in ns, byte option
//           flag, uint16 width, uint16 height, byte bit depth, byte BayerPattern.
//   Metadata: int32 n, then n pairs (str key, str value); invariant culture numbers.
//   Status definition: int32 n, then n (str name, byte Adv2TagType); the switched-on built-in
//           values come first (Gain, Shutter, CameraOffset: TypeDouble as float32 here;
//           SystemTime: TypeInt64 ticks; FixStatus: TypeUInt8; VideoCameraFrameId: TypeInt64),
//           then the defined tags in definition order.
//   Frame: "FRAM", int32 byte count of the rest, byte flags (1 = Deflate-compressed pixels,
//           2 = 16-bit pixels), int64 start and end UTC ticks (-1 = missing), for each status
//           value a byte (0 absent, 1 present) and if present the value (UInt8 1 byte, Int16 2,
//           Int32 4, Int64 8, Double 8, String str; built-in floats 4), then int32 pixel byte
//           count and the pixel bytes (16-bit little-endian).
//   Index: "INDX", int32 n, then n (int64 frame offset, int32 frame record length).

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Adv
{
    public partial class AdvRecorder
    {
        private const int LayoutVersion = 1;

        private FileStream _file;
        private BinaryWriter _writer;
        private long _indexOffsetPos;
        private readonly List<KeyValuePair<long, int>> _index = new List<KeyValuePair<long, int>>();
        private List<KeyValuePair<string, Adv2TagType>> _definedTags;

        public AdvFileMetaData FileMetaData { get; } = new AdvFileMetaData();
        public AdvLocationData LocationData { get; } = new AdvLocationData();
        public AdvImageConfig ImageConfig { get; } = new AdvImageConfig();
        public AdvStatusSectionConfig StatusSectionConfig { get; } = new AdvStatusSectionConfig();

        /// <summary>Creates the file and writes its header; the configuration is fixed from here on.</summary>
        public void StartRecordingNewFile(string fileName, long utcTimestampAccuracyInNanoseconds, bool option)
        {
            if (_writer != null)
                throw new InvalidOperationException("A recording is already in progress");
            if (ImageConfig.Width == 0 || ImageConfig.Height == 0)
                throw new InvalidOperationException("SetImageParameters must be called before recording");

            _file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            _writer = new BinaryWriter(_file, Encoding.UTF8);
            _index.Clear();

            _writer.Write(Encoding.ASCII.GetBytes("RVADVSTD"));
            _writer.Write(LayoutVersion);
            _indexOffsetPos = _file.Position;
            _writer.Write(0L);
            _writer.Write(0);
            _writer.Write(utcTimestampAccuracyInNanoseconds);
            _writer.Write(option);
            _writer.Write(ImageConfig.Width);
            _writer.Write(ImageConfig.Height);
            _writer.Write(ImageConfig.BitDepth);
            _writer.Write((byte)ImageConfig.BayerPattern);

            var meta = MetadataPairs();
            _writer.Write(meta.Count);
            foreach (var pair in meta)
            {
                _writer.Write(pair.Key);
                _writer.Write(pair.Value);
            }

            _definedTags = new List<KeyValuePair<string, Adv2TagType>>();
            var config = StatusSectionConfig;
            if (config.RecordGain) _definedTags.Add(Builtin("Gain", Adv2TagType.TypeDouble));
            if (config.RecordShutter) _definedTags.Add(Builtin("Shutter", Adv2TagType.TypeDouble));
            if (config.RecordCameraOffset) _definedTags.Add(Builtin("CameraOffset", Adv2TagType.TypeDouble));
            if (config.RecordSystemTime) _definedTags.Add(Builtin("SystemTime", Adv2TagType.TypeInt64));
            if (config.RecordFixStatus) _definedTags.Add(Builtin("FixStatus", Adv2TagType.TypeUInt8));
            if (config.RecordVideoCameraFrameId) _definedTags.Add(Builtin("VideoCameraFrameId", Adv2TagType.TypeInt64));
            _builtinCount = _definedTags.Count;
            _definedTags.AddRange(config.DefinedTags);

            _writer.Write(_definedTags.Count);
            foreach (var tag in _definedTags)
            {
                _writer.Write(tag.Key);
                _writer.Write((byte)tag.Value);
            }
            _writer.Flush();
        }

        private int _builtinCount;

        private static KeyValuePair<string, Adv2TagType> Builtin(string name, Adv2TagType type)
        {
            return new KeyValuePair<string, Adv2TagType>(name, type);
        }

        private List<KeyValuePair<string, string>> MetadataPairs()
        {
            var list = new List<KeyValuePair<string, string>>();
            void Add(string key, object value)
            {
                if (value == null)
                    return;
                list.Add(new KeyValuePair<string, string>(key, Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            var m = FileMetaData;
            Add("RecorderSoftwareName", m.RecorderSoftwareName);
            Add("RecorderSoftwareVersion", m.RecorderSoftwareVersion);
            Add("RecorderHardwareName", m.RecorderHardwareName);
            Add("CameraModel", m.CameraModel);
            Add("CameraSensorInfo", m.CameraSensorInfo);
            Add("ObjectName", m.ObjectName);
            Add("BinningX", m.BinningX);
            Add("BinningY", m.BinningY);
            Add("EffectivePixelSizeX", m.EffectivePixelSizeX);
            Add("EffectivePixelSizeY", m.EffectivePixelSizeY);
            Add("RAHours", m.RAHours);
            Add("DEDeg", m.DEDeg);
            if (LocationData.IsSet)
            {
                Add("Longitude", LocationData.Longitude);
                Add("Latitude", LocationData.Latitude);
                Add("Altitude", LocationData.Altitude);
            }
            return list;
        }

        public void AddVideoFrame(byte[] pixels, bool compress, PreferredCompression? preferredCompression, AdvTimeStamp startTimeStamp, AdvTimeStamp endTimeStamp, AdvStatusEntry metadata, AdvImageData imageData)
        {
            WriteFrame(pixels, 1, compress && preferredCompression.HasValue, startTimeStamp, endTimeStamp, metadata, imageData);
        }

        public void AddVideoFrame(ushort[] pixels, bool compress, PreferredCompression? preferredCompression, AdvTimeStamp startTimeStamp, AdvTimeStamp endTimeStamp, AdvStatusEntry metadata, AdvImageData imageData)
        {
            WriteFrame(pixels, 2, compress && preferredCompression.HasValue, startTimeStamp, endTimeStamp, metadata, imageData);
        }

        public void AddVideoFrame(byte[] pixels, bool compress, PreferredCompression? preferredCompression, AdvStatusEntry metadata, AdvImageData imageData)
        {
            WriteFrame(pixels, 1, compress && preferredCompression.HasValue, AdvTimeStamp.Missing, AdvTimeStamp.Missing, metadata, imageData);
        }

        public void AddVideoFrame(ushort[] pixels, bool compress, PreferredCompression? preferredCompression, AdvStatusEntry metadata, AdvImageData imageData)
        {
            WriteFrame(pixels, 2, compress && preferredCompression.HasValue, AdvTimeStamp.Missing, AdvTimeStamp.Missing, metadata, imageData);
        }

        private void WriteFrame(Array pixels, int bytesPerPixel, bool compress, AdvTimeStamp start, AdvTimeStamp end, AdvStatusEntry status, AdvImageData imageData)
        {
            if (_writer == null)
                throw new InvalidOperationException("StartRecordingNewFile must be called first");
            if (pixels == null)
                throw new ArgumentNullException(nameof(pixels));
            if ((imageData == AdvImageData.ImageData8Bit) != (bytesPerPixel == 1))
                throw new ArgumentException("The pixel array does not match " + imageData, nameof(imageData));
            int expected = ImageConfig.Width * ImageConfig.Height;
            if (pixels.Length != expected)
                throw new ArgumentException($"A frame has {expected} pixels, {pixels.Length} given", nameof(pixels));

            var raw = new byte[pixels.Length * bytesPerPixel];
            if (bytesPerPixel == 1)
                Buffer.BlockCopy(pixels, 0, raw, 0, raw.Length);
            else
            {
                var words = (ushort[])pixels;
                for (int i = 0; i < words.Length; i++)
                {
                    raw[2 * i] = (byte)words[i];
                    raw[2 * i + 1] = (byte)(words[i] >> 8);
                }
            }
            if (compress)
            {
                using (var packed = new MemoryStream())
                {
                    using (var deflate = new DeflateStream(packed, CompressionLevel.Fastest, true))
                        deflate.Write(raw, 0, raw.Length);
                    raw = packed.ToArray();
                }
            }

            byte[] record;
            using (var body = new MemoryStream())
            using (var w = new BinaryWriter(body, Encoding.UTF8))
            {
                w.Write((byte)((compress ? 1 : 0) | (bytesPerPixel == 2 ? 2 : 0)));
                w.Write(start.Ticks);
                w.Write(end.Ticks);
                WriteStatus(w, status ?? new AdvStatusEntry());
                w.Write(raw.Length);
                w.Write(raw);
                w.Flush();
                record = body.ToArray();
            }

            long offset = _file.Position;
            _writer.Write(Encoding.ASCII.GetBytes("FRAM"));
            _writer.Write(record.Length);
            _writer.Write(record);
            _index.Add(new KeyValuePair<long, int>(offset, record.Length + 8));
        }

        private void WriteStatus(BinaryWriter w, AdvStatusEntry status)
        {
            for (int i = 0; i < _definedTags.Count; i++)
            {
                var tag = _definedTags[i];
                if (i < _builtinCount)
                {
                    w.Write((byte)1);
                    switch (tag.Key)
                    {
                        case "Gain": w.Write(status.Gain); break;
                        case "Shutter": w.Write(status.Shutter); break;
                        case "CameraOffset": w.Write(status.CameraOffset); break;
                        case "SystemTime": w.Write(status.SystemTime.Ticks); break;
                        case "FixStatus": w.Write((byte)status.FixStatus); break;
                        case "VideoCameraFrameId": w.Write(status.VideoCameraFrameId); break;
                    }
                    continue;
                }
                int extra = i - _builtinCount;
                var value = status.AdditionalStatusTags != null && extra < status.AdditionalStatusTags.Length
                    ? status.AdditionalStatusTags[extra]
                    : null;
                if (value == null)
                {
                    w.Write((byte)0);
                    continue;
                }
                w.Write((byte)1);
                switch (tag.Value)
                {
                    case Adv2TagType.TypeUInt8: w.Write(Convert.ToByte(value, CultureInfo.InvariantCulture)); break;
                    case Adv2TagType.TypeInt16: w.Write(Convert.ToInt16(value, CultureInfo.InvariantCulture)); break;
                    case Adv2TagType.TypeInt32: w.Write(Convert.ToInt32(value, CultureInfo.InvariantCulture)); break;
                    case Adv2TagType.TypeInt64: w.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture)); break;
                    case Adv2TagType.TypeDouble: w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture)); break;
                    default: w.Write(Convert.ToString(value, CultureInfo.InvariantCulture)); break;
                }
            }
        }

        /// <summary>Writes the frame index, fills in the header and closes the file.</summary>
        public void FinishRecording()
        {
            if (_writer == null)
                return;
            long indexOffset = _file.Position;
            _writer.Write(Encoding.ASCII.GetBytes("INDX"));
            _writer.Write(_index.Count);
            foreach (var entry in _index)
            {
                _writer.Write(entry.Key);
                _writer.Write(entry.Value);
            }
            _file.Position = _indexOffsetPos;
            _writer.Write(indexOffset);
            _writer.Write(_index.Count);
            _writer.Flush();
            _writer.Dispose();
            _writer = null;
            _file = null;
        }
    }
}
