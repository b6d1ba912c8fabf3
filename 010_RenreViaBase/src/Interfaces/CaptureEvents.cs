/*
 * Event kinds sent to capture listeners, covering preview, capture lifecycle, device changes and
 * UI updates; values count up from StartPreview as 0, so inserting a member shifts the number of
 * every later one.
 */
namespace RenreVia.Base.Interfaces
{
    public enum CaptureEvents
    {
        StartPreview,
        StopPreview,
        StartCapture,
        StopCapture,
        DeviceChanged,
        VideoResize,
        DeviceLost,
        Pause,
        Resume,
        CaptureFrameComplete,
        CapturingFrame,
        OpeningDevice,
        UpdateMenu,
        DeviceClosed,
        DrainingWriteQueue,
        StoppingCapture,
        LiveViewChanged,
        StatusBarUpdate,
        CameraListUpdated,
        DeviceClosing,
        // Raised by the main program's capture flow (MultiCaptureProvider, Camera)
        CaptureStarting,
        CaptureStarted,
        CaptureStopped,
        CaptureCancelled,
        CaptureFinished,
        CaptureAborted,
        BufferedWritePending,
        CapturePaused,
        CaptureResumed,
        Snapshot,
        SnapshotFinished,
        FocusCaptureStarted,
        DataProgress
    }
}
