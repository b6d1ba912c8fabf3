// Stands in for CSharpFITS (nom.tam.fits), not served on NuGet: nom.tam.util.BufferedDataStream, a buffered
// output stream that writes numbers big-endian, as FITS stores them. Disposing it closes the stream under it.

using System;
using System.IO;

namespace nom.tam.util
{
    public class BufferedDataStream : IDisposable
    {
        private readonly Stream _stream;
        private readonly byte[] _scratch = new byte[8];

        public BufferedDataStream(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            _stream = new BufferedStream(stream, 64 * 1024);
        }

        internal long Position { get; private set; }

        internal void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
            Position += count;
        }

        internal void WriteByte(byte value)
        {
            _stream.WriteByte(value);
            Position++;
        }

        internal void WriteInt16(short value)
        {
            _scratch[0] = (byte)(value >> 8);
            _scratch[1] = (byte)value;
            Write(_scratch, 0, 2);
        }

        internal void WriteInt32(int value)
        {
            _scratch[0] = (byte)(value >> 24);
            _scratch[1] = (byte)(value >> 16);
            _scratch[2] = (byte)(value >> 8);
            _scratch[3] = (byte)value;
            Write(_scratch, 0, 4);
        }

        internal void WriteInt64(long value)
        {
            for (int i = 0; i < 8; i++)
                _scratch[i] = (byte)(value >> (56 - 8 * i));
            Write(_scratch, 0, 8);
        }

        internal void Flush()
        {
            _stream.Flush();
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
