/*
 * Event data carrying a single Active flag.
 */
using System;

namespace RenreVia.FrameTransforms.Focus
{
    public class ActiveEventArgs : EventArgs
    {
        public bool Active { get; set; }
    }
}
