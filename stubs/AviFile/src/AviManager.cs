// Stands in for AviFile (the AviFile library over Windows' Video for Windows), not served on NuGet: AviManager, which writes one
// RIFF AVI file: hdrl (avih, one strl with strh and strf), a movi list of '00db' uncompressed DIB
// frames, and an idx1 index. Sizes and counts are filled in by Close. Plain RIFF, so at most 4 GB.

using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace AviFile
{
    public class AviManager
    {
        private const int AVIF_HASINDEX = 0x10;
        private const int AVIIF_KEYFRAME = 0x10;

        private FileStream _file;
        private BinaryWriter _writer;
        private VideoStream _stream;
        private readonly List<KeyValuePair<uint, uint>> _index = new List<KeyValuePair<uint, uint>>();
        private long _avihTotalFramesPos;
        private long _strhLengthPos;
        private long _moviSizePos;
        private long _moviTypePos;

        /// <param name="fileName">The file to create.</param>
        /// <param name="open">True would append to an existing file, which the stand-in cannot do.</param>
        public AviManager(string fileName, bool open)
        {
            if (open)
                throw new NotSupportedException("Appending to an existing AVI file is not supported");
            _file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            _writer = new BinaryWriter(_file, Encoding.ASCII);
            FourCC("RIFF");
            _writer.Write(0u); // patched by Close
            FourCC("AVI ");
        }

        /// <summary>
        /// Adds the one video stream of the file and writes the headers. <paramref name="frameSize"/>
        /// is used as the suggested buffer size when larger than a frame.
        /// </summary>
        public VideoStream AddVideoStream(Avi.AVICOMPRESSOPTIONS compressOptions, double frameRate, int frameSize, int width, int height, PixelFormat format)
        {
            if (_writer == null)
                throw new ObjectDisposedException(nameof(AviManager));
            if (_stream != null)
                throw new NotSupportedException("Only one video stream per file is supported");
            if (frameRate <= 0)
                throw new ArgumentOutOfRangeException(nameof(frameRate));

            _stream = new VideoStream(this, width, height, format);
            int bitCount = _stream.BytesPerPixel * 8;
            int imageSize = _stream.FrameBytes;
            int bufferSize = Math.Max(imageSize, frameSize);
            int paletteBytes = bitCount == 8 ? 256 * 4 : 0;
            int strfSize = 40 + paletteBytes;
            uint rate = (uint)Math.Round(frameRate * 1000);
            const uint scale = 1000;

            int strlSize = 4 + (8 + 56) + (8 + strfSize);
            int hdrlSize = 4 + (8 + 56) + (8 + strlSize);

            FourCC("LIST");
            _writer.Write(hdrlSize);
            FourCC("hdrl");

            FourCC("avih");
            _writer.Write(56);
            _writer.Write((int)Math.Round(1000000.0 / frameRate)); // microseconds per frame
            _writer.Write((int)Math.Min(int.MaxValue, imageSize * frameRate)); // max bytes per second
            _writer.Write(0); // padding granularity
            _writer.Write(AVIF_HASINDEX);
            _avihTotalFramesPos = _file.Position;
            _writer.Write(0); // total frames, patched by Close
            _writer.Write(0); // initial frames
            _writer.Write(1); // streams
            _writer.Write(bufferSize);
            _writer.Write(width);
            _writer.Write(height);
            for (int i = 0; i < 4; i++)
                _writer.Write(0);

            FourCC("LIST");
            _writer.Write(strlSize);
            FourCC("strl");

            FourCC("strh");
            _writer.Write(56);
            FourCC("vids");
            FourCC("DIB ");
            _writer.Write(0); // flags
            _writer.Write((short)0); // priority
            _writer.Write((short)0); // language
            _writer.Write(0); // initial frames
            _writer.Write(scale);
            _writer.Write(rate);
            _writer.Write(0); // start
            _strhLengthPos = _file.Position;
            _writer.Write(0); // length in frames, patched by Close
            _writer.Write(bufferSize);
            _writer.Write(-1); // quality: default
            _writer.Write(0); // sample size: varies
            _writer.Write((short)0);
            _writer.Write((short)0);
            _writer.Write((short)width);
            _writer.Write((short)height);

            FourCC("strf");
            _writer.Write(strfSize);
            _writer.Write(40);
            _writer.Write(width);
            _writer.Write(height); // positive: rows bottom-up
            _writer.Write((short)1);
            _writer.Write((short)bitCount);
            _writer.Write(0); // BI_RGB
            _writer.Write(imageSize);
            _writer.Write(0);
            _writer.Write(0);
            _writer.Write(bitCount == 8 ? 256 : 0);
            _writer.Write(0);
            for (int i = 0; i < paletteBytes / 4; i++)
            {
                // A grey ramp: entry i is (B, G, R, 0) = (i, i, i, 0).
                _writer.Write((byte)i);
                _writer.Write((byte)i);
                _writer.Write((byte)i);
                _writer.Write((byte)0);
            }

            FourCC("LIST");
            _moviSizePos = _file.Position;
            _writer.Write(0); // patched by Close
            _moviTypePos = _file.Position;
            FourCC("movi");
            return _stream;
        }

        internal void WriteFrameChunk(byte[] dib)
        {
            if (_writer == null)
                throw new ObjectDisposedException(nameof(AviManager));
            long offset = _file.Position - _moviTypePos;
            if (_file.Position + 8 + dib.Length + 16L * (_index.Count + 1) + 8 > uint.MaxValue)
                throw new IOException("The AVI file would pass the 4 GB limit of a RIFF file");
            FourCC("00db");
            _writer.Write(dib.Length);
            _writer.Write(dib);
            if ((dib.Length & 1) != 0)
                _writer.Write((byte)0);
            _index.Add(new KeyValuePair<uint, uint>((uint)offset, (uint)dib.Length));
        }

        /// <summary>Writes the index, fills in the sizes and frame count, and closes the file.</summary>
        public void Close()
        {
            if (_writer == null)
                return;
            if (_stream != null)
            {
                long moviEnd = _file.Position;
                FourCC("idx1");
                _writer.Write(_index.Count * 16);
                foreach (var entry in _index)
                {
                    FourCC("00db");
                    _writer.Write(AVIIF_KEYFRAME);
                    _writer.Write(entry.Key);
                    _writer.Write(entry.Value);
                }
                long end = _file.Position;

                Patch(_moviSizePos, (uint)(moviEnd - _moviTypePos));
                Patch(_avihTotalFramesPos, (uint)_index.Count);
                Patch(_strhLengthPos, (uint)_index.Count);
                Patch(4, (uint)(end - 8));
                _file.Position = end;
            }
            else
            {
                Patch(4, (uint)(_file.Position - 8));
            }
            _writer.Flush();
            _writer.Dispose();
            _writer = null;
            _file = null;
        }

        private void Patch(long position, uint value)
        {
            _file.Position = position;
            _writer.Write(value);
        }

        private void FourCC(string code)
        {
            _writer.Write(Encoding.ASCII.GetBytes(code));
        }
    }
}
