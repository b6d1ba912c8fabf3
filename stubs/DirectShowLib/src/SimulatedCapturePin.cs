// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the capture pin of the simulated webcam (internal), with its format list
// (640x480 and 320x240, RGB24 or 8-bit, 30 fps at most), its connection to a sample grabber and
// its property page (the stream format page).

using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace DirectShowLib
{
    internal class SimulatedCapturePin : IPin, IPinCategory, IAMStreamConfig, ISpecifyPropertyPages
    {
        private const long FastestFrameTime = 333333; // 100 ns units: 30 fps

        private static readonly int[,] Sizes = {{640, 480}, {320, 240}, {640, 480}, {320, 240}};
        private static readonly Guid[] SubTypes = {MediaSubType.RGB24, MediaSubType.RGB24, MediaSubType.RGB8, MediaSubType.RGB8};

        private readonly IBaseFilter _filter;
        private volatile int _index;
        private long _frameTime = FastestFrameTime;

        public SimulatedCapturePin(IBaseFilter filter)
        {
            _filter = filter;
        }

        public Guid Category => PinCategory.Capture;

        /// <summary>The sample grabber this pin sends its frames to, or null.</summary>
        public SampleGrabber Peer { get; private set; }

        public Guid CurrentSubType => SubTypes[_index];

        public VideoInfoHeader CurrentFormat => MakeHeader(_index, Interlocked.Read(ref _frameTime));

        private static VideoInfoHeader MakeHeader(int index, long frameTime)
        {
            var vih = new VideoInfoHeader {AvgTimePerFrame = frameTime};
            vih.BmiHeader.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
            vih.BmiHeader.Width = Sizes[index, 0];
            vih.BmiHeader.Height = Sizes[index, 1];
            vih.BmiHeader.Planes = 1;
            vih.BmiHeader.BitCount = (short)(SubTypes[index] == MediaSubType.RGB8 ? 8 : 24);
            vih.BmiHeader.ImageSize = vih.BmiHeader.Width * vih.BmiHeader.Height * vih.BmiHeader.BitCount / 8;
            vih.BitRate = (int)(vih.BmiHeader.ImageSize * 8L * 10000000 / frameTime);
            return vih;
        }

        /// <summary>A media type with its own format block, which the caller frees.</summary>
        internal static AMMediaType MakeMediaType(Guid subType, VideoInfoHeader vih)
        {
            var mediaType = new AMMediaType
            {
                majorType = MediaType.Video, subType = subType, formatType = FormatType.VideoInfo,
                fixedSizeSamples = true, sampleSize = vih.BmiHeader.ImageSize,
                formatSize = Marshal.SizeOf(typeof(VideoInfoHeader))
            };
            mediaType.formatPtr = Marshal.AllocCoTaskMem(mediaType.formatSize);
            Marshal.StructureToPtr(vih, mediaType.formatPtr, false);
            return mediaType;
        }

        /// <summary>Connects to a sample grabber's input pin when the grabber takes the current format.</summary>
        public int Connect(IPin receivePin)
        {
            if (Peer != null)
                return HR.VFW_E_ALREADY_CONNECTED;
            if (!(receivePin is InputPin input) || !(input.Filter is SampleGrabber grabber) || !grabber.Accept(input, this))
                return HR.VFW_E_CANNOT_CONNECT;
            Peer = grabber;
            return HR.S_OK;
        }

        public void Disconnect()
        {
            Peer = null;
        }

        public int ConnectedTo(out IPin ppPin)
        {
            ppPin = Peer?.Input;
            return ppPin == null ? HR.VFW_E_NOT_CONNECTED : HR.S_OK;
        }

        public int QueryPinInfo(out PinInfo pInfo)
        {
            pInfo = new PinInfo {filter = _filter, dir = PinDirection.Output, name = "Capture"};
            return HR.S_OK;
        }

        public int EnumMediaTypes(out IEnumMediaTypes ppEnum)
        {
            ppEnum = new MediaTypeList(this);
            return HR.S_OK;
        }

        /// <summary>The video stream configuration page (CLSID_VideoStreamConfigPropertyPage).</summary>
        public int GetPages(out DsCAUUID pPages)
        {
            return SimulatedCaptureFilter.MakePages(out pPages, new Guid("71F96467-78F3-11d0-A18C-00A0C9118956"));
        }

        public int GetNumberOfCapabilities(out int piCount, out int piSize)
        {
            piCount = SubTypes.Length;
            piSize = 128; // sizeof(VIDEO_STREAM_CONFIG_CAPS), which is not filled in
            return HR.S_OK;
        }

        public int GetStreamCaps(int iIndex, out AMMediaType ppmt, IntPtr pSCC)
        {
            ppmt = null;
            if (iIndex < 0 || iIndex >= SubTypes.Length)
                return HR.E_INVALIDARG;
            ppmt = MakeMediaType(SubTypes[iIndex], MakeHeader(iIndex, FastestFrameTime));
            return HR.S_OK;
        }

        public int GetFormat(out AMMediaType pmt)
        {
            pmt = MakeMediaType(CurrentSubType, CurrentFormat);
            return HR.S_OK;
        }

        /// <summary>Takes one of the listed sizes and colour formats, at 30 fps or slower.</summary>
        public int SetFormat(AMMediaType pmt)
        {
            if (pmt == null || pmt.formatType != FormatType.VideoInfo || pmt.formatPtr == IntPtr.Zero)
                return HR.E_POINTER;
            var vih = (VideoInfoHeader)Marshal.PtrToStructure(pmt.formatPtr, typeof(VideoInfoHeader));
            for (int i = 0; i < SubTypes.Length; i++)
            {
                if (SubTypes[i] == pmt.subType && Sizes[i, 0] == vih.BmiHeader.Width && Sizes[i, 1] == vih.BmiHeader.Height)
                {
                    Interlocked.Exchange(ref _frameTime, Math.Max(FastestFrameTime, vih.AvgTimePerFrame));
                    _index = i;
                    return HR.S_OK;
                }
            }
            return HR.E_INVALIDARG;
        }
    }
}
