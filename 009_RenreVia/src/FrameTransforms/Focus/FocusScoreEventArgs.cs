/*
 * Event data holding a focus score, an optional message and a focus value, timestamped in UTC when
 * created.
 */
using System;

namespace RenreVia.FrameTransforms.Focus
{
    public class FocusScoreEventArgs: EventArgs
    {
        public double Value;
        public string Message;
        public int? FocusValue;
        public DateTime Time = DateTime.UtcNow;
    }
}
