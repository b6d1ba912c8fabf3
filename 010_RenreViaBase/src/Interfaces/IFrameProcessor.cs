using System;

namespace RenreVia.Base.Interfaces
{
    /// <summary>
    /// Takes over each frame before preview. ProcessFrame owns the frame it is given and returns
    /// the frame to show (which may be a new one); ReGetFrame returns the last result again, with
    /// a reference for the caller, or null.
    /// </summary>
    public interface IFrameProcessor
    {
        ICapturedFrame ProcessFrame(ICapturedFrame frame);
        ICapturedFrame ReGetFrame(bool withStars);

        /// <summary>
        /// Raised when the processor has a new image to show without a new frame arriving.
        /// </summary>
        event EventHandler<EventArgs> ImageUpdateRequest;
    }
}
