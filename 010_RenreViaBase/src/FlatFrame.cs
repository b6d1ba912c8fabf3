/*
 * Turns a flat-field capture into a per-element gain array and hands that array to native routines
 * in frameflt.dll, which correct later frames. Construction samples the source frame once. It
 * takes a robust "significant maximum" from the frame's histogram and stores that maximum divided
 * by each pixel value, or 1 wherever the pixel is zero. Multi-plane sources are first reduced to
 * one plane, and each gain is then repeated once per plane, so the array length is width × height
 * × planes. ApplyTo and ApplyToSigned check that the target frame has the same element count, pin
 * the array and pick an 8-bit or 16-bit routine, passing an extra offset when one was requested
 * and the frame is not dark-subtracted. Invert and CutROI derive changed or cropped gain tables
 * from an existing one.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    public class FlatFrame
    {
        private readonly float _fractionalOffset;
        private readonly float[] _adjustment;
        private readonly FrameInfo _info;

        /// <summary>
        /// Each native entry point takes raw pointers to the image buffer and the float gain array,
        /// plus the element count, which the callers below derive from the frame's width, height
        /// and planes.
        /// </summary>
        [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int SupportsSSE4();
        [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void ApplyFlatFrame8SIMD(IntPtr imageData, IntPtr flatAdjustment, int pelCount);
        [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void ApplyFlatFrame8SIMDOffset(IntPtr imageData, IntPtr flatAdjustment, int pelCount, float offset);
        [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void ApplyFlatFrame16SIMD(IntPtr imageData, IntPtr flatAdjustment, int pelCount);
        [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void ApplyFlatFrame16SIMDOffset(IntPtr imageData, IntPtr flatAdjustment, int pelCount, float offset);
        [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void ApplyFlatFrameSigned16SIMD(IntPtr imageData, IntPtr flatAdjustment, int pelCount);
        [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void ApplyFlatFrameSigned16SIMDOffset(IntPtr imageData, IntPtr flatAdjustment, int pelCount, float offset);
        
        
        /// <summary>
        /// Each read calls into the native library again and logs a warning whenever SSE4 support
        /// is reported as absent.
        /// </summary>
        public static bool Available
        {
            get
            {
                var result = SupportsSSE4() != 0;
                if (!result)
                    Logger.Warn("Flat frame correction not available - processor does not support SSE4");
                return result;
            }
        }

        /// <summary>
        /// fractionalOffset is only used later by ApplyTo and ApplyToSigned. Any colour space
        /// outside the listed ones throws ArgumentOutOfRangeException before any array is
        /// allocated.
        /// </summary>
        public FlatFrame(ICapturedFrame sourceFrame, float fractionalOffset = 0.0f)
        {
            _fractionalOffset = fractionalOffset;
            switch (sourceFrame.Info.ColourSpaceId)
            {
                case RenreVia.Base.Interfaces.ColourSpaceId.Mono:
                case RenreVia.Base.Interfaces.ColourSpaceId.RGB:
                case RenreVia.Base.Interfaces.ColourSpaceId.Bayer_RGGB:
                case RenreVia.Base.Interfaces.ColourSpaceId.Bayer_GRBG:
                case RenreVia.Base.Interfaces.ColourSpaceId.Bayer_GBRG:
                case RenreVia.Base.Interfaces.ColourSpaceId.Bayer_BGGR:
                case RenreVia.Base.Interfaces.ColourSpaceId.Bayer_CYYM:
                case RenreVia.Base.Interfaces.ColourSpaceId.Bayer_YMCY:
                case RenreVia.Base.Interfaces.ColourSpaceId.Bayer_MYYC:
                case RenreVia.Base.Interfaces.ColourSpaceId.Bayer_Unknown:
                {
                    _info = sourceFrame.Info;
                    var colorPlanes = _info.ColorPlanes;
                    // For example, a 640×480 frame with 3 planes gives 921,600 gains.
                    var pelCount = _info.Width * _info.Height * colorPlanes;
                    _adjustment = new float[pelCount];

                    if (colorPlanes == 1)
                    {
                        CalculateAdjustmentFromMonoFrame(sourceFrame, colorPlanes);
                    }
                    else
                    {
                        // The single-plane copy is wrapped so it is disposed as soon as the gains
                        // have been read from it. colorPlanes still comes from the original frame
                        // and becomes the repeat count.
                        using (var disposable = new DisposableFrame(sourceFrame.ChangeColorPlaneCount(1)))
                        {
                            CalculateAdjustmentFromMonoFrame(disposable, colorPlanes);
                        }
                    }
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// One byte per element takes the 8-bit path; every other element size is read as 16-bit.
        /// </summary>
        private void CalculateAdjustmentFromMonoFrame(ICapturedFrame sourceFrame, int colorPlanes)
        {
            if (sourceFrame.Info.BytesPerPixelElement == 1)
                CalculateAdjustment8(sourceFrame, colorPlanes);
            else
                CalculateAdjustment16(sourceFrame, colorPlanes);
        }

        /// <summary>
        /// Walks the frame's elements in order and writes each gain iRep times back to back, so all
        /// planes of one pixel share a value. With max 4000, a pixel of 2000 gets 2.0 and a pixel
        /// of 0 gets 1.0. The write index ends at width × height × frame planes × iRep, which
        /// equals the array length only when the frame passed in has one plane.
        /// </summary>
        unsafe void CalculateAdjustment16(ICapturedFrame frame, int iRep)
        {
            unsafe
            {
                var pelCount = frame.Info.Width * frame.Info.Height * frame.Info.ColorPlanes;
                using (var bufferLease = frame.GetBufferLease())
                {
                    ushort* psrc = (ushort*)bufferLease.Buffer.ToPointer();

                    // determine max pixel value here so we can do scaling.
                    var max = MaxOfFrame(frame);
                    psrc = (ushort*)bufferLease.Buffer.ToPointer();
                    var ix = 0;
                    for (int iBase = 0; iBase < pelCount; iBase++)
                    {
                        for (int i = 0; i < iRep; ++i)
                        {
                            _adjustment[ix++] = psrc[iBase] != 0 ? max * 1.0f / psrc[iBase] : 1.0f;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Builds a histogram per channel, drops channels whose histograms are all zero and returns
        /// the smallest significant maximum among the rest. If every histogram is empty, Min throws
        /// InvalidOperationException.
        /// </summary>
        private static int MaxOfFrame(ICapturedFrame frame)
        {
            return new HistogramCalculator().Calculate(frame, true).Values
                .Where(x => x.Any(y => y != 0))
                .ToList()
                .Min(CalcSignificantMax);
        }

        /// <summary>
        /// Scans bins from the top. It first skips length/255 bins, then keeps skipping while the
        /// running count of skipped pixels fits in one hundred-thousandth of the total. For 256
        /// bins and 1,000,000 pixels the budget is 10: bin 255 is skipped, bins 254 (0 pixels) and
        /// 253 (5 pixels) fit, but bin 252 (20 pixels) does not, so lowerBound is 3 and the result
        /// is 253.
        /// </summary>
        private static int CalcSignificantMax(int[] l)
        {
            var pixelCount = l.Sum();
            var allowed = pixelCount /100000;
            int iFirstSignificantPixel = l.Length / 255;
            // The lambda decrements allowed as a side effect, so the sequence is enumerated once,
            // by Count.
            var lowerBound = Enumerable.Reverse(l).Skip(iFirstSignificantPixel).TakeWhile(x => (allowed -= x) >= 0).Count() + iFirstSignificantPixel;
            // Math.Max keeps the result at most length − 1 even when no bin is skipped.
            return l.Length - Math.Max(lowerBound, 1);
        }

        /// <summary>
        /// Applies the same gain rule as the 16-bit path, reading one byte per element.
        /// </summary>
        unsafe void CalculateAdjustment8(ICapturedFrame frame, int iRep)
        {
            unsafe
            {
                var pelCount = frame.Info.Width * frame.Info.Height * frame.Info.ColorPlanes;
                using (var bufferLease = frame.GetBufferLease())
                {
                    byte* psrc = (byte*)bufferLease.Buffer.ToPointer();

                    // determine max pixel value here so we can do scaling.
                    var max = MaxOfFrame(frame);
                    psrc = (byte*)bufferLease.Buffer.ToPointer();
                    var ix = 0;
                    for (int iBase = 0; iBase < pelCount; iBase++)
                    {
                        for (int i = 0; i < iRep; ++i)
                        {
                            _adjustment[ix++] = psrc[iBase] != 0 ? max * 1.0f / psrc[iBase] : 1.0f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a cropped copy. The new FrameInfo has the rectangle's size and the source layout,
        /// and each source row inside the rectangle is copied into consecutive destination rows.
        /// With source width 100, one plane and a rectangle at (10, 20) of width 30, row 20 copies
        /// 30 gains from index 2010 to index 0. The offset field is not set here, so the copy's
        /// offset is zero.
        /// </summary>
        private FlatFrame(float[] sourceFrame, FrameInfo info, Rectangle rectangle)
        {
            _info = new FrameInfo(rectangle.Width, rectangle.Height, info.ColourSpaceId, info.ColorPlanes, info.BitDepth, info.BytesPerPixel, info.EffectiveBitDepth, info.IsPacked,
                info.CameraName, info.ColourSpaceName);
            var colorPlanes = _info.ColorPlanes;
            var pelCount = _info.Width * _info.Height * colorPlanes;
            _adjustment = new float[pelCount];
            for (int y = rectangle.Top; y < rectangle.Bottom; y++)
            {
                var fs = (y * info.Width + rectangle.X) * info.ColorPlanes;
                var fd = ((y - rectangle.Top) * rectangle.Width) * info.ColorPlanes;
                var numToCopy = rectangle.Width * info.ColorPlanes;
                Array.Copy(sourceFrame, fs, _adjustment, fd, numToCopy);
            }
        }

        /// <summary>
        /// Marks the frame as flat-corrected, then requires its element count to equal the gain
        /// array's length. The fixed block pins the array so its address stays valid during the
        /// native call. The offset is scaled to the pixel range: by 256 for bytes and by 2^BitDepth
        /// for 16-bit elements, so 0.01 on a 12-bit frame becomes 40.96. Any other element size
        /// throws NotImplementedException.
        /// </summary>
        public void ApplyTo(ICapturedFrame frame)
        {
            frame.SetFlag(FrameFlags.FlatCorrected);
            var pelCount = frame.Info.Width * frame.Info.Height * frame.Info.ColorPlanes;
            if (pelCount != _adjustment.Length)
                throw new InvalidOperationException($"Frame has {pelCount} PELs, but the flat frame array has {_adjustment.Length} - not good. {frame.Info}");

            using (var buf = frame.GetBufferLease())
            {

                unsafe
                {
                    fixed (float* pAdjustment = _adjustment)
                    {
                        var ptrAdjustment = new IntPtr(pAdjustment);
                        switch (frame.Info.BytesPerPixelElement)
                        {
                            case 1:
                                if (_fractionalOffset > 0 && !frame.DarkSubtracted)
                                    ApplyFlatFrame8SIMDOffset(buf.Buffer, ptrAdjustment, pelCount,
                                        _fractionalOffset * 256);
                                else
                                    ApplyFlatFrame8SIMD(buf.Buffer, ptrAdjustment, pelCount);
                                break;
                            case 2:
                                if (_fractionalOffset > 0 && !frame.DarkSubtracted)
                                    ApplyFlatFrame16SIMDOffset(buf.Buffer, ptrAdjustment, pelCount,
                                        (float) (_fractionalOffset * Math.Pow(2, frame.Info.BitDepth)));
                                else
                                    ApplyFlatFrame16SIMD(buf.Buffer, ptrAdjustment, pelCount);
                                break;
                            default: throw new NotImplementedException();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Signed variant for 2-byte elements only. The offset is scaled by 2^(BitDepth − 1), so
        /// 0.01 on a 16-bit frame becomes 327.68.
        /// </summary>
        public void ApplyToSigned(ICapturedFrame frame)
        {
            frame.SetFlag(FrameFlags.FlatCorrected);
            var pelCount = frame.Info.Width * frame.Info.Height * frame.Info.ColorPlanes;
            if (pelCount != _adjustment.Length)
                throw new InvalidOperationException($"Frame has {pelCount} PELs, but the flat frame array has {_adjustment.Length} - not good. {frame.Info}");

            using (var buf = frame.GetBufferLease())
            {
                unsafe
                {
                    fixed (float* pAdjustment = _adjustment)
                    {
                        var ptrAdjustment = new IntPtr(pAdjustment);
                        if (frame.Info.BytesPerPixelElement == 2)
                        {
                            if (_fractionalOffset > 0 && !frame.DarkSubtracted)
                                ApplyFlatFrameSigned16SIMDOffset(buf.Buffer, ptrAdjustment, pelCount,
                                    (float) (_fractionalOffset * Math.Pow(2, frame.Info.BitDepth - 1)));
                            else
                                ApplyFlatFrameSigned16SIMD(buf.Buffer, ptrAdjustment, pelCount);
                        }
                        else throw new NotImplementedException();
                    }
                }
            }
        }

        public bool CompatibleWith(ICapturedFrame frame)
        {
            // Requires equal width, height and plane count, not just an equal product.
            return _info != null && frame.Info.SamePelCountAs(_info);
        }

        /// <summary>
        /// Compares only the total element count, so a 200×100 gain table matches a 100×200 size
        /// with the same plane count.
        /// </summary>
        public bool CompatibleWith(Size sz, int colorPlanes)
        {
            if (_info != null)
                return _info.Size.Width * _info.Size.Height * _info.ColorPlanes == sz.Width * sz.Height * colorPlanes;
            return false;

        }

        /// <summary>
        /// Replaces each gain g with 1/(g + 0.01). The added 0.01 keeps a zero gain finite, and a
        /// gain of 1.0 becomes about 0.990, so inverting twice does not restore the original
        /// values.
        /// </summary>
        public void Invert()
        {
            for (int i = 0; i < _adjustment.Length; i++)
            {
                _adjustment[i] = 1.0f / (_adjustment[i] + 0.01f);
            }
        }

        /// <summary>
        /// Returns a new instance holding its own array with the gains inside the rectangle; this
        /// instance is left unchanged.
        /// </summary>
        public FlatFrame CutROI(Rectangle rectangle)
        {
            return new FlatFrame(_adjustment, _info, rectangle);
        }
    }
}
