/*
 * Holds one counted reference to a captured frame and gives it up on Dispose. The public
 * constructors add a reference, while Attach takes over a reference the caller already holds, so
 * Dispose releases it without a matching AddRef here.
 */
using System;

namespace RenreVia.Base
{
    public sealed class FrameReference : IDisposable
    {
        public ICapturedFrame Frame { get; }

        public FrameReference(DisposableFrame frame) : this(frame.GetImpl(), true)
        {
        }
        public FrameReference(ICapturedFrame frame) : this(frame, true)
        {
        }
        private FrameReference(ICapturedFrame frame, bool addRef)
        {
            Frame = frame;
            if (addRef)
                Frame.AddRef();
        }

        public static FrameReference Attach(ICapturedFrame frame)
        {
            return new FrameReference(frame, false);
        }

        public void Dispose()
        {
            Frame.Release();
        }
    }
}
