/*
 * Debayers a captured frame through the frame's own Debayer method. The overload is chosen by the
 * runtime type of the target's raw buffer: another captured frame or a locked BitmapData. Any
 * other buffer type throws. Border fixing is overridden to do nothing, so the base class's edge
 * row and column copying never runs after it.
 */
using System;
using System.Drawing.Imaging;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    internal class OpenCVDebayer8 : RGBDeBayerBase
    {
        public OpenCVDebayer8(ICapturedFrame frame, IDebayerTarget target) : base(frame, target)
        {
        }

        protected override void ExecuteImpl(IBufferAccessLease bufferAccessLease, ITargetBuffer target)
        {
            switch (target.RawBuffer)
            {
                case ICapturedFrame targetFrame:
                    Frame.Debayer(targetFrame);
                    return;
                case BitmapData targetBd:
                    Frame.Debayer(targetBd);
                    return;
                default:
                    throw new NotImplementedException($"No idea how to debayer into {target.RawBuffer} using OpenCV");
            }
        }

        protected override void FixBorders(ITargetBuffer target)
        {
            // noop
        }
    }
}
