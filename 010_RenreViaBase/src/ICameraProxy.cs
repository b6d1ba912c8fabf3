/*
 * Declares what one open camera exposes to the image provider: its identity, capability flags,
 * status readings and three events. It also declares the calls that start and stop grabbing, take
 * a still frame, and query the controls and device data.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base
{
    /// <summary>
    /// One open camera as seen by <see cref="BaseImageProvider"/>: it runs its own grab thread
    /// between StartPreview and StopPreview and raises FrameCaptured for each frame.
    /// </summary>
    public interface ICameraProxy : IDisposable
    {
        string Name { get; }
        DeviceTagData DeviceTagData { get; }
        bool LiveMode { get; set; }
        bool IsRunning { get; }
        bool CanRunLiveMode { get; }
        bool CanRunStillMode { get; }
        bool NeedsRestartToChangeStillMode { get; }
        bool IsVirtualCamera { get; }
        bool ControlValuesRequireUIThread { get; }
        IntPtr CameraHandle { get; }
        int BadFrameCount { get; }
        /// <summary>
        /// FrameRate is nullable, so callers must allow for the case where no rate is given.
        /// </summary>
        double? FrameRate { get; }
        string InfoText { get; }
        AdditionalStatus AdditionalStatus { get; }
        FrameProgress FramePercentComplete { get; }

        event EventHandler<FrameCapturedEventArgs> FrameCaptured;
        event EventHandler<NotificationEventArgs> NotificationMessage;
        event EventHandler<EventArgs> Disconnected;

        void StartPreview();
        void StopPreview();
        /// <summary>
        /// The still frame is the task's result, and the token is passed so that the wait can be
        /// cancelled.
        /// </summary>
        Task<BufferFrame> CaptureStillFrame(CancellationToken token);
        void FrameProcessed();
        ControlMap GetControls(IPreviewControl previewControl);
        double GetExposureMs();
        IEnumerable<int> GetGainsOfInterest();
        PixelFormat GetTransformPixelFormat();
        /// <summary>
        /// The nullable result has the same type as the forcedColourSpace argument of
        /// ICapturedFrame.SetDebayer, so it can be passed straight to that call.
        /// </summary>
        ColourSpaceId? GetForcedColourSpaceId();
        DeviceInfo GetDeviceInfo();
        bool IsSameDeviceAs(DeviceTagData dtd);
    }
}
