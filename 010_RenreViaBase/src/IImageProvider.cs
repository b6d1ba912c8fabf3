using System;
using System.Collections.Generic;
using System.Drawing;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    /// <summary>
    /// The frame pipeline behind a capture provider: it takes frames from the device, hands the
    /// newest one to the preview and queues frames to the capture writer while capturing.
    /// <see cref="BaseImageProvider"/> is the standard implementation.
    /// </summary>
    public interface IImageProvider : IDisposable
    {
        ICaptureFileWriter CaptureWriter { get; set; }
        int CapturedFrameCount { get; }
        /// <summary>
        /// Frames seen since capture start; the end-of-capture total is reported once.
        /// </summary>
        int FrameCount { get; }
        /// <summary>
        /// Frames dropped since capture start; the end-of-capture total is reported once.
        /// </summary>
        int BadFrameCount { get; }
        AdditionalStatus AdditionalStats { get; }
        FrameProgress FramePercentComplete { get; }
        IFrameProcessor FrameProcessor { get; set; }
        bool LiveView { get; set; }
        bool IsPaused { get; set; }
        bool FilteringFramesInTransform { get; set; }
        bool IsGrabbingRunning { get; }
        IntPtr CameraHandle { get; }

        event EventHandler<DrainWriteQueueEventArgs> DrainingWriteQueue;
        event EventHandler<NotificationEventArgs> NotificationMessage;
        event EventHandler<FrameCapturedEventArgs> FrameCaptured;
        event EventHandler ImageReadyEvent;
        event EventHandler ImageUpdateEvent;
        event EventHandler GrabbingStartedEvent;
        event EventHandler GrabbingStoppedEvent;
        event EventHandler DeviceRemovedEvent;

        string GetLastErrorMessage();
        void Start();
        void Stop();
        void Close();
        void OnStartCapture(IColourSpace colourSpaceControl, Size sz, int? frameCountLimit);
        void BeforeStopCapture();
        void OnStopCapture();
        void ResetCounts();
        /// <summary>
        /// The frame to show; the caller disposes the reference. Null when no frame is ready.
        /// </summary>
        FrameReference GetPreviewFrame(Func<string> getCameraSettings, bool toTransform, bool requireNewFrame);
        bool ReleaseImage();
        bool HasPreviousFrame();
        void WriteCaptureHistogram(string filename);
        IEnumerable<int> GetGainsOfInterest();
    }
}
