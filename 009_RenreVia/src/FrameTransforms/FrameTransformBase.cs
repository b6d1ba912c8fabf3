/*
 * Adapts in-place buffer transforms to IFrameTransform. The public TransformFrame takes a lease on
 * the frame's buffer, passes the raw pointer and frame geometry to the abstract overload, and
 * reports success. Subclasses supply the pixel work and the capability flags, and the object
 * serves as its own capabilities.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.Interfaces;

namespace RenreVia.FrameTransforms
{
    /// <summary>
    /// Joins the program's in-place buffer transforms to RenreVia.Base's IFrameTransform: the
    /// frame's buffer is leased and handed on as pointer, length, size and pixel size, rows top
    /// first.
    /// </summary>
    public abstract class FrameTransformBase : IFrameTransform, IFrameTransformCapabilities
    {
        public bool TransformFrame(ICapturedFrame frame)
        {
            var info = frame.Info;
            // The lease keeps the buffer pointer valid only inside this using block, so the
            // subclass must not keep pBuffer after it returns.
            using (frame.GetBufferLease())
                TransformFrame(info, frame.Buffer, (int)frame.BufferSize, info.Width, info.Height, info.BytesPerPixel, false);
            // The result is true whatever the subclass did.
            return true;
        }

        public abstract void TransformFrame(FrameInfo frameInfo, IntPtr pBuffer, int bufferLen,
            int width, int height, int bytesPerPixel, bool upsideDown);

        public abstract bool SupportsPixelFormat(PixelFormat pixelFormat);

        public abstract void SetROIRect(Rectangle value);

        /// <summary>
        /// The explicit interface version tells the caller whether the rectangle is used by
        /// returning SupportsROI.
        /// </summary>
        bool IWithROIRect.SetROIRect(Rectangle value)
        {
            SetROIRect(value);
            return SupportsROI;
        }

        public abstract bool SupportsROI { get; }
        public abstract bool RequiresROI { get; }
        public abstract bool AltersImage { get; }
        public abstract bool IsEndOfChainTransform { get; }
        public abstract bool IsFocusScore { get; }
        public abstract void SetActive(bool isActive);

        public virtual bool WantsFrame => true;
        public virtual UserControl GetControl() => null;
        public virtual string Status => null;
        /// <summary>
        /// Capabilities is the object itself, so the capability members below answer the capability
        /// queries.
        /// </summary>
        public IFrameTransformCapabilities Capabilities => this;
        public virtual bool AcceptsRawFrame() => false;
        public virtual bool RequiresLiveMode => false;
        public virtual string Name => GetType().Name;
    }
}
