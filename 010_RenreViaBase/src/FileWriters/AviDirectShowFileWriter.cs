/*
 * Writes captured frames into an AVI file through a DirectShow graph. In the graph, a generic
 * sample source filter pulls each frame through a callback on this object, and an AVI mux with a
 * file writer stores it. The graph is built from the frame geometry before the first frame and
 * started by the first write. Each write hands a buffer lease to the graph thread through a
 * one-slot push/pull adaptor, then blocks until the callback asks for the next frame, so writes
 * and samples go in lockstep. Both threads share the _stopped and _running flags. A delivery
 * failure or Stop sets _stopped, which ends the writer's wait and makes the callback refuse
 * samples.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using DirectShowLib;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.FileWriters
{
    public class AviDirectShowFileWriter : FileWriterBase, IGenericSampleCB
    {
        /// <summary>
        /// Byte-packed layout of a bitmap header followed by a fixed 256-entry colour table, the
        /// size an 8-bit palette needs when marshalled to native code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BITMAPINFO
        {
            public BitmapInfoHeader bmiHeader;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public uint[] bmiColors;
        }


        /// <summary>
        /// Single-slot handoff between the writing thread, which pushes leases, and the DirectShow
        /// thread, which pulls them in SampleCallback.
        /// </summary>
        readonly PushPullAdaptor<IBufferAccessLease> _adaptor = new PushPullAdaptor<IBufferAccessLease>();
        /// <summary>
        /// Both WriteFrameImpl and FinishImpl take this lock, so finishing cannot tear the graph
        /// down while a write is waiting on the callback.
        /// </summary>
        readonly object _lock = new object();
        private IFilterGraph2 _filterGraph;
        private IMediaControl _mediaCtrl;
        /// <summary>
        /// Count of samples filled by SampleCallback; it drives the sample time stamps.
        /// </summary>
        private int _frameNumber;
        /// <summary>
        /// Set by Stop and by both delivery-failure callbacks, and nothing in this class clears it;
        /// once set, the callback refuses every sample and writes stop waiting.
        /// </summary>
        private bool _stopped;
        /// <summary>
        /// True from Start until Stop; the callback only pulls a lease while it is set.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Byte size of the most recent frame buffer, passed to the copy in GetImage alongside the
        /// sample size.
        /// </summary>
        private int _dataSize;

        public AviDirectShowFileWriter() : base(new AviFileWriterInfo())
        {
        }
        /// <summary>
        /// Hands one frame to the graph and blocks until the callback has consumed it. The lease is
        /// pushed before the graph starts, so the first callback finds a frame waiting. The 10 ms
        /// waits re-check _stopped, so a delivery failure on the graph thread ends the loop instead
        /// of hanging it. The using block disposes the frame reference on every exit path.
        /// </summary>
        protected override void WriteFrameImpl(FrameReference frameRef)
        {
            lock (_lock)
            {
                using (frameRef)
                {
                    var leaseForWrite = frameRef.Frame.GetBufferLease();
                    var dataSize = (int)frameRef.Frame.BufferSize;
                    _adaptor.Push(leaseForWrite);
                    _dataSize = dataSize;
                    if (_stopped)
                    {
                        // data format change, writegraph is stopped and uses this
                        // thread to deal with requests from DirectShow
                        return;
                    }
                    if (!_running)
                        Start();
                    do
                    {
                        // True once the callback comes back for the next frame, which Pull only
                        // signals after the previous sample was filled.
                        if (_adaptor.WaitForPull(10))
                            return;
                    } while (!_stopped);
                    // Reached only when the graph stopped before taking this frame; the graph is
                    // stopped here before the failure is reported.
                    Logger.Warn("AVI frame write fail, trying to clean up.");
                    Stop();
                    throw new Exception("Failed to write frame to AVI.");
                }
            }
        }

        /// <summary>
        /// Stop pushes null, so a callback blocked in Pull wakes and sees _stopped before the graph
        /// is released.
        /// </summary>
        protected override void FinishImpl()
        {
            lock (_lock)
            {
                Logger.LogStart();
                Stop();

                CloseInterfaces();
            }
        }

        public override int WrittenFrameCount
        {
            get;
            protected set;
        }

        /// <summary>
        /// The whole capture goes into one output file, so the name provider is put in single-file
        /// mode with this format's extension.
        /// </summary>
        protected override void Initialize()
        {
            FileNameProvider.Initialize(FileNameProviderModes.SingleFile, Extension);
        }

        /// <summary>
        /// Builds the graph once, before the first frame; an existing file at the target path is
        /// only logged here.
        /// </summary>
        protected override void BeforeWriteFirstFrame(FrameInfo frameInfo)
        {
            Logger.Info($"Initializing AVI File Writer, Width = {_width}, Height = {_height}, PixelFormat = {GetPixelFormat()}");
            var outputFilename = FileNameProvider.GetFilename(frameInfo);
            Logger.Info($"Writing to file {outputFilename}");
            if (File.Exists(outputFilename))
                Logger.Info("File already exists");

            SetupGraph();
        }

        private Bitmap CreateBitmap()
        {
            return BufferFrame.CreateBitmap(_width, Math.Abs(_height), GetPixelFormat());
        }

        /// <summary>
        /// Maps plane count and bytes per element to a GDI+ pixel format. For example, 3 planes at
        /// 1 byte give 24 bpp RGB, and 1 plane at 2 bytes gives 16-bit greyscale. Any other plane
        /// count throws, which aborts graph setup.
        /// </summary>
        private PixelFormat GetPixelFormat()
        {
            switch (_colourPlanes)
            {
                case 1: // Mono
                    return _bytesPerPixelElement == 1
                        ? PixelFormat.Format8bppIndexed
                        : PixelFormat.Format16bppGrayScale;
                case 3: // RGB
                    return _bytesPerPixelElement == 1 ? PixelFormat.Format24bppRgb : PixelFormat.Format48bppRgb;
                case 4: // RGBX
                    return _bytesPerPixelElement == 1 ? PixelFormat.Format32bppRgb : PixelFormat.Format64bppArgb;
                default:
                    throw new InvalidOperationException("Cannot write this colour space to Avi");
                    
            }
        }

        /// <summary>
        /// Only the adaptor's wait handles are released here; FinishImpl releases the graph.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            _adaptor.Dispose();
        }

        public override CaptureFormat CaptureFormat => Base.Interfaces.CaptureFormat.Avi;

        protected override BufferFrame LoadFrameImpl(string filePath, int targetColorPlanes, int targetBitDepth) => throw new NotSupportedException("AVI files cannot be loaded");

        /// <summary>
        /// Builds the chain source filter → AVI mux → file writer. The source's output pin gets its
        /// media type and this object as callback before the filter joins the graph and is
        /// rendered. Local COM references to the builder, pin and source are released on exit. The
        /// graph and its media control stay in fields until CloseInterfaces.
        /// </summary>
        private void SetupGraph()
        {
            _filterGraph = new FilterGraph() as IFilterGraph2;
            var cgb2 = new CaptureGraphBuilder2() as ICaptureGraphBuilder2; try { 
            { DsError.ThrowExceptionForHR(cgb2.SetFiltergraph(_filterGraph as IGraphBuilder)); }
            {
                var source = CreateGenericSampleSourceFilter();
                try
                {
                    IPin pinOut = DsFindPin.ByDirection(source, PinDirection.Output, 0);
                    try
                    {
                        ConfigurePusher((IGenericSampleConfig)pinOut);
                    }
                    finally { ReleaseCom(pinOut); }
                    Marshal.ThrowExceptionForHR(_filterGraph.AddFilter(source, "GenericSampleSourceFilter"));                    
                    RenderToFile(cgb2, source, FileNameProvider.GetFilename(createDir: true));
                }
                finally { ReleaseCom(source); }
            }
            _mediaCtrl = _filterGraph as IMediaControl;
            } finally { ReleaseCom(cgb2); }
        }

        /// <summary>
        /// Creates the filter while the activation context for the manifest is active, so the COM
        /// class is looked up through that manifest; the context is released as soon as the object
        /// exists.
        /// </summary>
        static IBaseFilter CreateGenericSampleSourceFilter()
        {
            using(new ActivationContext("FrameFlt.dll.manifest"))// Use dll + manifest rather than ocx
                return new GenericSampleSourceFilter() as IBaseFilter;
        }

        /// <summary>
        /// SetOutputFileName adds an AVI mux and a file sink to the graph, and RenderStream
        /// connects the source's video output to the mux. The returned mux and sink references are
        /// released here, since the graph holds its own.
        /// </summary>
        internal static void RenderToFile(ICaptureGraphBuilder2 cgb2, IBaseFilter source, string filename)
        {
            DsError.ThrowExceptionForHR(cgb2.SetOutputFileName(MediaSubType.Avi, filename, out IBaseFilter muxr, out IFileSinkFilter sink));
            DsError.ThrowExceptionForHR(cgb2.RenderStream(null, MediaType.Video, source, null, muxr));
            if (muxr != null) ReleaseCom(muxr);
            if (sink != null) ReleaseCom(sink);
        }

        // Only real COM objects are released: the stand-ins are plain objects, and their failure
        // (not the release) is the error the capture reports.
        private static void ReleaseCom(object o) { if (o != null && Marshal.IsComObject(o)) Marshal.ReleaseComObject(o); }

        private void ConfigurePusher(IGenericSampleConfig ips)
        {
            SetMediaType(ips);
            DsError.ThrowExceptionForHR(ips.SetBitmapCB(this));
        }

        /// <summary>
        /// Describes an uncompressed bitmap frame to the source pin. BitCount assumes one byte per
        /// plane: 3 planes give 24 bits, and a 640×480 frame then gives ImageSize 3 × 640 × 480 =
        /// 921600 bytes. Single-plane frames declare a 256-entry palette. The bitmap is created
        /// only to read its dimensions, with the absolute height.
        /// </summary>
        private void SetMediaType(IGenericSampleConfig ips)
        {
            var myBmi = new BitmapInfoHeader();
            var myBitmap = CreateBitmap();

            myBmi.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
            myBmi.Width = myBitmap.Width;
            myBmi.Height = myBitmap.Height;
            myBmi.Planes = 1;
            myBmi.BitCount = (short)(_colourPlanes * 8);
            myBmi.Compression = 0;
            myBmi.ImageSize = (myBmi.BitCount / 8) * myBitmap.Width * myBitmap.Height;
            myBmi.XPelsPerMeter = 1;
            myBmi.YPelsPerMeter = 1;
            myBmi.ClrUsed = _colourPlanes == 1 ? 256 : 0;
            myBmi.ClrImportant = 0;

            myBitmap.Dispose();

            DsError.ThrowExceptionForHR(ips.SetMediaTypeFromBitmap(myBmi, 333333));

        }

        /// <summary>
        /// Called on the DirectShow thread for each sample to fill. Pull first signals that the
        /// previous lease was consumed, which releases the waiting writer, then blocks until the
        /// next lease is pushed. When stopped, it returns 1, a non-error code, without touching the
        /// sample. The HRESULT steps are chained so the first failure skips the rest and is
        /// returned. The lease and the sample are released in every case.
        /// </summary>
        public int SampleCallback(IMediaSample pSample)
        {
            if (_stopped)
                return 1;
            // When not running, no lease is pulled and the sample goes out with zero data. Stop
            // sets _stopped before pushing null, so a Pull woken by that null is caught by the
            // check below.
            var lease = _running ? _adaptor.Pull() : null;
            //Indicates the GetImage code cannot do its thing, so don't let it try!
            if (_stopped)
            {
                // Data format change/ WriteGraph is about to stop, want to quit ASAP 
                return 1;
            }
            int hr;
            try
            {
                IntPtr dst;
                hr = pSample.GetPointer(out dst);

                if (hr >= 0)
                {
                    hr = pSample.SetSyncPoint(true);

                    if (hr >= 0)
                    {
                        int iBitmapSize = pSample.GetSize();

                        // Increment our frame counter and update the time stamps
                        hr = SetTimeStamps(pSample);
                        if (hr >= 0)
                        {
                            int iDataUsed = 0;
                            if (lease != null) // If we didn't get given a frame, our start ins't going to work so quit
                            {
                                // Copy the image
                                hr = GetImage(dst, iBitmapSize, out iDataUsed, lease.Buffer);
                            }
                            // The sample length is set and counted only when the copy, or the
                            // skipped copy, reported success; a failure setting the length throws
                            // rather than being returned.
                            if (hr == 0)
                            {

                                // Set the buffer size and increment our frame count
                                hr = pSample.SetActualDataLength(iDataUsed);
                                DsError.ThrowExceptionForHR(hr);
                                _frameNumber++;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (lease != null) lease.Dispose();
                ReleaseCom(pSample);
            }

            return hr;
        }

        /// <summary>
        /// Raised when a sample cannot be delivered; setting _stopped makes the blocked writer give
        /// up and throw.
        /// </summary>
        public int DeliveryFailed()
        {
            _stopped = true;
            return 0;
        }

        /// <summary>
        /// Same as DeliveryFailed, but it logs the code and passes it back.
        /// </summary>
        public int DeliveryFailedEx(int hr)
        {
            Logger.Error($"Delivery of frame to DirectShow failed with HR={hr}");
            _stopped = true;
            return hr;
        }

        private static class NativeMethods
        {
            [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void Flip(IntPtr buffer, int stride, int height);
        }
        /// <summary>
        /// Copies the leased frame into the sample buffer, then gives the native Flip routine the
        /// row stride and row count. For example, 640 pixels × 1 byte × 3 planes = 1920 bytes per
        /// row over |height| rows. A null buffer yields zero bytes and success. The whole sample
        /// size is reported as used.
        /// </summary>
        private int GetImage(IntPtr pData, int iSize, out int iRead, IntPtr frame)
        {
            if (frame == IntPtr.Zero)
            {
                iRead = 0;
                return 0;
            }
            RenreVia.Base.NativeMethods.RtlMoveMemory(pData, frame, (uint)iSize, (uint)_dataSize);

            var stride = _width * _bytesPerPixelElement * _colourPlanes;
            NativeMethods.Flip(pData, stride, Math.Abs(_height));
            iRead = iSize;
            return 0;
        }

        /// <summary>
        /// Each sample spans 30 reference-time units from its index: frame 0 gets 0–30 and frame 2
        /// gets 60–90. _frameNumber only advances after a filled sample, so a failed sample reuses
        /// its stamps.
        /// </summary>
        public int SetTimeStamps(IMediaSample pSample)
        {
            DsLong StartTime = new DsLong(_frameNumber * 30);
            DsLong EndTime = new DsLong(StartTime + 30);
            return pSample.SetTime(StartTime, EndTime);
        }

        /// <summary>
        /// Called from the first write after its lease was pushed, so the callback's first Pull
        /// returns at once.
        /// </summary>
        public void Start()
        {
            var hr = _mediaCtrl.Run();
            _running = true;
            DsError.ThrowExceptionForHR(hr);
        }
        
        /// <summary>
        /// The flags change before the null push, so the woken callback sees _stopped. When the
        /// graph was never built, the abort notification and media-control Stop fall back to
        /// non-negative codes, so those checks do not throw.
        /// </summary>
        public void Stop()
        {
            Logger.LogStart();
            _stopped = true;
            _running = false;
            _adaptor.Push(null);
            DsError.ThrowExceptionForHR(((IMediaEventSink)_filterGraph)?.Notify(EventCode.UserAbort, IntPtr.Zero, IntPtr.Zero) ?? 0);
            DsError.ThrowExceptionForHR(_mediaCtrl?.Stop() ?? 1);
            Logger.LogEnd();
        }

        // Shut down the graph
        private void CloseInterfaces()
        {
            lock (this)
            {
                if (_mediaCtrl != null)
                {
                    DsError.ThrowExceptionForHR(_mediaCtrl.Stop());
                    _mediaCtrl = null;
                }

                if (_filterGraph != null)
                {
                    ReleaseCom(_filterGraph);
                    _filterGraph = null;
                }
            }

            GC.Collect();
        }
    }
}
