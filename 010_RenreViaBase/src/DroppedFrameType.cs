/*
 * Tags why a frame was dropped. Causes include live stack rejection, camera SDK capture failures
 * and timeouts, running out of buffers, capture stopping or pausing, and a cancelled frame.
 */
using RenreVia.Base.Interfaces;
using System.Runtime.CompilerServices;

namespace RenreVia.Base
{
    public enum DroppedFrameType
    {
        LiveStackReject,
        ZWOCaptureThread,
        ZWOTimeout,
        ZWOFromSDK,
        SXNoFrameData,
        DS3TransformFrame,
        PelroliaTimeout,
        BaslerGrabFailed,
        WritingFinished,
        FilterCaptureReject,
        PreviousFrameNotProcessed,
        OutOfBuffers,
        DroppedBeforeTransform,
        DirectShow,
        NoLongerCapturing,
        CapturePaused,
        ZWOCannotStartExposure,
        FrameCancelled,
    }
}
