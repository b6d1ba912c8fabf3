/*
 * Event data that carries one captured frame buffer to event handlers.
 */
using System;

namespace RenreVia.Base
{
    public class FrameCapturedEventArgs : EventArgs
    {
        public BufferFrame Frame { get; set; }
    }
}
