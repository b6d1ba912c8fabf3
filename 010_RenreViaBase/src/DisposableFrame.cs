/*
 * Gives a frame one owner that a using block can release. The wrapper holds one reference, passes
 * every frame member through to the wrapped frame, and on Dispose gives that reference back and
 * stops passing calls on. The frame is either one the caller already holds, whose reference the
 * wrapper then owns, or a BufferFrame built over memory the caller provides. After Dispose every
 * member throws ObjectDisposedException.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    /// <summary>
    /// Holds one reference on a frame for a using block: it takes over the reference the caller
    /// passes in (or creates the frame) and releases it on Dispose. All frame members pass through
    /// to the frame.
    /// </summary>
    public sealed class DisposableFrame : ICapturedFrame, IDisposable
    {
        /// <summary>
        /// Becomes null only in Dispose; GetImpl treats null as the disposed state.
        /// </summary>
        private ICapturedFrame _frame;

        /// <summary>
        /// The caller must not release the reference it passes in, because Dispose releases it
        /// once.
        /// </summary>
        public DisposableFrame(ICapturedFrame frame)
        {
            _frame = frame ?? throw new ArgumentNullException(nameof(frame));
        }

        /// <summary>
        /// Wraps memory the caller owns; it must stay valid until Dispose.
        /// </summary>
        public DisposableFrame(FrameInfo info, IntPtr buffer, uint bufferSize)
            : this(new BufferFrame(info, buffer, bufferSize))
        {
        }

        /// <summary>
        /// Every member passes through here, so use after Dispose fails with
        /// ObjectDisposedException instead of a NullReferenceException.
        /// </summary>
        public ICapturedFrame GetImpl() => _frame ?? throw new ObjectDisposedException(nameof(DisposableFrame));

        public void Dispose()
        {
            // The field is cleared before Release, so a second Dispose finds null and does
            // nothing; the reference is not given back twice, even if Release throws.
            var frame = _frame;
            _frame = null;
            frame?.Release();
        }

        public FrameInfo Info => GetImpl().Info;
        public IntPtr Buffer => GetImpl().Buffer;
        public uint BufferSize => GetImpl().BufferSize;
        public IBufferAccessLease GetBufferLease() => GetImpl().GetBufferLease();
        /// <summary>
        /// AddRef and Release change the wrapped frame's count directly and are separate from the
        /// reference that Dispose releases, so each AddRef made through the wrapper needs its own
        /// Release.
        /// </summary>
        public void AddRef() => GetImpl().AddRef();
        public void Release() => GetImpl().Release();
        public void CheckValid() => GetImpl().CheckValid();
        public void IgnoreDestructorCleanup() => GetImpl().IgnoreDestructorCleanup();
        public FrameFlags Flags => GetImpl().Flags;
        public void SetFlag(FrameFlags flag) => GetImpl().SetFlag(flag);
        public bool DarkSubtracted => GetImpl().DarkSubtracted;
        public bool Debayer => GetImpl().Debayer;
        public void SetDebayer(bool debayer, ColourSpaceId? forcedColourSpace = null) => GetImpl().SetDebayer(debayer, forcedColourSpace);

        public FilterState FilterState
        {
            get => GetImpl().FilterState;
            set => GetImpl().FilterState = value;
        }

        public string FrameSettings
        {
            get => GetImpl().FrameSettings;
            set => GetImpl().FrameSettings = value;
        }

        /// <summary>
        /// The frames returned from here on are new objects, and this wrapper's Dispose does not
        /// cover them.
        /// </summary>
        public BufferFrame Clone() => GetImpl().Clone();
        public BufferFrame CutROI(Rectangle roi) => GetImpl().CutROI(roi);
        public ICapturedFrame ChangeBitDepth(int bitDepth) => GetImpl().ChangeBitDepth(bitDepth);
        public ICapturedFrame ChangeColorPlaneCount(int colorPlanes) => GetImpl().ChangeColorPlaneCount(colorPlanes);
        public BufferFrame DebayerFrame(bool eightBit = false) => GetImpl().DebayerFrame(eightBit);
        public BufferFrame DisplayTransform(ILevelStretch levelStretch) => GetImpl().DisplayTransform(levelStretch);
        public void FlipVertical() => GetImpl().FlipVertical();
        public PixelFormat GetDisplayPixelFormat() => GetImpl().GetDisplayPixelFormat();
        public Bitmap GetFrameBitmap() => GetImpl().GetFrameBitmap();
        public void UpdateBitmap(Bitmap bitmap) => GetImpl().UpdateBitmap(bitmap);
        public DrawableBitmap GetDrawableBitmap() => GetImpl().GetDrawableBitmap();
        public byte[] ToBytes() => GetImpl().ToBytes();
        public ushort[] ToUshorts() => GetImpl().ToUshorts();
        public PixelValue GetPixelValue(int x, int y) => GetImpl().GetPixelValue(x, y);
    }
}
