using System;
using System.Collections.Generic;
using System.Linq;
using AForge.Math;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.ImageProcessing;

namespace RenreVia.FrameTransforms.LiveStacking
{
    /// <summary>
    /// Sums frames of one size and format, sample by sample, into 32-bit totals. With alignment
    /// the first frame's stars are the reference and each later frame is moved onto them (004's
    /// star Aligner) before it is added; the stack can be read back as totals (32 bits) or as the
    /// mean in 8 or 16 bits.
    /// </summary>
    public abstract class LiveStackProcessorBase
    {
        private readonly uint[] _sum;
        private List<StarInfo> _referenceStars;
        private Aligner _aligner;

        protected LiveStackProcessorBase(int width, int height, int colorPlanes, int bitDepth, ColourSpaceId colourSpaceId)
        {
            Width = width;
            Height = height;
            ColorPlanes = colorPlanes;
            BitDepth = bitDepth;
            ColourSpaceId = colourSpaceId;
            _sum = new uint[width * height * colorPlanes];
        }

        public int Width { get; }
        public int Height { get; }
        public int ColorPlanes { get; }
        public int BitDepth { get; }
        public ColourSpaceId ColourSpaceId { get; }

        public int StackedFrames { get; private set; }

        public int RejectedFrames { get; private set; }

        /// <summary>
        /// Each stored sample is the frame's sample times this, so that 8-bit stacks keep
        /// sub-level precision.
        /// </summary>
        protected abstract uint SampleScale { get; }

        /// <summary>
        /// Reads sample i (plane-interleaved) of the frame's buffer.
        /// </summary>
        protected abstract unsafe uint ReadSample(IntPtr buffer, int index);

        /// <summary>
        /// Adds a frame to the stack; false when it was dropped (wrong size, or not alignable with
        /// Filter set). starDetector (null: stars are not looked for) and blurSigma serve alignment.
        /// </summary>
        public bool Process(ICapturedFrame frame, StackingParameters parameters, float blurSigma, IStarDetector starDetector)
        {
            var info = frame.Info;
            if (info.Width != Width || info.Height != Height || info.ColorPlanes != ColorPlanes)
            {
                RejectedFrames++;
                return false;
            }

            Matrix3x3? toStack = null;
            if (parameters.Align && starDetector != null)
            {
                toStack = FindAlignment(frame, parameters.Blur ? blurSigma : 0, starDetector);
                if (toStack == null && parameters.Filter && StackedFrames > 0)
                {
                    RejectedFrames++;
                    return false;
                }
            }

            using (frame.GetBufferLease())
                Accumulate(frame.Buffer, toStack?.Inverse());
            StackedFrames++;
            return true;
        }

        private Matrix3x3? FindAlignment(ICapturedFrame frame, float blurSigma, IStarDetector starDetector)
        {
            var detector = starDetector.Clone();
            detector.BlurSigma = blurSigma;
            List<StarInfo> stars;
            using (var bmp = frame.GetDrawableBitmap())
                stars = detector.Detect(bmp.GetBitmap()).OrderByDescending(s => s.Max).ToList();

            if (_referenceStars == null)
            {
                // The first frame with stars is the reference: it is stacked where it is.
                if (stars.Count < 3)
                    return null;
                _referenceStars = stars;
                _aligner = new Aligner(_referenceStars, detector, false);
                return Matrix3x3.Identity;
            }
            if (stars.Count < 3)
                return null;
            var triangles = new TriangleProvider<StarInfo>(stars.Take(_aligner.StarCountForAlignment)).GetTriangles(0).ToList();
            return _aligner.GetAlignmentMatrix(triangles);
        }

        private void Accumulate(IntPtr buffer, Matrix3x3? stackToFrame)
        {
            var scale = SampleScale;
            for (var y = 0; y < Height; y++)
            {
                for (var x = 0; x < Width; x++)
                {
                    int sx = x, sy = y;
                    if (stackToFrame.HasValue)
                    {
                        // Nearest source pixel of this stack pixel; outside the frame adds nothing.
                        var v = stackToFrame.Value * new Vector3(x, y, 1);
                        sx = (int)Math.Round(v.X);
                        sy = (int)Math.Round(v.Y);
                        if (sx < 0 || sy < 0 || sx >= Width || sy >= Height)
                            continue;
                    }
                    var dst = (y * Width + x) * ColorPlanes;
                    var src = (sy * Width + sx) * ColorPlanes;
                    for (var p = 0; p < ColorPlanes; p++)
                        _sum[dst + p] += ReadSample(buffer, src + p) * scale;
                }
            }
        }

        /// <summary>
        /// The stack as a new frame (one reference, the caller's): bitDepth 32 gives the scaled
        /// totals as one uint per sample; 8 or 16 give the mean of the stacked frames.
        /// </summary>
        public unsafe BufferFrame GetStackAsFrame(int bitDepth)
        {
            var bytesPerSample = bitDepth == 32 ? 4 : bitDepth > 8 ? 2 : 1;
            var effective = bitDepth == 32 ? 32 : Math.Min(bitDepth, bytesPerSample == 2 ? BitDepth : 8);
            var frame = new BufferFrame(Width, Height,
                new ColourSpaceInfo(ColourSpaceId, ColorPlanes, bitDepth, effective, bytesPerSample * ColorPlanes, false));
            var divisor = (double)Math.Max(1, StackedFrames) * SampleScale;
            // 8-bit output keeps the top 8 of the frames' BitDepth bits.
            var toEightBits = 1 << Math.Max(0, BitDepth - 8);
            using (frame.GetBufferLease())
            {
                var buffer = frame.Buffer;
                for (var i = 0; i < _sum.Length; i++)
                {
                    switch (bytesPerSample)
                    {
                        case 4:
                            ((uint*)buffer)[i] = _sum[i];
                            break;
                        case 2:
                            ((ushort*)buffer)[i] = (ushort)Math.Min(ushort.MaxValue, Math.Round(_sum[i] / divisor));
                            break;
                        default:
                            var mean = Math.Round(_sum[i] / divisor);
                            ((byte*)buffer)[i] = (byte)Math.Min(255, mean / toEightBits);
                            break;
                    }
                }
            }
            return frame;
        }

        public void Reset()
        {
            Array.Clear(_sum, 0, _sum.Length);
            StackedFrames = 0;
            RejectedFrames = 0;
            _referenceStars = null;
            _aligner = null;
        }
    }
}
