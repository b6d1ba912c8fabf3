using System;
using RenreVia.Base;
using AlvaRa.ASISDK;

namespace RenreVia.Cameras.ASI
{
    /// <summary>
    /// Holds all "pending" frames that need to be served.
    /// Removes stale frames depending on the set video mode.
    /// 
    /// In video mode it should always keep one frame pending.
    /// </summary>
    internal class FrameFilterQueue : IDisposable
    {
        private BufferFrame _pendingFrame;

        public bool VideoMode { get; set; }

        public BufferFrame ProcessFrame(BufferFrame newFrame, bool droppedMoreFrames)
        {
            // Outside video mode frames pass straight through and any frame still held from video
            // mode is released.
            if (VideoMode == false)
            {
                DropPendingFrame();
                return newFrame;
            }

            // The first video frame is only held, so nothing is served until a second frame
            // arrives.
            if (_pendingFrame == null)
            {
                _pendingFrame = newFrame;
                return null;
            }

            // When more frames were dropped the held frame is released and the new one is dropped
            // too, leaving the queue empty.
            if (droppedMoreFrames)
            {
                // Stale image.
                DropPendingFrame();
                newFrame?.Release();
                return null;
            }

            // Serves the previous frame and keeps the newest, so output is always one frame
            // behind.
            var oldFrame = _pendingFrame;
            _pendingFrame = newFrame;
            return oldFrame;
        }

        public void Dispose()
        {
            DropPendingFrame();
        }

        private void DropPendingFrame()
        {
            _pendingFrame?.Release();
            _pendingFrame = null;
        }
    }
}
