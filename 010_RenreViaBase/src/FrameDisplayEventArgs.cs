using System;

namespace RenreVia.Base
{
    /// <summary>
    /// The frame about to be shown. It is valid only for the duration of the event.
    /// </summary>
    public class FrameDisplayEventArgs : EventArgs
    {
        public FrameDisplayEventArgs(ICapturedFrame frame)
        {
            Frame = frame;
        }

        public ICapturedFrame Frame { get; }
    }
}
