/*
 * Reports exposure progress for display, both as a percentage and as elapsed/remaining text.
 */
using System;

namespace RenreVia.Base
{
    public class FrameProgress
    {
        public double ExposureTimeSeconds { get; set; }

        public double ExposureElapsedSeconds { get; set; }

        /// <summary>
        /// Values are capped at 100. An exposure time of zero with zero elapsed reports 100.
        /// </summary>
        public int PercentComplete => ExposureElapsedSeconds >= ExposureTimeSeconds ? 100 : (int) (100 * ExposureElapsedSeconds / ExposureTimeSeconds);

        /// <summary>
        /// Exposures of 10 s or more print mm:ss, so 75 s of 120 shows as "01:15/00:45". Shorter
        /// ones print seconds to one decimal, such as "2.0/3.0" for 2 s of 5.
        /// </summary>
        public string ProgressText
        {
            get
            {
                if (ExposureTimeSeconds >= 10)
                {
                    return FormatSeconds(ExposureElapsedSeconds) + "/" + FormatSeconds(ExposureTimeSeconds - ExposureElapsedSeconds);
                }
                else
                {
                    return FormatFractionalSeconds(ExposureElapsedSeconds) + "/" + FormatFractionalSeconds(ExposureTimeSeconds - ExposureElapsedSeconds);
                }
            }
        }

        private static string FormatFractionalSeconds(double timeSpanSeconds)
        {
            return timeSpanSeconds.ToString("F1");
        }

        private static string FormatSeconds(double timeSpanSeconds)
        {
            // Custom TimeSpan formats drop the sign, so a negative remainder gets its "-" added by
            // hand. Minutes above 59 wrap because hours are not shown.
            var ts = new TimeSpan(0, 0, (int)Math.Round(timeSpanSeconds, 0));
            return (ts.TotalSeconds < 0 ? "-" : "") + ts.ToString(@"mm\:ss");
        }

        public TimeSpan LastFrameTime { get; set; }
    }
}
