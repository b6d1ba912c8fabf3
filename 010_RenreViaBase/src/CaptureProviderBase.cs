/*
 * Runs one camera session on top of a frame pipeline, the image provider. OpenDevice creates that
 * pipeline once and subscribes to its events, then lets the derived class open the device and
 * builds the control set, restoring saved values when asked; CloseDevice takes these steps down in
 * reverse. Preview frames go from the pipeline's ready and update events through UpdateFrame, the
 * optional frame transform and BeforeFrameDisplay to the display. Capture needs PrepareToCapture
 * to hand the pipeline a writer before RunCapture starts it, and StopCapture takes that writer
 * back and finishes it. Still frames come either from the preview stream or from the derived
 * class, and progress is reported through CaptureEvent, ErrorEvent and GetStatus.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    /// <summary>
    /// Common capture provider: drives an <see cref="IImageProvider"/> (device frames in, preview
    /// frames and capture-file frames out) and implements the preview, capture, still-frame and
    /// status parts of <see cref="ICaptureProvider"/>. Derived classes open the device and build
    /// its controls.
    /// </summary>
    /// <typeparam name="TImageProvider">The frame pipeline type, created by
    /// <see cref="CreateImageProviderAndHookupEvents"/>.</typeparam>
    public abstract class CaptureProviderBase<TImageProvider> : CaptureProviderBaseBase, IStandardCaptureProvider
        where TImageProvider : class, IImageProvider
    {
        /// <summary>
        /// Serialises RunCapture and StopCapture, so a start and a stop cannot interleave over
        /// Capturing and the pipeline's writer.
        /// </summary>
        private readonly object _captureLock = new object();
        private IImageDisplay _display;
        private IFileNameProvider _fileNameProvider;
        /// <summary>
        /// Set by RunCapture and StopCapture in UTC; GetStatus compares the two to decide whether a
        /// finished capture is still worth reporting.
        /// </summary>
        private DateTime _captureStart;
        private DateTime _captureStop;
        /// <summary>
        /// Count of outstanding SuppressImageUpdate calls; UpdateFrame shows nothing while it is
        /// above zero, so calls may nest.
        /// </summary>
        private int _suppressImageUpdate;
        /// <summary>
        /// Size of the last preview frame taken, or null until one arrives; GetCaptureSize falls
        /// back to it when the device has no resolution control.
        /// </summary>
        private Size? _lastFrameSize;
        private CaptureControl _captureControl;
        private bool _disposed;

        /// <summary>
        /// The chooser among the device's controls, found after the controls are built.
        /// </summary>
        protected OutputFormatChooser _outputFormatChooser;

        /// <summary>
        /// The colour space control among the device's controls, found after the controls are built.
        /// </summary>
        protected IColourSpaceControl _colourSpaceControl;

        /// <summary>
        /// The preview window, when the display given to Initialize is one; camera dialogs use it
        /// as their owner.
        /// </summary>
        protected IPreviewHost _previewTargetWindow;

        /// <summary>
        /// Held while a device is opened or closed.
        /// </summary>
        protected readonly object _deviceOpenCloseLock = new object();

        /// <summary>
        /// Created on the first OpenDevice and then kept across close and reopen, so the event
        /// handlers are attached only once; Dispose releases it and sets it to null.
        /// </summary>
        protected TImageProvider ImageProvider { get; private set; }

        /// <summary>
        /// True while a still frame is being exposed.
        /// </summary>
        protected bool Exposing { get; set; }

        #region Members for derived classes

        /// <summary>
        /// Called only while ImageProvider is null; the base class attaches its own handlers to the
        /// returned pipeline straight afterwards.
        /// </summary>
        protected abstract TImageProvider CreateImageProviderAndHookupEvents();

        /// <summary>
        /// Open the device described by the tag; the image provider exists by then.
        /// </summary>
        protected abstract void SetupDevice(DeviceTagData dtd);

        /// <summary>
        /// Release the device; called from CloseDevice after preview and capture have stopped.
        /// </summary>
        protected abstract void OnDeviceClosed();

        /// <summary>
        /// Build the device's controls.
        /// </summary>
        protected abstract ControlMap GetControls();

        /// <summary>
        /// True to keep the device's control values from one session to the next (written on
        /// CloseDevice, read back on OpenDevice).
        /// </summary>
        protected abstract bool PersistCaptureControls { get; }

        /// <summary>
        /// Frame rate reported by the device, or null when it does not know.
        /// </summary>
        protected abstract double? ActualFrameRate { get; }

        /// <summary>
        /// CaptureStillFrame awaits this, so this default exception reaches the caller of
        /// CaptureStillFrame, and CaptureFrameComplete is then not sent.
        /// </summary>
        protected virtual Task<BufferFrame> CaptureStillFrameImpl(CancellationToken token)
        {
            throw new NotSupportedException("This camera cannot take still frames");
        }

        /// <summary>
        /// Colour space written to capture files.
        /// </summary>
        protected virtual ColourSpaceId GetSaveColourSpaceId()
        {
            // Needs the colour space control found by BuildCaptureControl; PrepareToCapture checks
            // for it before calling this.
            return _colourSpaceControl.ColourSpaceId;
        }

        /// <summary>
        /// Significant bits per pixel element once the camera data is unpacked.
        /// </summary>
        protected int GetUnpackedBpp()
        {
            // Reads the control's BitDepth, which becomes the unpacked bits value given to output
            // formats and capture writers.
            return _colourSpaceControl.BitDepth;
        }

        public abstract string ProviderDescription { get; }
        public abstract string DeviceName { get; }
        public abstract string DeviceInfo { get; }
        public abstract IFrameProcessor FrameProcessor { get; set; }
        public abstract PixelFormat GetTransformPixelFormat();
        public abstract bool IsSelectedDevice(DeviceTagData dtd);
        public abstract bool HasDevice();
        public abstract bool GetCapability(DeviceCapability capability);

        /// <summary>
        /// By default the camera adds no menu items.
        /// </summary>
        public virtual IList<ToolStripItem> MakeMenuOptions()
        {
            return new List<ToolStripItem>();
        }

        #endregion

        #region Events

        public event EventHandler<CaptureEventArgs> CaptureEvent;
        public event EventHandler<ErrorMsgEventArgs> ErrorEvent;
        public event EventHandler<NotificationEventArgs> NotificationMessage;
        public event EventHandler<FrameDisplayEventArgs> BeforeFrameDisplay;
        /// <summary>
        /// Raised again from the pipeline's own FrameCaptured event, with this provider as the
        /// sender.
        /// </summary>
        public event EventHandler<FrameCapturedEventArgs> FrameCaptured;

        /// <summary>
        /// Handlers run synchronously on the calling thread; StopCapture raises StoppingCapture
        /// while holding the capture lock.
        /// </summary>
        protected void SendCaptureEvent(CaptureEvents captureEvent, string detail = null, object tag = null)
        {
            CaptureEvent?.Invoke(this, new CaptureEventArgs { CaptureEvent = captureEvent, Detail = detail, Tag = tag });
        }

        protected virtual void OnNotificationMessage(NotificationEventArgs e)
        {
            NotificationMessage?.Invoke(this, e);
        }

        /// <summary>
        /// Logs the exception and passes it on through ErrorEvent.
        /// </summary>
        protected void ReportException(Exception ex, string message)
        {
            // When no message is given, the exception's own text is used for both the log entry
            // and the ErrorEvent.
            Logger.Error(ex, message ?? ex.Message);
            ErrorEvent?.Invoke(this, new ErrorMsgEventArgs { Message = message ?? ex.Message, Exception = ex });
        }

        #endregion

        #region Device

        public CaptureControl CaptureControl => _captureControl;

        /// <summary>
        /// Opening and closing share one lock, so a close cannot run while the device and its
        /// controls are being set up.
        /// </summary>
        public virtual void OpenDevice(DeviceTagData dtd)
        {
            lock (_deviceOpenCloseLock)
            {
                OpenDeviceImpl(dtd);
            }
        }

        private void OpenDeviceImpl(DeviceTagData dtd)
        {
            Logger.LogStart();
            SendCaptureEvent(CaptureEvents.OpeningDevice, dtd.DeviceName);
            // Only the first open creates the pipeline; later opens reuse it, which keeps each
            // handler subscribed once.
            if (ImageProvider == null)
            {
                ImageProvider = CreateImageProviderAndHookupEvents();
                ImageProvider.ImageReadyEvent += ImageProviderOnImageReady;
                // Update events take the same path as ready events, so either one makes
                // UpdateFrame fetch a frame.
                ImageProvider.ImageUpdateEvent += ImageProviderOnImageReady;
                ImageProvider.NotificationMessage += ImageProviderOnNotificationMessage;
                ImageProvider.DrainingWriteQueue += ImageProviderOnDrainingWriteQueue;
                ImageProvider.FrameCaptured += ImageProviderOnFrameCaptured;
            }

            SetupDevice(dtd);
            // SetupDevice may leave no device open; then no controls are built and DeviceChanged
            // is not sent.
            if (!HasDevice())
            {
                Logger.LogEnd("No device opened");
                return;
            }

            BuildCaptureControl();
            SendCaptureEvent(CaptureEvents.DeviceChanged, DeviceName);
            Logger.LogEnd();
        }

        /// <summary>
        /// Replaces any previous control set: the old one is disposed and a new one is filled
        /// category by category, skipping null entries.
        /// </summary>
        private void BuildCaptureControl()
        {
            _captureControl?.Dispose();
            var controls = GetControls();
            var captureControl = new CaptureControl(DeviceName, ProviderDescription);
            foreach (var category in controls)
            {
                foreach (var control in category.Controls.Where(x => x != null))
                {
                    captureControl.AddControl(category.Name, control);
                }
            }

            // When several controls of one type are present, the first found is taken as the
            // output format chooser or the colour space control.
            var all = captureControl.GetControls().ToList();
            _outputFormatChooser = all.OfType<OutputFormatChooser>().FirstOrDefault();
            _colourSpaceControl = all.OfType<IColourSpaceControl>().FirstOrDefault();
            // The formats that can be written follow the colour space (e.g. SER takes mono and
            // Bayer frames, not RGB32).
            if (_colourSpaceControl != null)
                _colourSpaceControl.Changed += (sender, args) => InitializeOutputFormats();
            // Assigned before Refresh and the restore, because RestoreControlState works through
            // this field.
            _captureControl = captureControl;
            // As the control panel does before it shows them: features read their ranges and
            // values from the camera before the saved values are set.
            captureControl.Refresh();

            // Saved values go in after Refresh; InitializeOutputFormats runs last so the format
            // list matches the colour space as restored, even when no Changed event fired during
            // the restore.
            if (PersistCaptureControls)
            {
                RestoreControlState();
            }
            InitializeOutputFormats();
        }

        /// <summary>
        /// Does nothing unless both the chooser and the colour space control exist; otherwise the
        /// live view setting is applied first, then the colour space's id, element size, unpacked
        /// bits and planes.
        /// </summary>
        private void InitializeOutputFormats()
        {
            if (_outputFormatChooser == null || _colourSpaceControl == null)
                return;
            _outputFormatChooser.UpdateForLiveView(LiveView);
            _outputFormatChooser.Initialize(_colourSpaceControl.ColourSpaceId, _colourSpaceControl.BytesPerPixelElement, GetUnpackedBpp(), _colourSpaceControl.ColorPlanes);
        }

        public virtual void CloseDevice()
        {
            lock (_deviceOpenCloseLock)
            {
                CloseDeviceImpl();
            }
        }

        /// <summary>
        /// Capture is stopped before preview, so the writer is finished while frames still flow;
        /// control values are saved while the device is still reported as open, and OnDeviceClosed
        /// runs only after the controls are gone. StopCapture takes the capture lock while the
        /// open/close lock is held.
        /// </summary>
        private void CloseDeviceImpl()
        {
            Logger.LogStart();
            SendCaptureEvent(CaptureEvents.DeviceClosing);
            if (Capturing)
            {
                StopCapture();
            }
            if (Previewing)
            {
                StopPreview("Closing device");
            }

            if (_captureControl != null)
            {
                if (PersistCaptureControls && HasDevice())
                {
                    SaveControlState();
                }
                _captureControl.Dispose();
                _captureControl = null;
            }
            // Cleared together with the controls, so PrepareToCapture and InitializeOutputFormats
            // do nothing until the next open builds them again.
            _outputFormatChooser = null;
            _colourSpaceControl = null;

            OnDeviceClosed();
            SendCaptureEvent(CaptureEvents.DeviceClosed);
            Logger.LogEnd();
        }

        /// <summary>
        /// One file per provider and device name, under the user's application data folder.
        /// Characters not allowed in file names become underscores: provider "Provider X" with
        /// device "Cam/1" gives "Provider X Cam_1.txt". Two devices that report the same names
        /// share one file.
        /// </summary>
        private string ControlStateFileName
        {
            get
            {
                var name = $"{ProviderDescription} {DeviceName}";
                name = new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenreVia", "CameraState", name + ".txt");
            }
        }

        /// <summary>
        /// Write failures are logged as warnings and swallowed, so closing the device carries on
        /// regardless.
        /// </summary>
        private void SaveControlState()
        {
            try
            {
                var fileName = ControlStateFileName;
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                using (var sw = new StreamWriter(fileName))
                {
                    _captureControl.SaveState(sw);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Saving camera control values");
            }
        }

        /// <summary>
        /// A missing file means nothing to restore. The values read are applied in two calls, the
        /// stop-preview properties before the others; any failure is logged as a warning only.
        /// </summary>
        private void RestoreControlState()
        {
            try
            {
                var fileName = ControlStateFileName;
                if (!File.Exists(fileName))
                    return;
                var values = CaptureControl.ReadValues(File.ReadAllLines(fileName));
                _captureControl.SetStopPreviewProperties(values);
                _captureControl.SetNotStopPreviewProperties(values);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Restoring camera control values");
            }
        }

        public virtual bool IsVirtual => false;

        /// <summary>
        /// IntPtr.Zero while no pipeline exists.
        /// </summary>
        public IntPtr CameraHandle => ImageProvider?.CameraHandle ?? IntPtr.Zero;

        public virtual IEnumerable<int> GetGainsOfInterest()
        {
            // Empty while no pipeline exists.
            return ImageProvider?.GetGainsOfInterest() ?? Enumerable.Empty<int>();
        }

        #endregion

        #region Preview

        public bool Previewing { get; private set; }

        /// <summary>
        /// Any display is kept for frames; it serves as the dialog owner only when it is also an
        /// IPreviewHost, otherwise that field becomes null.
        /// </summary>
        public void Initialize(IImageDisplay previewTargetWindow)
        {
            _display = previewTargetWindow;
            _previewTargetWindow = previewTargetWindow as IPreviewHost;
        }

        /// <summary>
        /// Returns quietly when preview is already running or no device is open.
        /// </summary>
        public virtual void StartPreview()
        {
            if (Previewing || ImageProvider == null || !HasDevice())
                return;
            Logger.LogStart();
            // A camera may set its own defaults as it starts (BriroBex: gain and black level), for
            // the controls to override: the values they hold go again once it runs.
            var held = CaptureControl.ReadValues(GetCameraSettings().Split('\r', '\n'));
            ImageProvider.Start();
            Previewing = true;
            _captureControl.SetNotStopPreviewProperties(held);
            SendCaptureEvent(CaptureEvents.StartPreview);
            Logger.LogEnd();
        }

        /// <summary>
        /// A no-op when preview is not running; the reason is logged and sent as the event detail.
        /// </summary>
        public virtual void StopPreview(string reason)
        {
            if (!Previewing)
                return;
            Logger.LogStart();
            Logger.Info($"Stopping preview: {reason}");
            ImageProvider.Stop();
            Previewing = false;
            SendCaptureEvent(CaptureEvents.StopPreview, reason);
            Logger.LogEnd();
        }

        /// <summary>
        /// A null property name or exception leaves its part of the message empty instead of
        /// throwing.
        /// </summary>
        public void ReportStartupError(PropertyName name, string oldValue, string newValue, Exception exception)
        {
            var message = $"The camera failed to start after changing {name?.DisplayName} from '{oldValue}' to '{newValue}': {exception?.Message}";
            Logger.Error(exception, message);
            ErrorEvent?.Invoke(this, new ErrorMsgEventArgs { Message = message, Exception = exception });
        }

        /// <summary>
        /// Reads true while no pipeline exists, and setting it then does nothing. Otherwise the
        /// value goes to the pipeline and the chooser, so the offered formats follow live view, and
        /// LiveViewChanged is raised.
        /// </summary>
        public virtual bool LiveView
        {
            get => ImageProvider?.LiveView ?? true;
            set
            {
                if (ImageProvider == null)
                    return;
                ImageProvider.LiveView = value;
                _outputFormatChooser?.UpdateForLiveView(value);
                SendCaptureEvent(CaptureEvents.LiveViewChanged);
            }
        }

        /// <summary>
        /// UpdateFrame reads this once per frame, so a change made meanwhile takes effect from the
        /// next frame.
        /// </summary>
        public IFrameTransform FrameTransform { get; set; }

        /// <summary>
        /// Shows each new frame; the display hands the frame over to the UI thread itself.
        /// </summary>
        private void ImageProviderOnImageReady(object sender, EventArgs e)
        {
            UpdateFrame();
        }

        /// <summary>
        /// Takes the newest frame, runs the frame transform on it and hands it to the display,
        /// which takes over the frame reference.
        /// </summary>
        public virtual void UpdateFrame()
        {
            // Suppressed updates leave the frame with the pipeline; CaptureSingleFrame relies on
            // this to take the frame itself.
            if (_suppressImageUpdate > 0 || ImageProvider == null)
                return;
            var transform = FrameTransform;
            var frameRef = ImageProvider.GetPreviewFrame(GetCameraSettings, transform != null, true);
            if (frameRef == null)
                return;
            var display = _display;
            try
            {
                var frame = frameRef.Frame;
                // Recorded before the display check, so GetVideoSize and GetCaptureSize learn the
                // size even when no display is set or the transform rejects the frame.
                _lastFrameSize = new Size(frame.Info.Width, frame.Info.Height);
                // The frame is dropped when there is no display, or when a transform that wants
                // frames reports false from TransformFrame; it is released here because nobody
                // else will take it.
                if (display == null || (transform != null && transform.WantsFrame && !transform.TransformFrame(frame)))
                {
                    frameRef.Dispose();
                    return;
                }
                BeforeFrameDisplay?.Invoke(this, new FrameDisplayEventArgs(frame));
            }
            catch
            {
                frameRef.Dispose();
                throw;
            }
            // Outside the try block: from here the display owns the reference, and its own
            // failures do not release the frame a second time.
            display.DisplayFrame(frameRef);
        }

        /// <summary>
        /// Returns null when no controls exist; otherwise the text that SaveState writes for the
        /// current control values.
        /// </summary>
        private string GetCameraSettings()
        {
            var controls = _captureControl;
            if (controls == null)
                return null;
            using (var sw = new StringWriter())
            {
                controls.SaveState(sw);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Drops the frame waiting for display and clears the display.
        /// </summary>
        protected void SendBlankFrame()
        {
            // The pipeline is asked to release its waiting frame; the display is cleared only when
            // it is also an IDisplayFrameSink.
            ImageProvider?.ReleaseImage();
            (_display as IDisplayFrameSink)?.Clear();
        }

        public void SuppressImageUpdate()
        {
            // Interlocked, since frames arrive on other threads. Two Suppress calls leave the
            // count at 2, and one Restore leaves it at 1, still suppressed.
            Interlocked.Increment(ref _suppressImageUpdate);
        }

        public void RestoreImageUpdate()
        {
            // A Restore with no matching Suppress would go to -1; it is put back to 0 so the next
            // Suppress takes effect at once.
            if (Interlocked.Decrement(ref _suppressImageUpdate) < 0)
                Interlocked.Exchange(ref _suppressImageUpdate, 0);
        }

        /// <summary>
        /// Null until a preview frame has been taken.
        /// </summary>
        public Size? GetVideoSize() => _lastFrameSize;

        public virtual void RenderFile(string p)
        {
            throw new NotSupportedException("This camera cannot play files");
        }

        public virtual void RenderFileToFile(string p)
        {
            throw new NotSupportedException("This camera cannot play files");
        }

        #endregion

        #region Capture

        public bool Capturing { get; private set; }

        public int CapturedFrameCount => ImageProvider?.CapturedFrameCount ?? 0;

        /// <summary>
        /// Creates and initialises the writer chosen by the output format control for the current
        /// colour space and frame size.
        /// </summary>
        public virtual bool PrepareToCapture(IFileNameProvider fileNameProvider)
        {
            // Returns false without an open device, the pipeline, or both format and colour space
            // controls.
            if (ImageProvider == null || !HasDevice() || _outputFormatChooser == null || _colourSpaceControl == null)
                return false;
            try
            {
                _fileNameProvider = fileNameProvider;
                // Throws when the size is unknown; the catch below turns that into a reported
                // error and a false result.
                var size = GetCaptureSize();
                var writer = _outputFormatChooser.GetWriter();
                writer.Initialize(fileNameProvider, GetSaveColourSpaceId(), size.Width, size.Height,
                    _colourSpaceControl.BytesPerPixelElement, GetUnpackedBpp(), _colourSpaceControl.ColorPlanes, DeviceName);
                // Any writer left from an earlier PrepareToCapture is disposed before the new one
                // replaces it. If the new writer fails to initialise, the old one stays in place.
                ImageProvider.CaptureWriter?.Dispose();
                ImageProvider.CaptureWriter = writer;
                return true;
            }
            catch (Exception ex)
            {
                ReportException(ex, "Preparing to capture");
                return false;
            }
        }

        /// <summary>
        /// Order of preference: the device's resolution control, then the last preview frame's
        /// size, otherwise an exception. With no resolution control and a last frame of 1280x960,
        /// captures are sized 1280x960.
        /// </summary>
        private Size GetCaptureSize()
        {
            var resolution = _captureControl?.Find(CommonPropertyIDs.Resolution) as IResolution;
            if (resolution != null)
                return resolution.GetSize();
            if (_lastFrameSize.HasValue)
                return _lastFrameSize.Value;
            throw new InvalidOperationException("The capture size is not known");
        }

        /// <summary>
        /// Needs a writer from PrepareToCapture and no capture running; otherwise returns false.
        /// Counts are reset before the pipeline is started, and StartCapture is sent after the lock
        /// is released.
        /// </summary>
        public virtual bool RunCapture(int? frameCountLimit)
        {
            lock (_captureLock)
            {
                if (Capturing || ImageProvider?.CaptureWriter == null)
                    return false;
                ImageProvider.ResetCounts();
                ImageProvider.OnStartCapture(_colourSpaceControl.GetCurrentColourSpace(), GetCaptureSize(), frameCountLimit);
                _captureStart = DateTime.UtcNow;
                Capturing = true;
            }
            SendCaptureEvent(CaptureEvents.StartCapture);
            return true;
        }

        /// <summary>
        /// Waits for the queued frames to be written, then finishes and releases the writer.
        /// </summary>
        public virtual bool StopCapture()
        {
            // Taken inside the lock and finished outside it, so a slow finish does not hold the
            // capture lock.
            ICaptureFileWriter writer;
            lock (_captureLock)
            {
                if (!Capturing)
                    return false;
                SendCaptureEvent(CaptureEvents.StoppingCapture);
                ImageProvider.BeforeStopCapture();
                ImageProvider.OnStopCapture();
                writer = ImageProvider.CaptureWriter;
                ImageProvider.CaptureWriter = null;
                Capturing = false;
                _captureStop = DateTime.UtcNow;
            }

            // When Finish throws, OnCaptureComplete is skipped and the error is reported, but the
            // writer is still disposed, StopCapture is sent and true is returned.
            try
            {
                writer?.Finish();
                _fileNameProvider?.OnCaptureComplete();
            }
            catch (Exception ex)
            {
                ReportException(ex, "Finishing capture file");
            }
            finally
            {
                writer?.Dispose();
            }
            SendCaptureEvent(CaptureEvents.StopCapture);
            return true;
        }

        public virtual bool IsPaused => ImageProvider?.IsPaused ?? false;

        /// <summary>
        /// Toggles the pipeline's pause flag; the event sent names the new state.
        /// </summary>
        public virtual void PauseUnpause()
        {
            if (ImageProvider == null)
                return;
            ImageProvider.IsPaused = !ImageProvider.IsPaused;
            SendCaptureEvent(ImageProvider.IsPaused ? CaptureEvents.Pause : CaptureEvents.Resume);
        }

        public void InitializeCounters()
        {
            ImageProvider?.ResetCounts();
        }

        public void WriteCaptureHistogram(string filename)
        {
            ImageProvider?.WriteCaptureHistogram(filename);
        }

        /// <summary>
        /// Writes the newest preview frame (or the previous one, if allowed and no new frame
        /// arrives) to a still image file.
        /// </summary>
        public virtual bool CaptureSingleFrame(IFileNameProvider fnp, bool allowPreviousFrame, CancellationToken cancellationToken)
        {
            // Preview updates are suppressed so the display cannot take the frame first. The
            // pipeline is polled every 10 ms for at most 10 seconds, about 1000 tries, and stops
            // early on cancellation. A timeout or cancellation returns false without reporting an
            // error.
            if (ImageProvider == null || !HasDevice())
                return false;
            FrameReference frameRef = null;
            SuppressImageUpdate(); // else the preview takes each new frame first
            try
            {
                var timeout = DateTime.UtcNow.AddSeconds(10);
                while (frameRef == null && !cancellationToken.IsCancellationRequested && DateTime.UtcNow < timeout)
                {
                    frameRef = ImageProvider.GetPreviewFrame(GetCameraSettings, true, !allowPreviousFrame);
                    if (frameRef == null)
                        Thread.Sleep(10);
                }
                if (frameRef == null)
                    return false;
                WriteStill(fnp, frameRef);
                // Cleared once WriteStill has taken the reference, so the finally block does not
                // release it again.
                frameRef = null;
                return true;
            }
            catch (Exception ex)
            {
                ReportException(ex, "Capturing single frame");
                return false;
            }
            finally
            {
                frameRef?.Dispose();
                RestoreImageUpdate();
            }
        }

        /// <summary>
        /// Writes the frame (and releases the reference) with a still writer suited to its format.
        /// </summary>
        private void WriteStill(IFileNameProvider fnp, FrameReference frameRef)
        {
            // With both controls present, the writer follows the chooser and the current colour
            // space; otherwise it is picked from the frame's own format. Either way, its size and
            // pixel layout come from the frame info.
            var info = frameRef.Frame.Info;
            var writer = _outputFormatChooser != null && _colourSpaceControl != null
                ? CaptureFileWriter(_outputFormatChooser, _colourSpaceControl.GetCurrentColourSpace())
                : OutputFormatChooser.GetWriter(info);
            using (writer)
            {
                writer.Initialize(fnp, info.ColourSpaceId, info.Width, info.Height, info.BytesPerPixelElement, info.EffectiveBitDepth, info.ColorPlanes, DeviceName);
                writer.WriteFrame(frameRef);
                writer.Finish();
            }
            fnp.OnCaptureComplete();
        }

        public ICaptureFileWriter CreateSnapshotWriter(string fnpExtension)
        {
            // The extension is normalised first: ".PNG" becomes "png" and is compared with each
            // non-video format's extension in the same form.
            var ext = (fnpExtension ?? "").Trim('.').ToLowerInvariant();
            var info = OutputFormatChooser.GetAvailableOutputFormats()
                .FirstOrDefault(x => !x.IsVideo && x.Extension.Trim('.').ToLowerInvariant() == ext);
            // An unmatched extension falls back to the writer for the chosen output format and
            // current colour space.
            if (info == null)
                return CaptureFileWriter(_outputFormatChooser, _colourSpaceControl.GetCurrentColourSpace());
            // Created through its parameterless constructor and returned uninitialised; the caller
            // must call Initialize before writing frames.
            return (ICaptureFileWriter)Activator.CreateInstance(info.GetWriterType());
        }

        /// <summary>
        /// Takes one still exposure; with a file name provider the frame is also saved. The caller
        /// owns the returned frame.
        /// </summary>
        public async Task<BufferFrame> CaptureStillFrame(IFileNameProvider fnp, CancellationToken token)
        {
            // CapturingFrame is sent before the exposure; if the exposure throws,
            // CaptureFrameComplete is not sent.
            SendCaptureEvent(CaptureEvents.CapturingFrame);
            var frame = await CaptureStillFrameImpl(token);
            // A null frame, or no file name provider, skips saving, and the frame is returned as
            // is.
            if (frame != null && fnp != null)
            {
                WriteStill(fnp, new FrameReference(frame));
            }
            SendCaptureEvent(CaptureEvents.CaptureFrameComplete);
            return frame;
        }

        #endregion

        #region Status

        /// <summary>
        /// Live mode, exposure state and frame rate are always filled; pipeline figures only while
        /// a pipeline exists.
        /// </summary>
        public virtual DeviceStatus GetStatus(bool updateAll)
        {
            var status = new DeviceStatus
            {
                LiveMode = LiveView,
                Exposing = Exposing,
                TargetFrameRate = ActualFrameRate
            };
            var imageProvider = ImageProvider;
            if (imageProvider == null)
                return status;

            status.FrameProgress = imageProvider.FramePercentComplete;
            var additional = imageProvider.AdditionalStats;
            if (additional != null)
            {
                status.AdditionalInfo = additional.Info;
                status.ThermalStats = additional.ThermalStatus;
            }
            // After a capture the full status gives the frames and time of the capture that ended.
            if (Capturing || (updateAll && _captureStop > _captureStart))
            {
                status.CapturedFrames = imageProvider.CapturedFrameCount;
                status.DroppedFrames = imageProvider.BadFrameCount;
                status.Elapsed = (Capturing ? DateTime.UtcNow : _captureStop) - _captureStart;
            }
            return status;
        }

        #endregion

        #region Image provider events

        private void ImageProviderOnNotificationMessage(object sender, NotificationEventArgs e)
        {
            OnNotificationMessage(e);
        }

        private void ImageProviderOnDrainingWriteQueue(object sender, DrainWriteQueueEventArgs e)
        {
            SendCaptureEvent(CaptureEvents.DrainingWriteQueue, null, e);
        }

        private void ImageProviderOnFrameCaptured(object sender, FrameCapturedEventArgs e)
        {
            FrameCaptured?.Invoke(this, e);
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            // Set before any cleanup, so a repeated Dispose does nothing even if closing fails.
            _disposed = true;
            // With disposing false nothing is cleaned up here.
            if (!disposing)
                return;
            try
            {
                // Failures while closing are only logged, so the pipeline is still disposed
                // afterwards.
                if (HasDevice())
                    CloseDevice();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Closing device on dispose");
            }
            ImageProvider?.Dispose();
            ImageProvider = null;
        }
    }
}
