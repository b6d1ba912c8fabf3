/*
 * Declares the contract a capture device offers: read-only capability and state flags, a settable
 * Paused flag and capture limit configuration, and commands to start, stop, restart or toggle
 * preview and to prepare, run, cancel or stop capture or take one frame. It also reports progress,
 * the captured frame count and device status. As an interface it enforces no order of these calls;
 * each implementation sets its own.
 */
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.UI;
using System.Windows;
using System.Windows.Forms;

namespace RenreVia.Models
{
    internal interface ICamera
    {
        string CaptureProviderDescription { get; }

        string DeviceName { get; }

        bool Capturing { get; }

        bool CanCapture { get; }

        bool CanPause { get; }

        bool Paused { get; set; }

        bool IsPreviewing { get; }

        bool CanStillCapture { get; }

        bool CanDoFrameTransform { get; }

        string VideoDeviceId { get; }

        bool CanCountFrames { get; }

        int CapturedFrameCount { get; }

        CaptureControl CaptureControl { get; }

        CaptureLimitConfiguration CaptureConfig { get; set; }

        void RestartPreview();

        void CancelCapture();

        DeviceStatus GetStatus(bool allStats);

        void StartPreview();

        void StopCapture();

        bool PrepareToCapture();

        bool CaptureSingleFrame();

        void RunCapture();

        void StopPreview();

        CaptureProgressInfo GetProgressInfo();

        bool MoreInSequence();

        void TogglePreview();
    }
}
