using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using RenreVia.Base.FileWriters;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base.Interfaces
{
    /// <summary>
    /// Because it extends IPreviewControl, every capture provider also exposes preview start, stop
    /// and state.
    /// </summary>
    public interface ICaptureProvider : IPreviewControl, IDisposable
    {
        bool Capturing { get; }
        /// <summary>
        /// Returns a user-facing name for the currently configured device
        /// </summary>
        string DeviceName { get; }
        string DeviceInfo { get; }
        /// <summary>
        /// FrameTransform and FrameProcessor have setters, so they can be swapped on a live
        /// provider.
        /// </summary>
        IFrameTransform FrameTransform { get; set; }
        IFrameProcessor FrameProcessor { get; set; }
        PixelFormat GetTransformPixelFormat();
        int CapturedFrameCount { get; }
        CaptureControl CaptureControl { get; }
        string ProviderDescription { get; }
        event EventHandler<CaptureEventArgs> CaptureEvent;
        event EventHandler<ErrorMsgEventArgs> ErrorEvent;
        event EventHandler<NotificationEventArgs> NotificationMessage;
        /// <summary>
        /// Initialize takes the IImageDisplay that serves as the preview target window.
        /// </summary>
        void Initialize(IImageDisplay previewTargetWindow);
        /// <summary>
        /// PrepareToCapture takes the file name provider that decides output names, and reports
        /// success as a bool.
        /// </summary>
        bool PrepareToCapture(IFileNameProvider fileNameProvider);
        /// <summary>
        /// frameCountLimit is nullable, so a caller may pass no limit.
        /// </summary>
        bool RunCapture(int? frameCountLimit);
        bool StopCapture();
        /// <summary>
        /// Asks the driver to wake up and capture a single frame eg for
        /// autoexposure purposes without disturbing the preview
        /// </summary>
        /// <param name="fnp"></param>
        /// <param name="allowPreviousFrame"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>True if the request was successful and a new frame was captured and written</returns>
        bool CaptureSingleFrame(IFileNameProvider fnp, bool allowPreviousFrame, System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The snapshot writer is chosen by the file extension string that is passed in.
        /// </summary>
        ICaptureFileWriter CreateSnapshotWriter(string fnpExtension);
        /// <summary>
        /// PauseUnpause is a single call, and IsPaused reports the state that results.
        /// </summary>
        void PauseUnpause();
        bool IsPaused { get; }
        DeviceStatus GetStatus(bool updateAll);
        /// <summary>
        /// OpenDevice and IsSelectedDevice both identify a device by DeviceTagData.
        /// </summary>
        void OpenDevice(DeviceTagData dtd);
        void CloseDevice();
        bool IsSelectedDevice(DeviceTagData dtd);
        bool HasDevice();
        bool GetCapability(DeviceCapability capability);
        /// <summary>
        /// RenderFile and RenderFileToFile both take a file path string.
        /// </summary>
        void RenderFile(string p);

        /// <summary>
        /// Render from the file to which the camera records directly the data
        /// it receives until the end of the file is reached or rendering
        /// is manually cancelled
        /// </summary>
        /// <param name="p"></param>
        void RenderFileToFile(string p);
        /// <summary>
        /// The size is nullable, so a provider can report no video size.
        /// </summary>
        Size? GetVideoSize();
        void UpdateFrame();
        /// <summary>
        /// SuppressImageUpdate and RestoreImageUpdate form a pair, so each suppress call needs a
        /// matching restore.
        /// </summary>
        void SuppressImageUpdate();
        void RestoreImageUpdate();
        /// <summary>
        /// Returns a Task of BufferFrame and accepts a token for cancellation.
        /// </summary>
        Task<BufferFrame> CaptureStillFrame(IFileNameProvider fnp, System.Threading.CancellationToken token);

        /// <summary>
        /// Flags the provider to be in live mode - in this mode the UpdateFrame calls
        /// do not return optimized frames, and the still view settings are ignored
        /// </summary>
        bool LiveView { get; set; }

        /// <summary>
        /// Returns true if the camera driver is a virtual "Play Video" driver
        /// </summary>
        bool IsVirtual { get; }

        /// <summary>
        /// Return an opaque handle to the camera provider - this is a way to identify
        /// cameras and how they map into the main local camera database (which is
        /// necessary for the new driver model). May raise an exception if the driver
        /// doesn't provide a handle
        /// </summary>
        IntPtr CameraHandle { get; }

        /// <summary>
        /// InitializeCounters takes no arguments and returns nothing.
        /// </summary>
        void InitializeCounters();

        /// <summary>
        /// Return an enumeration of the gains of interest for this device
        /// in the priority order in which they should be displayed in a UI
        /// </summary>
        /// <returns></returns>
        IEnumerable<int> GetGainsOfInterest();
    }
}
