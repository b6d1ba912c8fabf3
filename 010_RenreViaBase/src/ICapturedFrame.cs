using System;
using System.Drawing;
using System.Drawing.Imaging;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    /// <summary>
    /// A reference-counted frame in unmanaged memory. Whoever creates a frame holds one reference;
    /// AddRef takes another and Release gives one back, and the memory is freed when the last
    /// reference goes. The buffer is reached through GetBufferLease, which keeps it in memory until
    /// the lease is disposed.
    /// </summary>
    public interface ICapturedFrame : IPixelValueProvider
    {
        FrameInfo Info { get; }

        /// <summary>
        /// The buffer's address, kept in memory from the first read until the frame is freed.
        /// </summary>
        IntPtr Buffer { get; }

        uint BufferSize { get; }

        IBufferAccessLease GetBufferLease();

        void AddRef();
        void Release();

        /// <summary>
        /// Throws if the frame has been freed.
        /// </summary>
        void CheckValid();

        /// <summary>
        /// After a failed write the buffer may still be in use elsewhere, so it is not freed when
        /// the last reference goes but left to the garbage collector.
        /// </summary>
        void IgnoreDestructorCleanup();

        FrameFlags Flags { get; }
        void SetFlag(FrameFlags flag);
        bool DarkSubtracted { get; }

        /// <summary>
        /// Whether the frame is to be shown (and histogrammed) debayered. Only raw frames are.
        /// </summary>
        bool Debayer { get; }
        void SetDebayer(bool debayer, ColourSpaceId? forcedColourSpace = null);

        FilterState FilterState { get; set; }

        /// <summary>
        /// The camera settings text in force when the frame was taken, if known.
        /// </summary>
        string FrameSettings { get; set; }

        /// <summary>
        /// The new frames below hold one reference, owned by the caller.
        /// </summary>
        BufferFrame Clone();
        BufferFrame CutROI(Rectangle roi);
        ICapturedFrame ChangeBitDepth(int bitDepth);
        ICapturedFrame ChangeColorPlaneCount(int colorPlanes);
        BufferFrame DebayerFrame(bool eightBit = false);
        BufferFrame DisplayTransform(ILevelStretch levelStretch);

        void FlipVertical();

        PixelFormat GetDisplayPixelFormat();
        Bitmap GetFrameBitmap();
        void UpdateBitmap(Bitmap bitmap);
        DrawableBitmap GetDrawableBitmap();

        byte[] ToBytes();
        ushort[] ToUshorts();
    }
}
