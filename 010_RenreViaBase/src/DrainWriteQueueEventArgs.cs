using System;

namespace RenreVia.Base
{
    /// <summary>
    /// Raised when capture has stopped but frames are still queued for writing. CancelFunc stops
    /// the writing and drops the rest.
    /// </summary>
    public class DrainWriteQueueEventArgs : EventArgs
    {
        public int FramesToWrite { get; set; }
        public Action CancelFunc { get; set; }
    }
}
