/*
 * Runs a DirectShow camera as a frame source: the constructor builds a filter graph around the
 * device's capture filter, and starting capture renders the preview stream through a sample
 * grabber whose callback is given this proxy as its Transform. TransformFrame puts each incoming
 * frame into a single slot, `_lastFrame`, guarded by `_lock`, and GrabFrame waits for that slot
 * and empties it. All graph setup, teardown and dropped-frame queries are run synchronously on the
 * dispatcher thread captured at construction. If the preview stream fails to render in the
 * configured mode, the other available modes are tried in order of similarity. Device controls are
 * wrapped before they reach the UI, and the colour space control also decides the grabber's media
 * subtype.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Interfaces;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Utilities;
using RenreVia.Cameras.NewDirectShow;
using RenreVia.Base;
using DirectShowLib;
using System.Windows.Threading;

namespace RenreVia.Cameras.DS3
{
    class DS3CameraProxy : CameraProxyBase, IFrameTransform, IWithROIRect, IFrameTransformCapabilities
    {
        private readonly DeviceTagData _dtd;
        private CaptureGraphBuilder _previewGraph;
        private IMediaControl _mediaControl;
        private ISampleGrabber _sampleGrabber;
        private SampleGrabberCallback _grabberCallback;
        private VideoWindow _videoWindow;
        private StreamConfig _streamConfig;
        /// <summary>
        /// Single-slot handoff from TransformFrame (producer) to GrabFrame (consumer); read and
        /// written only under `_lock`. A newer frame replaces one that was never taken, and that
        /// counts as a drop.
        /// </summary>
        private BufferFrame _lastFrame;
        private readonly object _lock = new object();
        /// <summary>
        /// Unwrapped colour space control, kept so BuildSampleGrabber can read the selected format
        /// when it builds each grabber.
        /// </summary>
        private IDiscreteValuePropertyControl _rawColourControl;
        private ProxyColourSpaceControl _proxyColourSpaceControl;
        private IMediaEventEx _mediaEventEx;
        /// <summary>
        /// WM_USER + 1; the graph posts its event notifications to the hidden form with this
        /// message id.
        /// </summary>
        public const int WM_FGNOTIFY = 0x0401;
        private Form _form = new Form(); // This form is used as a parent for the captureGraph window, so that default positioning works properly. No special reason to keep a ref to it.
        private DroppedFrames _droppedFrames;
        /// <summary>
        /// Frames overwritten in `_lastFrame` before GrabFrame took them; reset on each
        /// SetupGrabThread.
        /// </summary>
        private int _framesDroppedInTransform;
        /// <summary>
        /// Thread that built the graph; later DirectShow work is marshalled back onto it with
        /// RunSyncInUIThread.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private IPreviewControl _previewControl;
        /// <summary>
        /// Mode that last rendered on the first attempt; Order compares the next target mode with
        /// it to guess which setting is changing.
        /// </summary>
        private ModeInfo _lastMode;
        /// <summary>
        /// Driver drop count at the previous query, so only the increase is passed to
        /// DroppedFrameLogger.
        /// </summary>
        private int _lastDroppedFrames;

        /// <summary>
        /// Order matters here: the form must have a real handle before VideoWindow and
        /// SetNotifyWindow receive it. The graph, its control and event interfaces and the video
        /// window all come from one FilterGraph COM object.
        /// </summary>
        public DS3CameraProxy(DeviceTagData dtd) : base(dtd)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _form.ShowInTaskbar = false;
            // Keeps the form off-screen during the brief Show below.
            _form.Location = new Point(-10000, -10000);
            _form.StartPosition = FormStartPosition.Manual;
            // Needs a call of Show/Hide in order for the handle to get a valid Handle value, otherwise the SetOwner calls will fail
            _form.Show();
            _form.Hide();
            _dtd = dtd;
            var directShowGraph = (IGraphBuilder)new FilterGraph();
            _previewGraph = new CaptureGraphBuilder((ICaptureGraphBuilder2)new CaptureGraphBuilder2(), directShowGraph);
            _mediaControl = directShowGraph as IMediaControl;
            _videoWindow = new VideoWindow((IVideoWindow)directShowGraph, _form.Handle);
            _mediaEventEx = (IMediaEventEx)directShowGraph;
            _mediaEventEx.SetNotifyWindow(_form.Handle, WM_FGNOTIFY, IntPtr.Zero);
            
            // The capture filter is looked up by the device tag, which is expected to be a string;
            // the graph is rendered later, in StartDirectShowFrameSource.
            IBaseFilter sourceFilter = DeviceEnumerator<DS3CaptureProvider>.GetCaptureFilter(_dtd.DeviceTag as string);
            _previewGraph.SetSource(sourceFilter);
        }

        /// <summary>
        /// Notifications are detached first, so the graph posts no events to a form that is
        /// closing. COM interfaces are released before the graph builder and then the form, and
        /// each field is nulled so a second Dispose finds nothing to release.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Logger.LogStart(LogLevel.Everything);
            _mediaEventEx?.SetNotifyWindow(IntPtr.Zero, WM_FGNOTIFY, IntPtr.Zero);
            _videoWindow?.Close();
            _lastFrame?.Release();
            _lastFrame = null;
            _droppedFrames?.Dispose();
            _droppedFrames = null;
            _videoWindow?.Dispose();
            _videoWindow = null;
            if (_mediaControl != null)
            {
                if (Marshal.IsComObject(_mediaControl)) Marshal.ReleaseComObject(_mediaControl);
                _mediaControl = null;
            }

            if (_mediaEventEx != null)
            {
                if (Marshal.IsComObject(_mediaEventEx)) Marshal.ReleaseComObject(_mediaEventEx);
                _mediaEventEx = null;
            }

            _streamConfig?.Dispose();
            _streamConfig = null;

            _previewGraph?.Dispose();
            _previewGraph = null;

            _form?.Close();
            _form = null;
            
            base.Dispose(disposing);
            Logger.LogEnd(LogLevel.Everything);
        }

        /// <summary>
        /// Builds the controls from the graph through CaptureControlFactory. Cameras without a
        /// usable colour space control are rejected. The video format, camera and image categories
        /// are regrouped under new names, with every control passed through ProxyControl, and an
        /// AVI output chooser and a filter-properties button are added.
        /// </summary>
        protected override ControlMap GetControlsImpl(IPreviewControl previewControl)
        {
            _previewControl = previewControl;
            var fullMap = new ControlMap();
            var factory = new CaptureControlFactory(_previewGraph, previewControl, Name, null);
            factory.Execute(fullMap);

            var catVideo = fullMap.GetCategory(CategoryNames.VideoFormat);
            var catCamera = fullMap.GetCategory(CategoryNames.CameraControl);
            var catImage = fullMap.GetCategory(CategoryNames.VideoProcAmp);

            // Throws, rather than returning a partial map, when IsUnsupported finds no usable
            // format control.
            if (IsUnsupported(catVideo))
            {
                throw new CameraNotSupportedException("This camera does not provide control over resolution and colour space. It cannot be used in this version of RenreVia.");
            }

            var modifiedMap = new ControlMap();
            modifiedMap.Add(CategoryNames.CaptureFormatAndArea, catVideo.Select(ProxyControl).ToList());
            modifiedMap.Add(CategoryNames.CameraControls, catCamera.Select(ProxyControl).ToList());
            modifiedMap.Add(CategoryNames.ImageControls, catImage.Select(ProxyControl).ToList());

            // Add file format options to the Capture category
            modifiedMap.GetCategory(CategoryNames.CaptureFormatAndArea).Add(new OutputFormatChooser(".avi"));

            var props = new PropertyPageSource(ControlNames.VideoCaptureFilter.DisplayName, _previewGraph.Source, previewControl, IntPtr.Zero, false);
            // The button goes first in the image category; this guard leaves it out if that
            // category is not in the map.
            if (modifiedMap.ContainsKey(CategoryNames.ImageControls))
            {
                modifiedMap.GetCategory(CategoryNames.ImageControls).Insert(0, new ShowFilterPropertiesControl(props));
            }

            return modifiedMap;

        }

        /// <summary>
        /// Wraps a factory control so that the UI reaches the DirectShow objects only on the
        /// thread that made them; the colour space control is kept, as the sample grabber's media
        /// type follows it, and is also shown as the proxy's colour space.
        /// </summary>
        private IBasePropertyControl ProxyControl(IBasePropertyControl control)
        {
            // Checked before the switch because the colour control is also an
            // IDiscreteValuePropertyControl and would otherwise get the generic discrete wrapper.
            // That would leave `_rawColourControl` unset, and the grabber would fall back to
            // RGB24.
            if (control.Id == CommonPropertyIDs.ColourSpace && control is IDiscreteValuePropertyControl colour)
            {
                _rawColourControl = colour;
                return _proxyColourSpaceControl = new ProxyColourSpaceControl(colour);
            }

            switch (control)
            {
                // Cases are matched top to bottom. A control that implements both an exposure
                // interface and the plain int or double interface gets the exposure wrapper.
                case IResolution resolution:
                    return new ResolutionProxy(resolution);
                case IIntExposureProperty intExposure:
                    return new ExposureIntThreadProxy(intExposure);
                case IDoubleExposureProperty doubleExposure:
                    return new ExposureDoubleThreadProxy(doubleExposure);
                case IIntPropertyControl intControl:
                    return new IntPropertyControlThreadProxy(intControl);
                case IDoublePropertyControl doubleControl:
                    return new DoublePropertyControlThreadProxy(doubleControl);
                case IDiscreteValuePropertyControl discrete:
                    return new DiscretePropertyControlThreadProxy(discrete);
                // Controls of any other kind are passed through unwrapped.
                default:
                    return control;
            }
        }

        /// <summary>
        /// Returns true when the video format category is null or empty, has no colour space
        /// control of the discrete kind, or that control offers no values.
        /// </summary>
        private static bool IsUnsupported(List<IBasePropertyControl> catVideo)
        {
            // No video format controls
            // No Size or ColourSace controls

            if (catVideo == null || catVideo.Count == 0)
            {
                return true;
            }
            
            var catFormat = catVideo.Find(x => x.Id == CommonPropertyIDs.ColourSpace) as IDiscreteValuePropertyControl;
            if (catFormat == null)
            {
                return true;
            }

            if (!catFormat.AvailableValues.Any())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the slot under the lock so the first GrabFrame can't return a frame left over
        /// from an earlier session, resets the transform drop count, then blocks until the graph
        /// has started on the dispatcher thread.
        /// </summary>
        protected override void SetupGrabThread()
        {
            lock (_lock)
            {
                _lastFrame?.Release();
                _lastFrame = null;
            }
            _framesDroppedInTransform = 0;
            _dispatcher.RunSyncInUIThread(StartDirectShowFrameSource);
        }

        /// <summary>
        /// Steps run in this order: the stream config is needed by RenderStream, the graph must be
        /// rendered before StartAt and Run, and dropped-frame tracking needs the stream's frame
        /// rate. Any failure is tagged with camera details and rethrown with its stack trace
        /// intact.
        /// </summary>
        private void StartDirectShowFrameSource()
        {
            try
            {
                Logger.LogStart(LogLevel.Debug);
                var interfaceAmStreamConfig = _previewGraph.FindInterface<IAMStreamConfig>();
                if (interfaceAmStreamConfig == null)
                {
                    // A camera without IAMStreamConfig can't be started at all.
                    throw new InvalidOperationException("No IAmStreamConfig Interface provided by this camera - RenreVia cannot proceed.");
                }

                _streamConfig = new StreamConfig(interfaceAmStreamConfig);
                RenderStream();
                _previewGraph.StartAt(PinDirection.Output, PinCategory.Preview, MediaType.Video, long.MaxValue);
                _grabberCallback?.Initialize();
                _videoWindow.SetupVideoWindow(new Rectangle(0, 0, 10, 10));
                if (_mediaControl != null)
                {
                    DsError.ThrowExceptionForHR(_mediaControl.Run());
                }

                InitializedDroppedFrames();
                Logger.LogEnd(LogLevel.Debug);
            }
            catch (Exception ex)
            {
                ex.Data["Category"] = "Camera";
                ex.Data["SubCategory"] = this.DeviceTagData.DeviceEnumerator.ProviderDescription;
                ex.Data["Device"] = this.DeviceTagData.DeviceName;
                Logger.Error(ex, "Starting DirectShow backend");
                throw;
            }
        }

        /// <summary>
        /// Tries the current mode first. On failure it tears the graph down, discards that grabber
        /// and tries each other mode in the order given by Order, setting each mode before
        /// rendering with a fresh grabber. It throws once every mode has failed.
        /// </summary>
        private void RenderStream()
        {
            var targetMode = _streamConfig.GetMode();
            try
            {
                _previewGraph.RenderStream(PinCategory.Preview, BuildSampleGrabber(), null, "Sample Grabber");
                Logger.Debug("capture graph rendered to frame filter and preview sink");
                _lastMode = targetMode;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Rendering preview graph in mode {targetMode}");
                OnNotificationMessage(new NotificationEventArgs(new NotificationMessage($"Camera failed to start in {targetMode}, trying alternate modes.")));
                _previewGraph.TearDown();
                ReleaseSampleGrabber();

                // The target mode is filtered out because it has just failed.
                foreach (var alternativeMode in Order(targetMode, _streamConfig.GetAvailableModes()).Where(x => x != targetMode))
                {
                    Logger.Info($"Retrying preview graph render in mode {alternativeMode}");
                    _streamConfig.SetMode(alternativeMode);
                    try
                    {
                        _previewGraph.RenderStream(PinCategory.Preview, BuildSampleGrabber(), null, "Sample Grabber");
                        Logger.Debug("capture graph rendered to frame filter and preview sink");
                        return;
                    }
                    catch (Exception ex2)
                    {
                        Logger.Error(ex2, $"Re-rendering preview graph in mode {targetMode}");
                        _previewGraph.TearDown();
                        ReleaseSampleGrabber();
                    }
                }
                // Reached only when every alternative failed, or there were none besides the
                // target.
                throw new Exception("Tried to start camera in all available modes and nothing worked. Giving up.");
            }
        }

        /// <summary>
        ///     In the case of a failure, selecting a new format to test.
        ///     Aims to quickly find a format that works, by working out
        ///     which aspects are changing from the last format that was requested. Camera drivers
        ///     usually allow changing one thing at a time, so we initially look at modes that change
        ///     the same variable that was changing every time we set a mode.
        /// </summary>
        private IEnumerable<ModeInfo> Order(ModeInfo targetMode, List<ModeInfo> availableModes)
        {
            // Rank possible formats by what differs most from the format we just tried
            // If it's just compression changing, get them out first etc
            if (_lastMode == null)
            {
                return availableModes;
            }
            if (_lastMode.Compression != targetMode.Compression)
            {
                return OrderBySimilarity(targetMode, availableModes.Where(x => x.Compression == targetMode.Compression), availableModes.Where(x => x.Compression != targetMode.Compression));
            }
            if (_lastMode.FrameRate != targetMode.FrameRate)
            {
                return OrderBySimilarity(targetMode, availableModes.Where(x => x.FrameRate == targetMode.FrameRate), availableModes.Where(x => x.FrameRate != targetMode.FrameRate));
            }
            if (_lastMode.Binning != targetMode.Binning)
            {
                return OrderBySimilarity(targetMode, availableModes.Where(x => x.Binning == targetMode.Binning), availableModes.Where(x => x.Binning != targetMode.Binning));
            }

            return OrderBySimilarity(targetMode, availableModes.Where(x => x.Size == targetMode.Size), availableModes.Where(x => x.Size != targetMode.Size));
        }

        /// <summary>
        /// Lazily yields the whole sorted first group and then the sorted second group; the two
        /// groups never interleave.
        /// </summary>
        private IEnumerable<ModeInfo> OrderBySimilarity(ModeInfo targetMode, IEnumerable<ModeInfo> first, IEnumerable<ModeInfo> second)
        {
            foreach (var mode in OrderBySimilarity(targetMode, first))
            {
                yield return mode;
            }

            foreach (var mode in OrderBySimilarity(targetMode, second))
            {
                yield return mode;
            }
        }

        /// <summary>
        /// Ascending score, so the mode that scores closest to the target comes first; ties keep
        /// their input order because OrderBy is stable.
        /// </summary>
        private IEnumerable<ModeInfo> OrderBySimilarity(ModeInfo targetMode, IEnumerable<ModeInfo> toSort) => toSort.Select(x => Tuple.Create(x, x.ScoreDifferenceFrom(targetMode))).OrderBy(x => x.Item2).Select(x => x.Item1);

        /// <summary>
        /// Replaces any earlier tracker. When the driver can't report drops, the tracker is still
        /// created but IsExact is false, and only a log line records it.
        /// </summary>
        private void InitializedDroppedFrames()
        {
            _droppedFrames?.Dispose();
            _droppedFrames = new DroppedFrames(_previewGraph.FindInterface<IAMDroppedFrames>(), _streamConfig.GetFrameRate());
            if (!_droppedFrames.IsExact)
            {
                Logger.LogEnd("Camera driver cannot report frame capture and drop information", LogLevel.Everything);
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread and blocks until done. Playback stops before the graph is
        /// torn down, and the grabber is released after that.
        /// </summary>
        protected override void TearDownGrabThrad()
        {
            Logger.LogStart(LogLevel.Debug);
            _dispatcher.RunSyncInUIThread(() =>
            {
                Logger.LogStart(LogLevel.Debug);
                _mediaControl?.Stop();
                _previewGraph?.TearDown();
                _videoWindow?.Close();
                _droppedFrames?.Dispose();
                ReleaseSampleGrabber();
                Logger.LogEnd(LogLevel.Debug);
            });
        }

        /// <summary>
        /// Removes the grabber from the graph before releasing its COM reference. Both fields are
        /// nulled even when no grabber exists, so repeated calls are harmless.
        /// </summary>
        private void ReleaseSampleGrabber()
        {
            if (_sampleGrabber != null)
            {
                _previewGraph?.Remove(_sampleGrabber as IBaseFilter);
                if (Marshal.IsComObject(_sampleGrabber)) Marshal.ReleaseComObject(_sampleGrabber);
            }
            _sampleGrabber = null;
            _grabberCallback = null;
        }

        /// <summary>
        /// Spins until a frame arrives or the stop event is set, then takes the frame under the
        /// lock and empties the slot. The caller owns the returned frame. It is null when stopping,
        /// and an empty slot means the next TransformFrame counts no drop.
        /// </summary>
        protected override BufferFrame GrabFrame(CancellationToken token)
        {
            SpinWait.SpinUntil(() => _lastFrame != null || _stopEvent.WaitOne(0));
            lock (_lock)
            {
                BufferFrame ret = _lastFrame;

                if (ret != null)
                {
                    ret.Info.ExposureMs = _exposureControl?.ExposureMs;
                    ret.Info.CameraName = this.Name;
                }
                _lastFrame = null;
                return ret;
            }
        }

        /// <summary>
        /// Driver-reported drops plus frames overwritten before GrabFrame took them.
        /// </summary>
        public override int BadFrameCount => GetDroppedFrames() + _framesDroppedInTransform;

        /// <summary>
        /// Queried on the dispatcher thread. Only growth is logged: a previous count of 5 and a
        /// current count of 8 logs 3. A lower count, such as after the tracker is recreated, just
        /// becomes the new baseline.
        /// </summary>
        private int GetDroppedFrames()
        {
            return _dispatcher.RunSyncInUIThread(() =>
            {
                int ret = _droppedFrames?.NumDropped ?? 0;
                var lastDroppedFrames = _lastDroppedFrames;

                if (ret > lastDroppedFrames)
                {
                    DroppedFrameLogger.Count(DroppedFrameType.DirectShow, ret - lastDroppedFrames);
                }

                _lastDroppedFrames = ret;
                return ret;
            });
        }

        /// <summary>
        /// Builds a new grabber on each call and overwrites the field, so RenderStream releases the
        /// old one before retrying. The subtype defaults to RGB24, MONO8 selects RGB8, and any
        /// other colour value keeps RGB24.
        /// </summary>
        private IBaseFilter BuildSampleGrabber()
        {
            _sampleGrabber = (ISampleGrabber)new SampleGrabber();
            var subType = MediaSubType.RGB24;

            // Set the media type correctly depending on whether this is a color or mono camera
            if (_rawColourControl is IDiscreteValuePropertyControl enumPropCol)
            {
                if (enumPropCol.Value == "RGB24")
                    subType = MediaSubType.RGB24;
                if (enumPropCol.Value == "MONO8")
                    subType = MediaSubType.RGB8;
            }
            var mediaType = new AMMediaType {majorType = MediaType.Video, subType = subType, formatType = FormatType.VideoInfo};
            Logger.LogIfFailed(_sampleGrabber.SetMediaType(mediaType));
            // The grabber has taken the media type by now, so its format block can be freed here.
            DsUtils.FreeAMMediaType(mediaType);
            _grabberCallback = new SampleGrabberCallback(_sampleGrabber, _videoWindow.GetInterface() as IBasicVideo) { Transform = this };
            // Callback mode 1 makes DirectShow call BufferCB with a copy of each sample's buffer.
            Logger.LogIfFailed(_sampleGrabber.SetCallback(_grabberCallback, 1));
            _grabberCallback?.SetExposureControl(_exposureControl as IExposurePropertyControl);
            return _sampleGrabber as IBaseFilter;
        }

        public bool IsEndOfChainTransform => false;

        public IFrameTransformCapabilities Capabilities => this;

        /// <summary>
        /// The single-argument form passes upsideDown as true.
        /// </summary>
        public bool TransformFrame(ICapturedFrame frame) => TransformFrame(frame, true);

        /// <summary>
        /// Stores a vertically flipped clone, so the slot never holds the caller's frame. If the
        /// previous frame was not taken, it counts as a drop and is released before the new one
        /// replaces it. Always returns true.
        /// </summary>
        public bool TransformFrame(ICapturedFrame frame, bool upsideDown)
        {
            var ret = frame.Clone();
            ret.FlipVertical();
            lock (_lock)
            {
                if (_lastFrame != null)
                {
                    _framesDroppedInTransform++;
                    DroppedFrameLogger.Count(DroppedFrameType.DS3TransformFrame, 1);
                }

                _lastFrame?.Release();
                _lastFrame = ret;
            }

            return true;
        }

        /// <summary>
        /// Reports no region-of-interest support, no change to image content and no raw-frame
        /// input.
        /// </summary>
        public bool SupportsROI => false;

        public bool AltersImage => false;

        public bool RequiresROI => false;
        public void SetActive(bool isActive)
        {
        }

        public bool IsFocusScore => false;

        public bool AcceptsRawFrame() => false;

        public bool RequiresLiveMode => true;

        public bool WantsFrame => true;
        /// <summary>
        /// Any region of interest is refused.
        /// </summary>
        public bool SetROIRect(Rectangle value)
        {
            return false;
        }

        /// <summary>
        /// True only for 32bpp ARGB, 32bpp RGB and 8bpp indexed. Every other named format returns
        /// false, and a value outside the enumeration throws.
        /// </summary>
        public bool SupportsPixelFormat(PixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case PixelFormat.Format32bppArgb:
                    return true;

                case PixelFormat.Format8bppIndexed:
                    return true;

                case PixelFormat.Format32bppRgb:
                    return true;

                case PixelFormat.Undefined:
                case PixelFormat.Max:
                case PixelFormat.Indexed:
                case PixelFormat.Gdi:
                case PixelFormat.Format16bppRgb555:
                case PixelFormat.Format16bppRgb565:
                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format1bppIndexed:
                case PixelFormat.Format4bppIndexed:
                case PixelFormat.Alpha:
                case PixelFormat.Format16bppArgb1555:
                case PixelFormat.PAlpha:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Extended:
                case PixelFormat.Format16bppGrayScale:
                case PixelFormat.Format48bppRgb:
                case PixelFormat.Format64bppPArgb:
                case PixelFormat.Canonical:
                case PixelFormat.Format64bppArgb:
                    return false;

                default:
                    throw new ArgumentOutOfRangeException(nameof(pixelFormat), pixelFormat, null);
            }
        }

        public UserControl GetControl()
        {
            return null;
        }

        public string Status { get; }

        /// <summary>
        /// Adds a property-page menu item for the capture filter and one for its stream-config pin,
        /// each only when it has pages, with the preview host window as owner.
        /// </summary>
        public IList<ToolStripItem> GetMenuOptions(IPreviewHost parentWindow)
        {
            Logger.LogStart(LogLevel.Everything);
            var ret = new List<ToolStripItem>();
            var props = new PropertyPageSource(ControlNames.VideoCaptureFilter.DisplayName, _previewGraph.Source, _previewControl, parentWindow.Window.Handle, false);
            if (props.HasProperties)
            {
                ret.Add(props.MakeMenuItem());
            }

            var streamConfig = _previewGraph.FindInterface<IAMStreamConfig>();
            if (streamConfig != null)
            {
                props = new PropertyPageSource(ControlNames.VideoCapturePin.DisplayName, streamConfig, _previewControl, parentWindow.Window.Handle, true);
                if (props.HasProperties)
                {
                    ret.Add(props.MakeMenuItem());
                }
            }
            return ret;
        }
    }
}
