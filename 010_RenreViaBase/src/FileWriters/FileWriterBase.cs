/*
 * Base for capture file writers. It keeps the image format given to Initialize, checks that format
 * against the writer's info object, and passes every frame through WriteFrame. WriteFrame records
 * capture start and end times, drops frames when writing is globally disabled or the frame limit
 * is passed, builds a histogram from the first written frame, and then calls the subclass's
 * WriteFrameImpl. Initialize must run before frames are written, and Finish lets the subclass
 * complete its output before, for videos, timing lines are appended to an existing capture
 * settings file. A static flag, driven by an evaluation event, switches writing off for all
 * writers at once.
 */
using RenreVia.Base.Utilities;
using RenreVia.Properties;
using System;
using System.Drawing;
using System.IO;
using System.Text;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.FileWriters
{
    public abstract class FileWriterBase : ICaptureFileWriter
    {
        /// <summary>
        /// Per-format description that supplies IsVideo, Description, Extension and the format
        /// support check.
        /// </summary>
        private readonly IFileWriterInfo _info;
        protected string _DeviceName;

        protected FileWriterBase(IFileWriterInfo info)
        {
            _info = info;
        }

        protected abstract void BeforeWriteFirstFrame(FrameInfo frameInfo);
        /// <summary>
        /// True until the first frame has gone through the write path. It gates
        /// BeforeWriteFirstFrame and the histogram step, and is exposed as BeforeFirstFrameWritten.
        /// </summary>
        private bool _firstFrame = true;
        /// <summary>
        /// Guards _histogram and _histogramFileName together, so that WriteHistogram and the
        /// first-frame histogram step always agree: the file name is either used at once or stored
        /// for the frame path to use.
        /// </summary>
        private readonly object _histoLock = new object();

        protected int _bytesPerPixelElement;
        protected int _colourPlanes { get; private set; }
        protected ColourSpaceId _colourSpaceId;
        protected int _height;
        protected Size _size;
        protected int _width;

        public IFileNameProvider FileNameProvider { get; private set; }

        /// <summary>
        /// Count of calls to CapturedEnoughFames, compared with LimitFrameCount.
        /// </summary>
        private int _captured = 0;

        /// <summary>
        /// Get the allowed bit depth.
        /// </summary>
        protected virtual int SignificantBitDepth => _significantBitDepth;

        public bool IsVideo => _info.IsVideo;

        /// <summary>
        /// Static, so this one flag covers every writer in the process.
        /// </summary>
        public static bool AllWritingDisabled { get; private set; } = false;
        public static event EventHandler WritingEnabledChanged;
        public static event EventHandler<EventArgs> WriterInitialized;

        /// <summary>
        /// Set by the first HookEvaluationEvents call, so later calls with other targets subscribe
        /// nothing.
        /// </summary>
        private static bool _hooked;
        /// <summary>
        /// Hooks events that will mean no captures can be written to file
        /// </summary>
        public static void HookEvaluationEvents(IEvaluationEvents target)
        {
            if (_hooked) return;
            _hooked = true;
            target.EvaluatingChanged += TargetOnEvaluatingChanged;
        }

        private static void TargetOnEvaluatingChanged(object sender, GenericEventArgs<bool> e)
        {
            // EventData true disables writing for every writer; false re-enables it.
            if (e.EventData)
                DisableAllWriting();
            else
                ReEnableWriting("InternalWriting");
        }

        private static void DisableAllWriting()
        {
            AllWritingDisabled = true;
            OnWritingEnabledChanged();
        }

        private static void ReEnableWriting(string token)
        {
            if (!AllWritingDisabled)
                return;

            // Only the private token passed by TargetOnEvaluatingChanged gets past this check.
            // Re-enabling while already enabled returns before it and raises no event.
            if (token != "InternalWriting") throw new InvalidOperationException("Invalid attempt to re-enable writing");

            AllWritingDisabled = false;
            OnWritingEnabledChanged();
        }

        /// <summary>
        /// The format fields are stored before the support check, so they are already set even when
        /// the check throws. Call this before any WriteFrame.
        /// </summary>
        public void Initialize(IFileNameProvider fnp, ColourSpaceId colourSpaceId, int width, int height, int bytesPerPixelElement, int significantBitDepth, int colourPlanes, string DeviceName)
        {
            _colourSpaceId = colourSpaceId;
            _width = width;
            _height = height;
            _bytesPerPixelElement = bytesPerPixelElement;
            _significantBitDepth = significantBitDepth;
            _colourPlanes = colourPlanes;
            _DeviceName = DeviceName;

            _size = new Size(width, height);

            // Initialise common items
            FileNameProvider = fnp;

            Logger.Info($"Initializing {GetType().Name} at {width}x{height}x{colourPlanes}x{significantBitDepth}bits, {colourSpaceId}, {bytesPerPixelElement} bytes per PEL for {DeviceName}");

            // Check if we can support the format
            if (CanSupportFormat(colourSpaceId, bytesPerPixelElement, significantBitDepth, colourPlanes) == ColourSpaceSupportLevel.NotSupported)
            {
                // Only NotSupported is rejected; any other support level lets initialisation
                // continue.
                throw new InvalidOperationException("File writer does not support specified image type");
            }
            
            // Subclass setup runs only after the fields above are set and the format has passed
            // the check.
            Initialize();

            // Raised with null event args.
            WriterInitialized?.Invoke(this, null);
        }

        protected abstract void Initialize();

        public abstract int WrittenFrameCount { get; protected set; }

        protected abstract void WriteFrameImpl( FrameReference frame);

        public void WriteFrame(FrameReference frame)
        {
            // The start time comes from the first frame that reaches WriteFrame, even if that
            // frame is then dropped. The GPS start is preferred, then the frame start, then the
            // end time minus the exposure.
            if (!_firstFrameStartTime.HasValue)
            {
                // Try to get the start time from the frame header
                if (frame.Frame.Info.GPSStartTimeStamp != null)
                {
                    _firstFrameStartTime = frame.Frame.Info.GPSStartTimeStamp;
                }
                else if (frame.Frame.Info.FrameStartTime != null)
                {
                    _firstFrameStartTime = frame.Frame.Info.FrameStartTime;
                }
                else
                {
                    // Estimate start time from the frame end time and exposure
                    var exp = frame.Frame.Info.ExposureMs.HasValue ? TimeSpan.FromMilliseconds(frame.Frame.Info.ExposureMs.Value) : TimeSpan.Zero;
                    // For example, an end of 12.500 s with ExposureMs 100 gives a start of 12.400
                    // s; with no exposure the end time is used as is.
                    _firstFrameStartTime = frame.Frame.Info.EndTimeStamp - exp;
                }
            }

            // Updated on every frame, dropped ones included, so it finishes as the last frame's
            // end time; GPS time wins when present.
            _lastFrameEndTime = frame.Frame.Info.GPSEndTimeStamp ?? frame.Frame.Info.EndTimeStamp;

            // Dropped frames are disposed here and never reach WriteFrameImpl,
            // BeforeWriteFirstFrame or the histogram. Each call of CapturedEnoughFames adds one to
            // _captured.
            if (AllWritingDisabled || CapturedEnoughFames())
            {
                // A dropped frame still advances WrittenFrameCount when this check reports that
                // the limit has not been passed.
                if(!CapturedEnoughFames())
                    WrittenFrameCount++;
                frame.Dispose();
                return;
            }

            if (_firstFrame)
            {
                // Runs once, before the first WriteFrameImpl call, with that frame's info.
                BeforeWriteFirstFrame(frame.Frame.Info);
                _firstFrame = false;
                lock (_histoLock)
                {
                    // Only compute histogram for images which produce a 16 or fewer bit normalised output
                    if (frame.Frame.Info.BitDepth <= 16)
                    {
                        // Built from the first written frame only. If an earlier WriteHistogram
                        // call stored a file name, the histogram is written to it now.
                        _histogram = new HistogramCalculator().CalculateTrue(frame.Frame).Values;
                        if (!string.IsNullOrEmpty(_histogramFileName))
                            HistogramWriter.WriteHistogramImpl(_histogramFileName, _histogram);
                    }
                }
            }

            // IO and access errors propagate unchanged, while any other exception is marked with
            // SetShouldReport before it is rethrown. A frame that throws is not counted.
            try
            {
                WriteFrameImpl(frame);
            }
            catch (IOException)
            {
                // Re-throw system exceptions
                throw;
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch(Exception e)
            {
                e.SetShouldReport();
                throw;
            }
            // Counts only frames that WriteFrameImpl accepted without throwing.
            WrittenFrameCount++;
        }

        public void SetFrameIndex(int count)
        {
            // Overwrites the written-frame counter directly.
            WrittenFrameCount = count;
        }

        /// <summary>
        /// Write the captured frame histograms out to a file. So expensive that the file name is set
        /// when we call this method, and the write is done after the first frame has been captured
        /// which means there is an opportunity for this call to occur before the very expensive histogram
        /// generation is done
        /// </summary>
        /// <param name="histogramFileName"></param>
        public void WriteHistogram(string histogramFileName)
        {
            lock (_histoLock)
            {
                // If the histogram already exists it is written now; otherwise the name is kept
                // and the first-frame step writes it. Either order of calls therefore produces the
                // file.
                if (_histogram != null)
                    HistogramWriter.WriteHistogramImpl(histogramFileName, _histogram);
                else
                    _histogramFileName = histogramFileName;
            }
        }

        public bool BeforeFirstFrameWritten { get { return _firstFrame; } }

        /// <summary>
        /// Wraps raw frame memory in a BufferFrame and routes it through the main WriteFrame. A
        /// LimitFrameCount of 0 means no limit. Frames at or past the limit are skipped without a
        /// FrameReference being created.
        /// </summary>
        public void WriteFrame(nint pFrameData, int iDataSize, FrameInfo info)
        {
            // This check reads the received count without incrementing it; WriteFrame counts the
            // frame once against LimitFrameCount.
            if (LimitFrameCount == 0 || _captured < LimitFrameCount)
                WriteFrame(FrameReference.Attach(new BufferFrame(info, pFrameData, (uint)iDataSize)));
        }

        public void Finish()
        {
            // The subclass finish step runs first, and the settings lines are appended only
            // afterwards.
            FinishImpl();

            if (IsVideo && Settings.Default.CreateCameraSettingsFile)
            {
                // Create camera settings file for video (SER / AVI) file
                var csFile = FileNameProvider.GetCaptureSettingsFileName();
                // Lines are appended only to a settings file that already exists, and only when a
                // frame has set a start time.
                if (File.Exists(csFile) && _firstFrameStartTime.HasValue)
                {
                    using (var stream = File.OpenWrite(csFile))
                    {
                        // Seeking to the end makes OpenWrite append instead of overwriting the
                        // existing content.
                        stream.Seek(0, SeekOrigin.End);
                        using (var csWriter = new StreamWriter(stream, Encoding.UTF8))
                        {
                            // For example, a first start at 00:00:10 and a last end at 00:00:40
                            // give Duration=30.000s and a MidCapture 15 s after the start.
                            var duration = (_lastFrameEndTime.Value - _firstFrameStartTime.Value).TotalSeconds;
                            csWriter.WriteLine($"StartCapture={_firstFrameStartTime:O}");
                            csWriter.WriteLine($"MidCapture={_firstFrameStartTime + TimeSpan.FromSeconds(duration / 2):O}");
                            csWriter.WriteLine($"EndCapture={_lastFrameEndTime:O}");
                            csWriter.WriteLine($"Duration={duration:F3}s");
                            csWriter.WriteLine($"FrameCount={WrittenFrameCount}");
                            // Local offset from UTC in hours. The plus sign is added by hand
                            // because F2 only writes a minus, so +1 becomes "+1.00" and -5 becomes
                            // "-5.00".
                            var tzOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours;
                            csWriter.WriteLine($"TimeZone={(tzOffset >= 0 ? "+" : "")}{tzOffset:F2}");
                        }
                    }
                }
            }
        }

        protected abstract void FinishImpl();

        public ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, int bytesPerPixelElement,
            int significantBitDepth, int colourPlanes)
        {
            return _info.CanSupportFormat(colourSpaceId, bytesPerPixelElement, significantBitDepth, colourPlanes);
        }

        /// <summary>
        /// Loads a captured image directly from a file, optionally flipping it and converting its colour planes and bit depth.
        /// </summary>
        /// <param name="filePath">The capture file to load</param>
        /// <param name="targetColorPlanes">Wanted number of colour planes, or -1 to keep the file's</param>
        /// <param name="targetBitDepth">Wanted bit depth, or -1 to keep the file's</param>
        /// <param name="flipVertical">Whether to flip the image vertically</param>
        /// <returns>The loaded frame, or null if the file could not be loaded</returns>
        public ICapturedFrame LoadFrame(string filePath, int targetColorPlanes = -1, int targetBitDepth = -1, bool flipVertical = false)
        {
            // The subclass reads the file and receives the targets. The shared conversion
            // afterwards skips any value that already matches.
            var frame = LoadFrameImpl(filePath, targetColorPlanes, targetBitDepth);

            if (frame == null)
                return null;

            // The flip happens before the plane and depth conversion.
            if (flipVertical)
                frame.FlipVertical();

            return FixBitDepthAndColourPlanes(frame, targetColorPlanes, targetBitDepth);

        }

        protected abstract BufferFrame LoadFrameImpl(string filePath, int targetColorPlanes, int targetBitDepth);

        public void Dispose()
        {
            // Standard dispose pattern; the subclass releases its resources in Dispose(bool).
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool bDisposing);

        public abstract CaptureFormat CaptureFormat { get; }

        public string Description => _info.Description;
        public string Extension => _info.Extension;
        /// <summary>
        /// 0 means unlimited. Read by CapturedEnoughFames and by the raw-pointer WriteFrame.
        /// </summary>
        public int LimitFrameCount { get; set; }
        private DateTime? _firstFrameStartTime = null;
        private DateTime? _lastFrameEndTime = null;
        private int _significantBitDepth;

        /// <summary>
        /// Increments _captured on every call, so the result depends on how many times it has been
        /// called. With LimitFrameCount 5, calls 1 to 5 return false and call 6 onward returns
        /// true; 0 always returns false.
        /// </summary>
        private bool CapturedEnoughFames()
        {
            _captured++;
            if (LimitFrameCount == 0)
                return false;

            return _captured > LimitFrameCount;
        }

        #region Histogram and stats
        private int[][] _histogram;
        private string _histogramFileName;
        #endregion Histogram and stats

        /// <summary>
        /// Called after the capture loop for a capture has ended
        /// </summary>
        public virtual void CaptureThreadClosing() 
        { }

        private static void OnWritingEnabledChanged()
        {
            // The sender is null because the flag is static.
            WritingEnabledChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// A target of -1 keeps the source value, and colour planes are converted before bit depth.
        /// Each conversion makes a new frame and releases the one it replaced, so the caller owns
        /// only the returned frame. When nothing differs, the source itself is returned.
        /// </summary>
        protected static ICapturedFrame FixBitDepthAndColourPlanes(ICapturedFrame sourceFrame, int targetColorPlanes, int targetBitDepth)
        {
            if (targetColorPlanes != -1 && targetColorPlanes != sourceFrame.Info.ColorPlanes)
            {
                var newFrame = sourceFrame.ChangeColorPlaneCount(targetColorPlanes);
                sourceFrame.Release();
                sourceFrame = newFrame;
            }

            if (targetBitDepth != -1 && targetBitDepth != sourceFrame.Info.BitDepth)
            {
                var newFrame = sourceFrame.ChangeBitDepth(targetBitDepth);
                sourceFrame.Release();
                sourceFrame = newFrame;
            }

            return sourceFrame;
        }
    }
}
