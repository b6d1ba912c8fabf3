/*
 * Holds one process-wide flag that any code can read or set.
 */
namespace RenreVia.Base
{
    public static class LiveStackFrameStatus
    {
        public static bool LiveStackProcessingFrame { get; set; }
    }
}
