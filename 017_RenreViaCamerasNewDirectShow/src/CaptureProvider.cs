/*
 * Drives DirectShow webcams through DirectShowLib. OpenDevice builds a filter graph around the
 * source filter, and StartPreview renders the preview pin into a sample grabber whose callback
 * hands each frame to this class's TransformFrame. TransformFrame records the frame size, writes
 * the frame while capturing, answers a pending still request and shows a flipped copy on the
 * display. Capture runs as PrepareToCapture, then RunCapture, then StopCapture, with _lock
 * guarding the writer and counters the grabber thread shares with callers. The list of cameras
 * with LX mode switched on is kept as one separator-joined settings string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DirectShowLib;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using RenreVia.Properties;

namespace RenreVia.Cameras.NewDirectShow
{
    /// <summary>
    /// Capture provider for DirectShow webcams ("DirectShow Cameras (New Code)"). The opened
    /// device's source filter feeds a sample grabber; each grabbed frame goes to the preview
    /// display (through this provider's preview transform) and then to the capture transform,
    /// which writes the capture file or, in a derived LX provider, times long exposures.
    /// </summary>
    public class CaptureProvider : CaptureProviderBaseBase, ICaptureProvider, IFrameTransform, IFrameTransformCapabilities
    {
        /// <summary>
        /// Separates camera names in the single settings string that lists LX-enabled cameras.
        /// </summary>
        private const char LXCameraSeparator = '\n';

        /// <summary>
        /// Guards _capturing, _capturedFrames and _captureWriter between the grabber callback and
        /// callers starting or stopping capture.
        /// </summary>
        private readonly object _lock = new object();
        private IWin32Window _windowHandle;
        private IImageDisplay _display;
        private string _deviceName;
        private string _devicePath;
        private CaptureGraphBuilder _graph;
        private IMediaControl _mediaControl;
        private VideoWindow _videoWindow;
        private ISampleGrabber _sampleGrabber;
        private SampleGrabberCallback _grabberCallback;
        private StreamConfig _streamConfig;
        private DroppedFrames _droppedFrames;
        private IFrameTransform _captureTransform;
        private IFileNameProvider _fileNameProvider;
        private ICaptureFileWriter _captureWriter;
        /// <summary>
        /// A pending still request; the next grabbed frame takes it with Interlocked.Exchange, so
        /// it is answered once.
        /// </summary>
        private TaskCompletionSource<BufferFrame> _stillFrame;
        /// <summary>
        /// Size of the last grabbed frame; GetVideoSize prefers it to the stream configuration's
        /// mode.
        /// </summary>
        private Size? _lastFrameSize;
        private DateTime _captureStart;
        private DateTime _captureStop;
        /// <summary>
        /// Null means no limit on written frames.
        /// </summary>
        private int? _frameCountLimit;
        private int _capturedFrames;
        /// <summary>
        /// Counts nested SuppressImageUpdate calls; while it is above zero, frames are not
        /// displayed.
        /// </summary>
        private int _suppressImageUpdate;
        private bool _capturing;
        private bool _paused;

        /// <summary>
        /// The controls of the opened device, built by SetupCaptureControl.
        /// </summary>
        protected CaptureControl _captureControl;

        /// <summary>
        /// The preview window, when the display given to Initialize is one.
        /// </summary>
        protected IPreviewHost _previewTargetWindow;

        #region LX settings

        /// <summary>
        /// True when the user has switched LX mode on for the named camera (menu "Enable LX mode
        /// on this camera"); the list is kept in the settings.
        /// </summary>
        public static bool IsLXEnabled(string name)
        {
            // An entry must match the name exactly, including case.
            return GetLXEnabledCameras().Contains(name);
        }

        /// <summary>
        /// True for cameras whose own name says they are LX-modified (the word "LX"); these are
        /// always offered in LX mode and cannot be switched off.
        /// </summary>
        public static bool IsPermanentLXEnabled(string name)
        {
            // The whole-word match accepts a name like "Cam LX" but not "LXCam" or "FLEX", and it
            // is case sensitive.
            return name != null && Regex.IsMatch(name, @"\bLX\b");
        }

        public static void SetLXEnabled(string name, bool enable)
        {
            var cameras = GetLXEnabledCameras();
            // The name is removed before it is added, so enabling twice leaves one entry. The list
            // is saved straight away.
            cameras.Remove(name);
            if (enable)
                cameras.Add(name);
            Settings.Default.LXEnabledCameras = string.Join(LXCameraSeparator.ToString(), cameras);
            Settings.Default.Save();
        }

        private static List<string> GetLXEnabledCameras()
        {
            // A null setting counts as empty, and empty entries are dropped, so an empty setting
            // gives an empty list.
            return (Settings.Default.LXEnabledCameras ?? "").Split(new[] {LXCameraSeparator}, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        #endregion

        #region Description

        public virtual string ProviderDescription => Resources.CaptureProvider_ProviderDescription_DirectShow_Cameras__New_Code_;

        public virtual string DeviceName => _deviceName;

        public string DeviceInfo => _devicePath;

        public CaptureControl CaptureControl => _captureControl;

        public IFrameTransform FrameTransform { get; set; }

        public IFrameProcessor FrameProcessor { get; set; }

        /// <summary>
        /// The transform that sees every frame after the preview; null when not capturing.
        /// </summary>
        public IFrameTransform CaptureTransform
        {
            get { return _captureTransform; }
            set
            {
                // Forwarding to a live callback makes the change apply from the next frame;
                // without one, BuildSampleGrabber passes the value on when it builds the callback.
                _captureTransform = value;
                if (_grabberCallback != null)
                    _grabberCallback.CaptureTransform = value;
            }
        }

        public bool LiveView
        {
            // Always reports live view, and setting it has no effect.
            get { return true; }
            set { }
        }

        public bool IsVirtual => false;

        public IntPtr CameraHandle => IntPtr.Zero;

        public IEnumerable<int> GetGainsOfInterest() => Enumerable.Empty<int>();

        public PixelFormat GetTransformPixelFormat()
        {
            // MONO8 gives 8-bit indexed and every other colour space gives 24-bit RGB. The same
            // MONO8 test picks the grabber media type, output format and writer planes.
            return ColourSpaceValue == "MONO8" ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
        }

        /// <summary>
        /// Null when there are no controls or none is an OutputFormatChooser; capture then takes
        /// its writer from the first frame.
        /// </summary>
        private OutputFormatChooser OutputFormat => _captureControl?.GetControls().OfType<OutputFormatChooser>().FirstOrDefault();

        private string ColourSpaceValue => (_captureControl?.Find(CommonPropertyIDs.ColourSpace) as IDiscreteValuePropertyControl)?.Value;

        public virtual bool GetCapability(DeviceCapability capability)
        {
            switch (capability)
            {
                case DeviceCapability.SupportsLiveMode:
                case DeviceCapability.Pausable:
                case DeviceCapability.Transform:
                case DeviceCapability.CanCountFrames:
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        #region Events

        public event EventHandler<CaptureEventArgs> CaptureEvent;
        public event EventHandler<ErrorMsgEventArgs> ErrorEvent;
        public event EventHandler<NotificationEventArgs> NotificationMessage;

        protected void SendEvent(CaptureEventArgs e)
        {
            CaptureEvent?.Invoke(this, e);
        }

        private void SendEvent(CaptureEvents captureEvent, string detail = null)
        {
            SendEvent(new CaptureEventArgs {CaptureEvent = captureEvent, Detail = detail});
        }

        private void ReportError(Exception ex, string message)
        {
            Logger.Error(ex, message);
            ErrorEvent?.Invoke(this, new ErrorMsgEventArgs {Message = message, Exception = ex});
        }

        public void ReportStartupError(PropertyName name, string oldValue, string newValue, Exception exception)
        {
            ReportError(exception, $"The camera failed to start after changing {name?.DisplayName} from '{oldValue}' to '{newValue}': {exception?.Message}");
        }

        #endregion

        #region Device

        /// <summary>
        /// Keep the window that owns the video window and the property pages.
        /// </summary>
        public virtual void Initialize(IWin32Window windowHandle)
        {
            _windowHandle = windowHandle;
        }

        public void Initialize(IImageDisplay previewTargetWindow)
        {
            _display = previewTargetWindow;
            _previewTargetWindow = previewTargetWindow as IPreviewHost;
            // The owner window is the display itself when it is a window, else the preview host's
            // window. It may be null, and then OwnerHandle is zero.
            Initialize(previewTargetWindow as IWin32Window ?? _previewTargetWindow?.Window);
        }

        private IntPtr OwnerHandle => _windowHandle?.Handle ?? IntPtr.Zero;

        /// <summary>
        /// Builds the filter graph around the device named by the tag's device path. A device that
        /// has gone leaves the provider without a device.
        /// </summary>
        public virtual void OpenDevice(DeviceTagData dtd)
        {
            Logger.LogStart();
            SendEvent(CaptureEvents.OpeningDevice, dtd.DeviceName);
            // Any open device is closed first, so a failed open below leaves no device open.
            if (HasDevice())
                CloseDevice();
            // A device that is no longer present yields no filter, and the method returns without
            // a device.
            var source = DeviceEnumerator<CaptureProvider>.GetCaptureFilter(dtd.DeviceTag as string);
            if (source == null)
            {
                Logger.LogEnd("No device opened");
                return;
            }
            _deviceName = dtd.DeviceName;
            _devicePath = dtd.DeviceTag as string;
            var graphBuilder = (IGraphBuilder)new FilterGraph();
            _graph = new CaptureGraphBuilder((ICaptureGraphBuilder2)new CaptureGraphBuilder2(), graphBuilder);
            _mediaControl = (IMediaControl)graphBuilder;
            // The video window uses the graph's IVideoWindow and is owned by the kept window
            // handle.
            _videoWindow = new VideoWindow((IVideoWindow)graphBuilder, OwnerHandle);
            _graph.SetSource(source);
            // The controls are built only after the source is set, since the factory reads the
            // device through the graph.
            SetupCaptureControl();
            SendEvent(CaptureEvents.DeviceChanged, DeviceName);
            Logger.LogEnd();
        }

        /// <summary>
        /// Builds the device's controls from its DirectShow interfaces, plus the output format.
        /// </summary>
        protected virtual void SetupCaptureControl()
        {
            _captureControl?.Dispose();
            _captureControl = new CaptureControl(DeviceName, ProviderDescription);
            new CaptureControlFactory(_graph, this, DeviceName, _previewTargetWindow).Execute(_captureControl);
            var outputFormat = new OutputFormatChooser(".avi");
            // The output chooser starts as 8-bit, with 1 plane for MONO8 or 3 planes for RGB.
            outputFormat.Initialize(ColourSpaceValue == "MONO8" ? ColourSpaceId.Mono : ColourSpaceId.RGB, 1, 8, ColourSpaceValue == "MONO8" ? 1 : 3);
            _captureControl.AddControl(CategoryNames.VideoFormat, outputFormat);
        }

        public virtual void CloseDevice()
        {
            Logger.LogStart();
            SendEvent(CaptureEvents.DeviceClosing);
            // Capture is stopped before preview, so the file is finished before the graph is torn
            // down.
            if (Capturing)
                StopCapture();
            if (Previewing)
                StopPreview();
            _captureControl?.Dispose();
            _captureControl = null;
            _videoWindow?.Dispose();
            _videoWindow = null;
            if (_mediaControl != null)
            {
                if (Marshal.IsComObject(_mediaControl)) Marshal.ReleaseComObject(_mediaControl);
                _mediaControl = null;
            }
            _graph?.Dispose();
            _graph = null;
            _deviceName = null;
            _devicePath = null;
            SendEvent(CaptureEvents.DeviceClosed);
            Logger.LogEnd();
        }

        public bool IsSelectedDevice(DeviceTagData dtd)
        {
            // A device counts as selected when its tag string equals the open device's path.
            return HasDevice() && dtd?.DeviceTag as string == _devicePath;
        }

        public bool HasDevice()
        {
            return _graph?.Source != null;
        }

        /// <summary>
        /// Property pages of the capture filter and its pin, and the switch for LX mode on this
        /// camera (not for cameras that are LX-modified by name).
        /// </summary>
        public virtual IList<ToolStripItem> MakeMenuOptions()
        {
            var items = new List<ToolStripItem>();
            if (!HasDevice())
                return items;
            var props = new PropertyPageSource(Resources.CaptureProvider_MakeMenuOptions_Video_Capture_Filter, _graph.Source, this, OwnerHandle, false);
            if (props.HasProperties)
                items.Add(props.MakeMenuItem());
            var streamConfig = _graph.FindInterface<IAMStreamConfig>();
            if (streamConfig != null)
            {
                props = new PropertyPageSource(Resources.CaptureProvider_MakeMenuOptions_Video_Capture_Pin, streamConfig, this, OwnerHandle, true);
                if (props.HasProperties)
                    items.Add(props.MakeMenuItem());
            }
            var name = _deviceName;
            // Cameras named as LX-modified get no toggle, since they are always in LX mode.
            if (!IsPermanentLXEnabled(name))
            {
                var enabled = IsLXEnabled(name);
                var lx = new ToolStripMenuItem(string.Format(Resources.DirectShowCapture_MakeMenuOptions__0__LX_mode_on_this_camera,
                    enabled ? Resources.DirectShowCapture_MakeMenuOptions_Disable : Resources.DirectShowCapture_MakeMenuOptions_Enable));
                // The click handler flips the state read when the menu was built.
                lx.Click += (s, e) => SetLXEnabled(name, !enabled);
                items.Add(lx);
            }
            return items;
        }

        #endregion

        #region Preview

        public bool Previewing { get; private set; }

        /// <summary>
        /// Renders the preview pin through a sample grabber in the chosen colour space and runs
        /// the graph.
        /// </summary>
        public virtual void StartPreview()
        {
            if (Previewing || !HasDevice())
                return;
            Logger.LogStart();
            try
            {
                // Without stream configuration, preview cannot start; the exception goes to the
                // catch, which reports it and tears down the graph.
                var config = _graph.FindInterface<IAMStreamConfig>();
                if (config == null)
                    throw new InvalidOperationException("No IAMStreamConfig interface provided by this camera");
                _streamConfig?.Dispose();
                _streamConfig = new StreamConfig(config);
                _graph.RenderStream(PinCategory.Preview, BuildSampleGrabber(), null, "Sample Grabber");
                _grabberCallback.Initialize();
                _videoWindow.SetupVideoWindow(new Rectangle(0, 0, 10, 10));
                // A failing HRESULT from Run is turned into an exception.
                DsError.ThrowExceptionForHR(_mediaControl.Run());
                _droppedFrames?.Dispose();
                // The dropped-frame counter gets the graph's IAMDroppedFrames, which may be null,
                // and the frame rate for its estimates.
                _droppedFrames = new DroppedFrames(_graph.FindInterface<IAMDroppedFrames>(), _streamConfig.GetFrameRate());
                // Previewing is set only after every step has succeeded, so after a failure it
                // stays false.
                Previewing = true;
                SendEvent(CaptureEvents.StartPreview);
            }
            catch (Exception ex)
            {
                ReportError(ex, string.Format(Resources.CaptureProvider_OnFgNotify_Error_during__0___0x_1__, Resources.CaptureProvider_OnFgNotify_preview, Marshal.GetHRForException(ex)));
                TearDownGraph();
            }
            Logger.LogEnd();
        }

        private IBaseFilter BuildSampleGrabber()
        {
            _sampleGrabber = (ISampleGrabber)new SampleGrabber();
            // Only the major type, subtype and format type are given, so the size comes from the
            // stream. Mono asks for RGB8 and everything else for RGB24.
            var subType = ColourSpaceValue == "MONO8" ? MediaSubType.RGB8 : MediaSubType.RGB24;
            var mediaType = new AMMediaType {majorType = MediaType.Video, subType = subType, formatType = FormatType.VideoInfo};
            Logger.LogIfFailed(_sampleGrabber.SetMediaType(mediaType));
            DsUtils.FreeAMMediaType(mediaType);
            _grabberCallback = new SampleGrabberCallback(_sampleGrabber, _videoWindow.GetInterface() as IBasicVideo)
            {
                Transform = this,
                CaptureTransform = _captureTransform
            };
            // Mode 1 makes DirectShow call the callback's BufferCB with a copy of each sample's
            // buffer.
            Logger.LogIfFailed(_sampleGrabber.SetCallback(_grabberCallback, 1));
            _grabberCallback.SetExposureControl(_captureControl?.Find(CommonPropertyIDs.Exposure) as IExposurePropertyControl);
            return (IBaseFilter)_sampleGrabber;
        }

        public virtual void StopPreview()
        {
            if (!Previewing)
                return;
            Logger.LogStart();
            TearDownGraph();
            Previewing = false;
            SendEvent(CaptureEvents.StopPreview);
            Logger.LogEnd();
        }

        public void StopPreview(string reason)
        {
            Logger.Info($"Stopping preview: {reason}");
            StopPreview();
        }

        private void TearDownGraph()
        {
            // The graph is stopped before it is torn down and the grabber is removed and released.
            _mediaControl?.Stop();
            _graph?.TearDown();
            _videoWindow?.Close();
            _droppedFrames?.Dispose();
            _droppedFrames = null;
            if (_sampleGrabber != null)
            {
                _graph?.Remove((IBaseFilter)_sampleGrabber);
                if (Marshal.IsComObject(_sampleGrabber)) Marshal.ReleaseComObject(_sampleGrabber);
                _sampleGrabber = null;
            }
            // Dropping the callback means CaptureTransform changes are no longer forwarded until
            // preview restarts.
            _grabberCallback = null;
            _streamConfig?.Dispose();
            _streamConfig = null;
        }

        /// <summary>
        /// Frames are pushed by the grabber; there is nothing to pull.
        /// </summary>
        public void UpdateFrame()
        {
        }

        public void SuppressImageUpdate()
        {
            // Each suppress call needs a matching restore before frames are displayed again.
            Interlocked.Increment(ref _suppressImageUpdate);
        }

        public void RestoreImageUpdate()
        {
            // Clamps at zero, so suppressing once and restoring twice gives 0, not -1.
            if (Interlocked.Decrement(ref _suppressImageUpdate) < 0)
                Interlocked.Exchange(ref _suppressImageUpdate, 0);
        }

        public Size? GetVideoSize()
        {
            if (_lastFrameSize.HasValue)
                return _lastFrameSize;
            var mode = _streamConfig?.GetMode();
            return mode == null ? (Size?)null : new Size(mode.Width, mode.Height);
        }

        public void RenderFile(string p)
        {
            throw new NotSupportedException("This camera cannot play files");
        }

        public void RenderFileToFile(string p)
        {
            throw new NotSupportedException("This camera cannot play files");
        }

        #endregion

        #region Capture

        public virtual bool Capturing => _capturing;

        public virtual int CapturedFrameCount => _capturedFrames;

        public bool IsPaused => _paused;

        public void PauseUnpause()
        {
            // Pausing needs an open device and a running preview; each call toggles between pause
            // and resume.
            if (!HasDevice() || !Previewing)
                return;
            if (_paused)
                _graph.Resume();
            else
                _graph.Pause();
            _paused = !_paused;
            SendEvent(_paused ? CaptureEvents.Pause : CaptureEvents.Resume);
        }

        public void InitializeCounters()
        {
            _capturedFrames = 0;
        }

        /// <summary>
        /// Keeps the file name provider and makes the writer for the current video size and colour
        /// space, which names the capture file; without a known size the first captured frame
        /// makes it.
        /// </summary>
        public virtual bool PrepareToCapture(IFileNameProvider fnp)
        {
            if (!HasDevice())
                return false;
            _fileNameProvider = fnp;
            var size = GetVideoSize();
            var chooser = OutputFormat;
            // The writer is made here only when both the size and the chooser are known. Otherwise
            // WriteCaptureFrame makes it from the first captured frame.
            if (size.HasValue && chooser != null)
                lock (_lock)
                {
                    _captureWriter?.Dispose();
                    var planes = ColourSpaceValue == "MONO8" ? 1 : 3;
                    _captureWriter = chooser.GetWriter();
                    _captureWriter.Initialize(fnp, planes == 1 ? ColourSpaceId.Mono : ColourSpaceId.RGB, size.Value.Width, size.Value.Height, 1, 8, planes, DeviceName);
                }
            return true;
        }

        public bool RunCapture(int? frameCountLimit)
        {
            _frameCountLimit = frameCountLimit;
            return RunCapture();
        }

        public virtual bool RunCapture()
        {
            lock (_lock)
            {
                // Capture will not start while already capturing, without a file name provider, or
                // without a running preview.
                if (_capturing || _fileNameProvider == null || !Previewing)
                    return false;
                _capturedFrames = 0;
                _captureStart = DateTime.UtcNow;
                _capturing = true;
            }
            SendEvent(CaptureEvents.StartCapture);
            return true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)] // a second stop (e.g. the frame limit's) returns once the file is finished
        public virtual bool StopCapture()
        {
            // The writer is taken out and cleared under _lock, so frames arriving afterwards see
            // no capture. It is finished outside the lock so the grabber thread is not held up.
            ICaptureFileWriter writer;
            lock (_lock)
            {
                if (!_capturing)
                    return false;
                _capturing = false;
                _captureStop = DateTime.UtcNow;
                writer = _captureWriter;
                _captureWriter = null;
            }
            try
            {
                writer?.Finish();
                _fileNameProvider?.OnCaptureComplete();
            }
            catch (Exception ex)
            {
                // A failure while finishing is reported, and the writer is still disposed and
                // StopCapture still raised.
                ReportError(ex, "Finishing capture file");
            }
            finally
            {
                writer?.Dispose();
            }
            SendEvent(CaptureEvents.StopCapture);
            return true;
        }

        private void WriteCaptureFrame(ICapturedFrame frame)
        {
            lock (_lock)
            {
                // Past the frame limit frames are no longer written; the capture stops as the
                // program stops it.
                if (!_capturing || _capturedFrames >= (_frameCountLimit ?? int.MaxValue))
                    return;
                var info = frame.Info;
                // With no writer yet, one is made from the chooser or from the frame's own info,
                // and sized by that frame.
                if (_captureWriter == null)
                {
                    var chooser = OutputFormat;
                    _captureWriter = chooser != null ? chooser.GetWriter() : OutputFormatChooser.GetWriter(info);
                    _captureWriter.Initialize(_fileNameProvider, info.ColourSpaceId, info.Width, info.Height, info.BytesPerPixelElement, info.EffectiveBitDepth, info.ColorPlanes, DeviceName);
                }
                // The written frame is a flipped clone, so the grabbed frame stays as it was for
                // the display path.
                var copy = frame.Clone();
                copy.FlipVertical();
                _captureWriter.WriteFrame(FrameReference.Attach(copy));
                _capturedFrames++;
            }
        }

        /// <summary>
        /// Saves the next frame from the grabber as a PNG.
        /// </summary>
        public virtual bool CaptureSingleFrame(IFileNameProvider fnp, bool allowPreviousFrame, CancellationToken cancellationToken)
        {
            if (!Previewing)
                return false;
            // A temporary capture transform takes the next frame. The loop polls every 10 ms until
            // it has captured, is cancelled or 10 seconds pass, and the earlier transform is
            // restored in finally.
            var transform = new SingleFrameCaptureTransform(fnp);
            var previous = CaptureTransform;
            CaptureTransform = transform;
            try
            {
                var timeout = DateTime.UtcNow.AddSeconds(10);
                while (!transform.HasCaptured && !cancellationToken.IsCancellationRequested && DateTime.UtcNow < timeout)
                    Thread.Sleep(10);
            }
            finally
            {
                CaptureTransform = previous;
            }
            if (transform.CaptureSuccess)
                fnp.OnCaptureComplete();
            return transform.CaptureSuccess;
        }

        public ICaptureFileWriter CreateSnapshotWriter(string fnpExtension)
        {
            // The extension is trimmed of dots and lower-cased, so ".PNG" becomes "png". It is
            // matched against still-image formats only, and no match or a null extension gives a
            // PNG writer.
            var ext = (fnpExtension ?? "").Trim('.').ToLowerInvariant();
            var info = OutputFormatChooser.GetAvailableOutputFormats().FirstOrDefault(x => !x.IsVideo && x.Extension.Trim('.').ToLowerInvariant() == ext);
            return info == null ? new PngFileWriter() : (ICaptureFileWriter)Activator.CreateInstance(info.GetWriterType());
        }

        /// <summary>
        /// The next frame from the grabber, the right way up; with a file name provider it is
        /// also written as a still.
        /// </summary>
        public async Task<BufferFrame> CaptureStillFrame(IFileNameProvider fnp, CancellationToken token)
        {
            if (!Previewing)
                return null;
            // A second call replaces an earlier request, which can then end only through its own
            // token.
            var tcs = new TaskCompletionSource<BufferFrame>();
            _stillFrame = tcs;
            using (token.Register(() => tcs.TrySetCanceled()))
            {
                var frame = await tcs.Task;
                if (fnp != null)
                {
                    using (var writer = CreateSnapshotWriter(".png"))
                    {
                        var info = frame.Info;
                        writer.Initialize(fnp, info.ColourSpaceId, info.Width, info.Height, info.BytesPerPixelElement, info.EffectiveBitDepth, info.ColorPlanes, DeviceName);
                        writer.WriteFrame(new FrameReference(frame));
                        writer.Finish();
                    }
                    fnp.OnCaptureComplete();
                }
                return frame;
            }
        }

        #endregion

        #region Status

        /// <summary>
        /// Frames captured and dropped as the driver counts them; when it cannot, the counts are
        /// estimated from the frame rate and marked so.
        /// </summary>
        public virtual DeviceStatus GetStatus(bool allStats = false)
        {
            // The target frame rate is null when preview has not set up a stream configuration.
            var status = new DeviceStatus {LiveMode = true, TargetFrameRate = _streamConfig?.GetFrameRate()};
            var dropped = _droppedFrames;
            if (dropped == null)
            {
                status.Message = Resources.CaptureProvider_GetStatus_Info_unavailble;
                return status;
            }
            // Counts that the driver cannot give exactly are marked as estimated.
            if (!dropped.IsExact)
                status.Message = Resources.CaptureProvider_GetStatus__estimated_;
            status.DroppedFrames = dropped.NumDropped;
            status.AverageFrameSize = dropped.AverageFrameSize;
            // After a capture the full status gives the frames and time of the capture that ended.
            if (Capturing || (allStats && _captureStop > _captureStart))
            {
                status.CapturedFrames = CapturedFrameCount;
                // Elapsed runs to now while capturing; afterwards it is the stop time minus the
                // start time.
                status.Elapsed = (Capturing ? DateTime.UtcNow : _captureStop) - _captureStart;
            }
            return status;
        }

        #endregion

        #region Preview transform

        /// <summary>
        /// Each grabbed frame: a copy the right way up goes to the display (through the user's
        /// frame transform) and to a waiting still request; while capturing it is written.
        /// </summary>
        bool IFrameTransform.TransformFrame(ICapturedFrame frame)
        {
            _lastFrameSize = new Size(frame.Info.Width, frame.Info.Height);
            // Exchange takes the still request so exactly one frame answers it.
            var stillRequest = Interlocked.Exchange(ref _stillFrame, null);
            var display = _display;
            // Writing uses its own clone, so it happens whether or not anything is displayed.
            if (_capturing)
                WriteCaptureFrame(frame);
            // If neither a still request nor a display needs the frame, no copy is made.
            if (stillRequest == null && (display == null || _suppressImageUpdate > 0))
                return true;

            var copy = frame.Clone();
            copy.FlipVertical();
            if (stillRequest != null)
            {
                // The extra reference belongs to the still requester, so releasing or displaying
                // the copy below does not free its frame.
                copy.AddRef();
                stillRequest.TrySetResult(copy);
            }
            var transform = FrameTransform;
            // The frame is not displayed when there is no display, updates are suppressed, or the
            // user's transform rejects it; only the display's reference is then released.
            if (display == null || _suppressImageUpdate > 0 || (transform != null && transform.WantsFrame && !transform.TransformFrame(copy)))
            {
                copy.Release();
                return true;
            }
            display.DisplayFrame(FrameReference.Attach(copy));
            return true;
        }

        void IFrameTransform.SetActive(bool isActive)
        {
        }

        bool IFrameTransform.WantsFrame => true;

        UserControl IFrameTransform.GetControl() => null;

        string IFrameTransform.Status => null;

        IFrameTransformCapabilities IFrameTransform.Capabilities => this;

        bool IWithROIRect.SetROIRect(Rectangle value) => false;

        bool IWithROIRect.SupportsROI => false;

        bool IWithROIRect.RequiresROI => false;

        /// <summary>
        /// Accepts exactly the two formats GetTransformPixelFormat can return.
        /// </summary>
        bool IFrameTransformCapabilities.SupportsPixelFormat(PixelFormat pixelFormat) =>
            pixelFormat == PixelFormat.Format24bppRgb || pixelFormat == PixelFormat.Format8bppIndexed;

        bool IFrameTransformCapabilities.AltersImage => false;

        bool IFrameTransformCapabilities.AcceptsRawFrame() => false;

        bool IFrameTransformCapabilities.RequiresLiveMode => true;

        string IFrameTransformCapabilities.Name => nameof(CaptureProvider);

        #endregion

        /// <summary>
        /// Disposing closes the device, which also stops any capture and preview.
        /// </summary>
        public void Dispose()
        {
            if (HasDevice())
                CloseDevice();
        }
    }
}
