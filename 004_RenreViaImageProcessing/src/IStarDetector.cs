using System.Collections.Generic;
using System.Drawing;

namespace RenreVia.ImageProcessing
{
    /// <summary>
    /// Settings-driven star finder. The ranges below are stated limits that callers should stay
    /// within.
    /// </summary>
    public interface IStarDetector
    {        
        /// <summary>
        /// Runs detection on the image using the current settings. At most MaxCount stars are
        /// intended, each between MinSize and MaxSize pixels.
        /// </summary>
        IEnumerable<StarInfo> Detect(Bitmap image);

        /// <summary>
        /// Gamma value, between 0 and 5 to control gamma exposure adjustment of the image
        /// </summary>
        float Gamma { get; set; }
        /// <summary>
        /// Threshold value, between 0 and 255
        /// </summary>
        int Threshold { get; set; }
        /// <summary>
        /// Digital gain to apply, between 0 and 3 (although this can produce some strange results!)
        /// </summary>
        float DigitalGain { get; set; }
        /// <summary>
        /// Minimum size, in pixels that a detected star can be
        /// </summary>
        int MinSize { get; set; }
        /// <summary>
        /// Maximum size, in pixels that a detected star can be
        /// </summary>
        int MaxSize { get; set; }
        /// <summary>
        /// Maximum number of stars to detect (for a very faint star field this is useful)
        /// </summary>
        int MaxCount { get; set; }
        /// <summary>
        /// Sigma of blurring to apply to image - set to 0 to disable
        /// </summary>
        float BlurSigma { get; set; }

        /// <summary>
        /// Create a clone of this star detector
        /// </summary>
        /// <returns>A new star detector with all the same settings as this one.</returns>
        IStarDetector Clone();
    }
}
