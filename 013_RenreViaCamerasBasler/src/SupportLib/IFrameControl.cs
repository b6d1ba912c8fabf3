using System;
using RenreVia.Base;

namespace RenreVia.Cameras.Basler.SupportLib
{
    public interface IFrameControl : IDisposable
    {
        /// <summary>
        ///     Get the Exposure (And Gain) to use when sending the next command.
        ///     This is not the exposure used for the last frame, as the control pipeline is 1+ frames behind.
        ///     Instead this is the exposure to use next time a command is sent.
        /// </summary>
        double GetExposureMS();

        FrameProgress GetFrameProgress();

        /// <summary>
        /// StopFrames and StartFrames set a flag only. A running exposure ends at the frame loop's
        /// next poll.
        /// </summary>
        void StopFrames();
        void StartFrames();

        void StartNewFrameNow();

        bool IsInManualMode();
    }
}
