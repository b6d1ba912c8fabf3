/*
 * Implements ICamera with no device behind it. Each action method does nothing, the capture and
 * sequence queries return false, status is null, and progress is an empty CaptureProgressInfo.
 * Properties with private setters are never assigned, so they keep their defaults (null, false or
 * 0); callers can only change Paused and CaptureConfig.
 */
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Models;

namespace RenreVia.UI
{
    class NullCamera : ICamera
    {
        #region Implementation of ICamera

        public string CaptureProviderDescription { get; private set; }
        public string DeviceName { get; private set; }
        public bool Capturing { get; private set; }
        public bool CanCapture { get; private set; }
        public bool CanPause { get; private set; }
        public bool Paused { get; set; }
        public bool IsPreviewing { get; private set; }
        public bool CanStillCapture { get; private set; }
        public bool CanDoFrameTransform { get; private set; }
        public string VideoDeviceId { get; private set; }
        public bool CanCountFrames { get; private set; }
        public int CapturedFrameCount { get; private set; }
        public CaptureControl CaptureControl { get; private set; }

        public CaptureLimitConfiguration CaptureConfig
        {
            get;
            set;
        }

        public void RestartPreview()
        {
        }

        public void CancelCapture()
        {
        }

        /// <summary>
        /// Returns null rather than an empty status, so callers must check the result before using
        /// it.
        /// </summary>
        public DeviceStatus GetStatus(bool allStats)
        {
            return null;
        }

        public void StartPreview()
        {
        }

        public void StopCapture()
        {
        }

        /// <summary>
        /// Returning false reports that no capture could be prepared.
        /// </summary>
        public bool PrepareToCapture()
        {
            return false;
        }

        public bool CaptureSingleFrame()
        {
            return false;
        }

        public void RunCapture()
        {
        }

        public void StopPreview()
        {
        }

        /// <summary>
        /// Returns a new default instance on each call instead of null, so callers can read
        /// progress without a null check.
        /// </summary>
        public CaptureProgressInfo GetProgressInfo()
        {
            return new CaptureProgressInfo();
        }

        public bool MoreInSequence()
        {
            return false;
        }

        public void TogglePreview()
        {
        }

        #endregion
    }
}
