/*
 * Holds the capture limit settings: a limit kind with its value, a sequence count and interval,
 * and a flag that suppresses the completion notice.
 */
namespace RenreVia.UI
{
    public class CaptureLimitConfiguration
    {
        public CaptureLimitType CaptureLimitType { get; set; }
        public int CaptureLimitValue { get; set; }
        public int CaptureSequenceCount { get; set; }
        public int CaptureSequenceInterval { get; set; }
        public bool SuppressCompletionNotification { get; set; }

        public override string ToString()
        {
            return string.Format("LimitType = {0}, LimitValue = {1}, SequenceCount = {2}, SequenceInterval = {3}",
                CaptureLimitType.ToString(), CaptureLimitValue, CaptureSequenceCount, CaptureSequenceInterval);
        }

        /// <summary>
        /// Only the limit type, value and sequence count are cleared; the interval and the
        /// notification flag keep their values.
        /// </summary>
        internal void Reset()
        {
            CaptureLimitType = CaptureLimitType.Unlimited;
            CaptureLimitValue = 0;
            CaptureSequenceCount = 0;
        }
    }
}
