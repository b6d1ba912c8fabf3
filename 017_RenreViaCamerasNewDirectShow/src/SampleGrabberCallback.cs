/*
 * Receives each raw frame from a DirectShow sample grabber in BufferCB and wraps the unmanaged
 * buffer as a frame. The frame then goes through these stages in order: the manipulating
 * transform, unless it marks itself end of chain; an optional timestamp written into the buffer;
 * the capture transform; and an end-of-chain transform, which also gets a flag saying whether the
 * buffer's CRC matches the previous frame's. One of the Initialize overloads must set the size and
 * stride before frames arrive. The exposure value follows an optional exposure control through its
 * Changed event.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using DirectShowLib;

using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.NewDirectShow
{
    public class SampleGrabberCallback : ISampleGrabberCB
    {
        readonly ISampleGrabber _grabber;
        int _videoHeight;
        int _videoStride;
        int _videoWidth;
        readonly IBasicVideo _video;

        /// <summary>
        /// Volatile because it may be replaced from another thread while callbacks run; BufferCB
        /// copies it into a local before each check and call.
        /// </summary>
        volatile IFrameTransform _transform;
        private double _exposure;
        private IExposurePropertyControl _exposureControl;

        public SampleGrabberCallback(ISampleGrabber grabber, IBasicVideo video)
        {
            _grabber = grabber;
            _video = video;
        }

        public IFrameTransform Transform
        {
            get { return _transform; }
            set { _transform = value; }
        }

        public IFrameTransform CaptureTransform { get; set; }

        uint _lastCRC = 0;
        readonly CRC32 _crc = new CRC32();

        public bool TimestampFrames { get; set; }

        public int BufferCB(
            double sampleTime,
            IntPtr pBuffer,
            int bufferLen)
        {
            // Bytes per pixel come from stride over width: 640 wide with stride 1920 gives 3 and
            // RGB, while stride 640 gives 1 and mono. The division needs _videoWidth set by
            // Initialize.
            int bpp = _videoStride / _videoWidth;
            var fInfo = new FrameInfo(_videoWidth, _videoHeight,
                bpp == 1 ? ColourSpaceId.Mono : ColourSpaceId.RGB,
                bpp, 8, bpp, 8, false, null, null)
            { XBinning = 1, YBinning = 1 };

            // Zero means no exposure is known, so the frame's exposure is left as constructed.
            if (_exposure != 0)
            {
                fInfo.ExposureMs = _exposure;
            }
            using (var cf = new BufferFrame(fInfo, pBuffer, (uint)bufferLen).ToDisposableFrame())
            {
                // transform ('manipulate')                    
                var transform = _transform;
                if (transform != null && !IsEndOfChain(transform))
                {
                    transform.TransformFrame(cf);
                }

                if (TimestampFrames)
                    BufferFrame.AddTimeStamp(DateTime.UtcNow, pBuffer, (uint)bufferLen, _videoWidth, _videoHeight);

                // capture
                transform = CaptureTransform;
                if (transform != null)
                {
                    transform.TransformFrame(cf);
                }

                // transform ('manipulate')                    
                transform = _transform;
                // The duplicate flag is set on the shared frame info just before the end-of-chain
                // stage, after the capture stage has run.
                if (transform != null && IsEndOfChain(transform))
                {
                    fInfo.IsDuplicate = FrameIsDuplicate(pBuffer, bufferLen);
                    transform.TransformFrame(cf);
                }
            }

            return 0;
        }

        /// <summary>
        /// IsEndOfChainTransform is a member of the transform classes, not of IFrameTransform.
        /// </summary>
        private static bool IsEndOfChain(IFrameTransform transform) =>
            transform.GetType().GetProperty("IsEndOfChainTransform")?.GetValue(transform) is bool b && b;

        /// <summary>
        /// Compares a CRC of the whole buffer with the last one seen and stores the new CRC when
        /// they differ. The CRC is computed only while a capture transform is set; otherwise every
        /// frame counts as new.
        /// </summary>
        private bool FrameIsDuplicate(IntPtr pBuffer, int bufferLen)
        {
            if (CaptureTransform != null)
            {
                uint crc = GetCRC(pBuffer, bufferLen);
                if (crc != _lastCRC)
                {
                    _lastCRC = crc;
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        private unsafe uint GetCRC(IntPtr pBuffer, int bufferLen)
        {
            using (var ums = new UnmanagedMemoryStream((byte*)pBuffer.ToPointer(), bufferLen))
            {
                return _crc.GetCrc32(ums);
            }
        }

        public int SampleCB(double SampleTime, IMediaSample pSample)
        {
            throw new NotImplementedException();
        }

        public void Initialize()
        {
            Logger.LogIfFailed(_video.GetVideoSize(out _videoWidth, out _videoHeight));

            GetStride();
        }

        /// <summary>
        /// Used when no connected media type is read: the stride assumes 4 bytes per pixel, so
        /// BufferCB sees bpp 4 and treats frames as RGB.
        /// </summary>
        public void Initialize(int width, int height)
        {
            _videoWidth = width;
            _videoHeight = height;
            _videoStride = width * 4;
        }

        /// <summary>
        /// Reads BitCount from the grabber's connected VideoInfo header, so 24 bits on a 640-wide
        /// frame gives a stride of 1920. Any other format type, or a missing format block, throws.
        /// </summary>
        private void GetStride()
        {
            var mediaType = new AMMediaType();
            Logger.LogIfFailed(_grabber.GetConnectedMediaType(mediaType));

            if ((mediaType.formatType != FormatType.VideoInfo) ||
                (mediaType.formatPtr == IntPtr.Zero))
                throw new Exception("Format type incorrect");

            var video = (VideoInfoHeader)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader));
            _videoStride = _videoWidth * (video.BmiHeader.BitCount / 8);

            DsUtils.FreeAMMediaType(mediaType);
        }

        /// <summary>
        /// Subscribes to the control's Changed event and copies its current exposure, so BufferCB
        /// can tag frames without querying the control for each frame.
        /// </summary>
        public void SetExposureControl(IExposurePropertyControl control)
        {
            _exposureControl = control;
            if (_exposureControl != null)
            {
                _exposureControl.Changed += ControlOnChanged;
                _exposure = _exposureControl.ExposureMs;
            }
        }

        private void ControlOnChanged(object sender, EventArgs eventArgs)
        {
            _exposure = _exposureControl.ExposureMs;
        }
    }
}
