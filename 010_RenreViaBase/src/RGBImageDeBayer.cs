/*
 * Converts a Bayer-pattern captured frame into an RGB target buffer. IDebayerTarget hides where
 * the output goes: FrameDebayerTarget leases another frame's buffer while writing, and
 * BitmapDataDebayerTarget writes straight into BitmapData the caller already locked.
 * RGBDeBayerBase.Execute locks the target, leases the source, runs the subclass's ExecuteImpl and
 * releases the source. FixBorders then fills the outermost rows and columns by copying their inner
 * neighbours. CSharpDebayerBase is a managed interpolator: each pixel's position in the 2x2 Bayer
 * cell picks which neighbour average fills each colour channel, and interior rows run in parallel.
 */
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    public class FrameDebayerTarget : IDebayerTarget
    {
        private readonly ICapturedFrame _frame;
        public class FrameTargetBuffer : ITargetBuffer
        {
            private readonly ICapturedFrame _frame;
            private readonly IBufferAccessLease _lease;
            public FrameTargetBuffer(ICapturedFrame frame)
            {
                _frame = frame;
                // The lease taken here is released only in Dispose, which Execute calls after
                // FixBorders has also written through it.
                _lease = _frame.GetBufferLease();
            }

            public void Dispose()
            {
                _lease.Dispose();
            }

            public IntPtr Buffer => _lease.Buffer;
            /// <summary>
            /// Stride assumes rows packed with no padding. Example: 640 px at 4 bytes per pixel
            /// gives 2560.
            /// </summary>
            public int Stride => _frame.Info.Width * _frame.Info.BytesPerPixel;
            /// <summary>
            /// OpenCVDebayer8 switches on this object's type to pick its Debayer overload.
            /// </summary>
            public object RawBuffer => _frame;
        }

        public FrameDebayerTarget(ICapturedFrame frame)
        {
            _frame = frame;
        }

        public PixelFormat PixelFormat => _frame.Info.GetPixelFormat();

        public ITargetBuffer LockInMemory()
        {
            return new FrameTargetBuffer(_frame);
        }
    }
    public class BitmapDataDebayerTarget : IDebayerTarget
    {
        private readonly BitmapData _bd;
        public class ExistingBitmapDataTargetBuffer : ITargetBuffer
        {
            private readonly BitmapData _bd;
            public ExistingBitmapDataTargetBuffer(BitmapData bd)
            {
                _bd = bd;
            }

            /// <summary>
            /// The caller locked this BitmapData and keeps ownership of it, so disposing the
            /// wrapper releases nothing.
            /// </summary>
            public void Dispose()
            {
                // Noop
            }

            public IntPtr Buffer => _bd.Scan0;
            public int Stride => _bd.Stride;
            public object RawBuffer => _bd;
        }

        public BitmapDataDebayerTarget(BitmapData bd)
        {
            _bd = bd;
        }

        public PixelFormat PixelFormat => _bd.PixelFormat;

        public ITargetBuffer LockInMemory()
        {
            return new ExistingBitmapDataTargetBuffer(_bd);
        }
    }

    public abstract class RGBDeBayerBase
    {
        public ICapturedFrame Frame { get; }
        public PixelFormat TargetPixelFormat => _debayerTarget.PixelFormat;
        protected ColourSpaceId ColourSpaceId => Frame.Info.ColourSpaceId;
        protected int Height => Frame.Info.Height;
        protected int Width => Frame.Info.Width;
        private readonly IDebayerTarget _debayerTarget;

        protected RGBDeBayerBase(ICapturedFrame frame, IDebayerTarget target)
        {
            _debayerTarget = target;
            Frame = frame;
            // These four formats are the only targets any subclass accepts; subclasses may narrow
            // the set further.
            if (TargetPixelFormat != PixelFormat.Format32bppRgb &&
                TargetPixelFormat != PixelFormat.Format64bppArgb && 
                TargetPixelFormat != PixelFormat.Format48bppRgb &&
                TargetPixelFormat != PixelFormat.Format24bppRgb)
            {
                throw new ArgumentOutOfRangeException(nameof(target), "Only 24/32/48/64bpp RGB target bitmaps supported for Debayer");
            }
        }
        public void Execute()
        {
            using (var target = _debayerTarget.LockInMemory())
            {
                using (var lease = Frame.GetBufferLease())
                {
                    ExecuteImpl(lease, target);
                }
                // This runs after the source lease is released because it reads and writes only
                // the target.
                FixBorders(target);
            }
        }

        protected abstract void ExecuteImpl(IBufferAccessLease bufferAccessLease, ITargetBuffer target);

        /// <summary>
        /// ExecuteImpl leaves the edge pixels, which lack a neighbour on one side, to be filled by
        /// copying the next row or column inward. Frames need at least 2 rows and 2 columns.
        /// </summary>
        protected virtual void FixBorders(ITargetBuffer target)
        {
            int height = Height;
            int width = Width;
            int stride = target.Stride;
            // Clone row 1 to row 0 and row Height - 2 to Height - 1
            NativeMethods.RtlMoveMemory(target.Buffer, target.Buffer + stride, (uint) stride, (uint) stride);
            NativeMethods.RtlMoveMemory(target.Buffer + (stride * (height - 1)), target.Buffer + (stride * (height - 2)), (uint) stride, (uint) stride);
            // on each row, clone col 1 to col 0 and col Width - 2 to col Width - 1
            int bytesPerPix = stride / width;
            for (int row = 0; row < height; row++)
            {
                var rowPtr = target.Buffer + (stride * row);
                NativeMethods.RtlMoveMemory(rowPtr, rowPtr + bytesPerPix, (uint)bytesPerPix, (uint)bytesPerPix);
                NativeMethods.RtlMoveMemory(rowPtr + ((width - 1) * bytesPerPix), rowPtr + ((width - 2) * bytesPerPix), (uint)bytesPerPix, (uint)bytesPerPix);
            }
        }
    }

    /// <summary>
    /// Base for managed interpolators that work one row at a time through ProcessRow on a source
    /// pointer set by SetSourceData.
    /// </summary>
    public abstract unsafe class CSharpDebayerBase : RGBDeBayerBase
    {
        /// <summary>
        /// There are four rows, indexed by (y % 2) * 2 + (x % 2). Each row's three entries give
        /// red, green and blue in that order, because RGBDeBayer8 shifts each one into the next
        /// lower byte.
        /// </summary>
        protected MatrixIds[,] _matrices;
        protected ITargetBuffer _target;

        protected CSharpDebayerBase(ICapturedFrame frame, IDebayerTarget target) : base(frame, target)
        {
            // ProcessRow writes each pixel as one packed 4-byte value, so only 32bpp targets fit.
            if (TargetPixelFormat != PixelFormat.Format32bppRgb)
            {
                throw new ArgumentOutOfRangeException(nameof(target), "Only 32bpp RGB target bitmaps supported for this Debayer");
            }
            SetupMatrices();
        }

        protected override void ExecuteImpl(IBufferAccessLease bufferAccessLease, ITargetBuffer target)
        {
            // The target is stored in a field for ProcessRow, so one instance must not run two
            // Execute calls at once.
            _target = target;
            SetSourceData(bufferAccessLease.Buffer);
            // Rows 1 to Height - 2 are processed; e.g. Height 480 gives rows 1 to 478. The first
            // and last rows are left for FixBorders. Each row writes only its own target row, so
            // rows can run side by side.
            Parallel.ForEach(Enumerable.Range(1, Height - 2),
                new ParallelOptions() {MaxDegreeOfParallelism = 2},
                ProcessRow);
        }

        private void SetupMatrices()
        {
            // Example, RGGB: at an even row and column the pixel is red, so its red is the pixel
            // itself, green is the four-neighbour average and blue is the diagonal average.
            switch (ColourSpaceId)
            {
                case ColourSpaceId.Bayer_GRBG:
                    _matrices = new[,]
                    {{MatrixIds.H, MatrixIds.I, MatrixIds.V},
                        {MatrixIds.I, MatrixIds.P, MatrixIds.X},
                        {MatrixIds.X, MatrixIds.P, MatrixIds.I},
                        {MatrixIds.V, MatrixIds.I, MatrixIds.H}};
                    break;
                case ColourSpaceId.Bayer_RGGB:
                    _matrices = new[,]
                    {{MatrixIds.I, MatrixIds.P, MatrixIds.X},
                        {MatrixIds.H, MatrixIds.I, MatrixIds.V},
                        {MatrixIds.V, MatrixIds.I, MatrixIds.H},
                        {MatrixIds.X, MatrixIds.P, MatrixIds.I}};
                    break;
                case ColourSpaceId.Bayer_BGGR:
                    _matrices = new[,]
                    {{MatrixIds.X, MatrixIds.P, MatrixIds.I},
                        {MatrixIds.V, MatrixIds.I, MatrixIds.H},
                        {MatrixIds.H, MatrixIds.I, MatrixIds.V},
                        {MatrixIds.I, MatrixIds.P, MatrixIds.X}};
                    break;
                case ColourSpaceId.Bayer_GBRG:
                    _matrices = new[,]
                    {{MatrixIds.V, MatrixIds.I, MatrixIds.H},
                        {MatrixIds.X, MatrixIds.P, MatrixIds.I},
                        {MatrixIds.I, MatrixIds.P, MatrixIds.X},
                        {MatrixIds.H, MatrixIds.I, MatrixIds.V}};
                    break;
                default:
                    throw new NotImplementedException("Cannot debayer " + ColourSpaceId);
            }
        }

        protected abstract void SetSourceData(IntPtr buffer);
        protected abstract void ProcessRow(int y);

        protected enum MatrixIds
        {
            I = 0, H = 1, V = 2, X = 3, P = 4
        }
    }
}
