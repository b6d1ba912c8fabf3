// Stands in for CSharpFITS (nom.tam.fits), not served on NuGet: nom.tam.fits.ImageHDU, an image held as nested (jagged)
// arrays: the outermost index is the last FITS axis, the innermost array is one row along NAXIS1.

using System;
using System.Collections.Generic;
using System.Text;
using nom.tam.util;

namespace nom.tam.fits
{
    public class ImageHDU : BasicHDU
    {
        private const int BlockSize = 2880;

        private readonly Array _kernel;
        private readonly int[] _axes; // FITS order: _axes[0] is NAXIS1, the innermost length
        private readonly Type _elementType;
        private readonly int _bitpix;

        public ImageHDU(object kernel)
        {
            _kernel = kernel as Array ?? throw new FitsException("Image data must be an array");
            var lengths = new List<int>();
            object level = _kernel;
            Type type = _kernel.GetType();
            while (type.IsArray)
            {
                var array = (Array)level;
                if (array.Rank != 1)
                    throw new FitsException("Image data must be nested one-dimensional arrays");
                lengths.Add(array.Length);
                type = type.GetElementType();
                level = array.Length > 0 ? array.GetValue(0) : null;
                if (type.IsArray && level == null)
                    throw new FitsException("Image data has an empty or missing sub-array");
            }
            lengths.Reverse();
            _axes = lengths.ToArray();
            _elementType = type;
            _bitpix = BitpixOf(type);
            CheckRectangular(_kernel, lengths.Count - 1);
        }

        private static int BitpixOf(Type type)
        {
            if (type == typeof(byte)) return 8;
            if (type == typeof(short) || type == typeof(ushort)) return 16;
            if (type == typeof(int) || type == typeof(uint)) return 32;
            if (type == typeof(long)) return 64;
            if (type == typeof(float)) return -32;
            if (type == typeof(double)) return -64;
            throw new FitsException("FITS cannot hold elements of type " + type);
        }

        private void CheckRectangular(Array array, int axis)
        {
            if (array.Length != _axes[axis])
                throw new FitsException("Image data is not rectangular");
            if (axis == 0)
                return;
            foreach (Array sub in array)
            {
                if (sub == null)
                    throw new FitsException("Image data has a missing sub-array");
                CheckRectangular(sub, axis - 1);
            }
        }

        internal override void Write(BufferedDataStream stream, bool primary)
        {
            WriteHeader(stream, primary);
            long start = stream.Position;
            WriteArray(stream, _kernel);
            Pad(stream, stream.Position - start, 0);
        }

        private void WriteHeader(BufferedDataStream stream, bool primary)
        {
            var cards = new List<string>();
            if (primary)
                cards.Add(HeaderCard.Logical("SIMPLE", true, "Conforms to the FITS standard"));
            else
                cards.Add(HeaderCard.Text("XTENSION", "IMAGE", "Image extension"));
            cards.Add(HeaderCard.Integer("BITPIX", _bitpix, "Bits per data value"));
            cards.Add(HeaderCard.Integer("NAXIS", _axes.Length, "Number of axes"));
            for (int i = 0; i < _axes.Length; i++)
                cards.Add(HeaderCard.Integer("NAXIS" + (i + 1), _axes[i]));
            if (primary)
                cards.Add(HeaderCard.Logical("EXTEND", true, "Extensions may follow"));
            else
            {
                cards.Add(HeaderCard.Integer("PCOUNT", 0));
                cards.Add(HeaderCard.Integer("GCOUNT", 1));
            }
            // Unsigned data is stored signed, offset by BZERO: stored = value - BZERO.
            if (_elementType == typeof(ushort))
                cards.Add(HeaderCard.Integer("BZERO", 32768, "Unsigned 16-bit data"));
            if (_elementType == typeof(uint))
                cards.Add(HeaderCard.Integer("BZERO", 2147483648L, "Unsigned 32-bit data"));
            if (_elementType == typeof(ushort) || _elementType == typeof(uint))
                cards.Add(HeaderCard.Integer("BSCALE", 1));
            cards.AddRange(Header.Cards);
            cards.Add(HeaderCard.End());

            var bytes = Encoding.ASCII.GetBytes(string.Concat(cards));
            stream.Write(bytes, 0, bytes.Length);
            Pad(stream, bytes.Length, (byte)' ');
        }

        private static void Pad(BufferedDataStream stream, long written, byte fill)
        {
            long rest = (BlockSize - written % BlockSize) % BlockSize;
            for (long i = 0; i < rest; i++)
                stream.WriteByte(fill);
        }

        private static void WriteArray(BufferedDataStream stream, Array array)
        {
            switch (array)
            {
                case byte[] b:
                    stream.Write(b, 0, b.Length);
                    break;
                // The unsigned cases come first: the runtime lets a ushort[] pass as a short[] (and
                // uint[] as int[]), so the signed cases would catch them.
                case ushort[] us when array.GetType() == typeof(ushort[]):
                    foreach (var v in us) stream.WriteInt16((short)(v ^ 0x8000));
                    break;
                case uint[] ui when array.GetType() == typeof(uint[]):
                    foreach (var v in ui) stream.WriteInt32((int)(v ^ 0x80000000));
                    break;
                case short[] s:
                    foreach (var v in s) stream.WriteInt16(v);
                    break;
                case int[] i:
                    foreach (var v in i) stream.WriteInt32(v);
                    break;
                case long[] l:
                    foreach (var v in l) stream.WriteInt64(v);
                    break;
                case float[] fl:
                    foreach (var v in fl) stream.WriteInt32(BitConverter.ToInt32(BitConverter.GetBytes(v), 0));
                    break;
                case double[] d:
                    foreach (var v in d) stream.WriteInt64(BitConverter.DoubleToInt64Bits(v));
                    break;
                default:
                    foreach (Array sub in array)
                        WriteArray(stream, sub);
                    break;
            }
        }
    }
}
