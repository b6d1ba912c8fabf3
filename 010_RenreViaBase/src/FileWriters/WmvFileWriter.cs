/*
 * Encodes captured frames into one WMV3 video file through a Media Foundation sink writer. The
 * writer is created when the first frame arrives: BeforeWriteFirstFrame calls SetupSink, which
 * opens the file named by FileNameProvider, adds a WMV3 encoder stream, declares the raw RGB input
 * format and begins writing, then stores the writer and stream index in fields. Each
 * WriteFrameImpl call copies one frame into a Media Foundation buffer, wraps it in a sample timed
 * at a fixed 30 frames per second and passes it to the writer. CaptureThreadClosing finalizes the
 * file when frames were written and then releases the writer.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using MediaFoundation;
using MediaFoundation.ReadWrite;
using RenreVia;
using RenreVia.Base.Interfaces;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace RenreVia.Base.FileWriters
{
    public class WmvFileWriter : FileWriterBase
    {
        /// <summary>
        /// Set by SetupSink once the first frame arrives and released in CaptureThreadClosing; it
        /// is null until then.
        /// </summary>
        private IMFSinkWriter _writer;
        /// <summary>
        /// Stream index returned by AddStream; SetInputMediaType and WriteSample must use the same
        /// index.
        /// </summary>
        private int _streamIndex;

        private const int VIDEO_FPS = 30;
        /// <summary>
        /// Media Foundation times are in 100-nanosecond units, so one frame lasts 10,000,000 / 30,
        /// which is 333,333 units after integer division.
        /// </summary>
        private const long VIDEO_FRAME_DURATION = 10 * 1000 * 1000 / VIDEO_FPS;

        /// <summary>
        /// Releases a COM wrapper with Marshal.ReleaseComObject or disposes an IDisposable. Null is
        /// ignored, and any other object throws.
        /// </summary>
        public static void SafeRelease(object o)
        {
            if (o == null)
            {
                return;
            }

            if (Marshal.IsComObject(o))
            {
                Marshal.ReleaseComObject(o);
                return;
            }

            if (o is IDisposable)
            {
                ((IDisposable)o).Dispose();
                return;
            }

            throw new Exception($"no idea how to release {o}");
        }

        public WmvFileWriter() : base(new WmvFileWriterInfo())
        {
        }

        public override int WrittenFrameCount { get; protected set; }
        protected override void BeforeWriteFirstFrame(FrameInfo frameInfo)
        {
            SetupSink(frameInfo);
        }

        /// <summary>
        /// Row size assumes one byte per colour plane. A 640-wide RGB24 frame therefore has
        /// 1,920-byte rows and 921,600 bytes for 480 rows. The buffer is locked for the copy and
        /// unlocked before it joins a sample.
        /// </summary>
        protected override void WriteFrameImpl(FrameReference frame)
        {
            int imageWidth = frame.Frame.Info.Width;
            int imageWidthBytes = frame.Frame.Info.ColorPlanes * imageWidth;

            int imageHeight = frame.Frame.Info.Height;
            int bufferSizeBytes = imageWidthBytes * imageHeight;

            HResult hr;
            IMFMediaBuffer buffer;
            hr = MFExtern.MFCreateMemoryBuffer(bufferSizeBytes, out buffer);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed to create buffer, error={hr}");
            }
            IntPtr ppData;
            IMFSample sample;
            int maxLength, currentLength;
            hr = buffer.Lock(out ppData, out maxLength, out currentLength);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed to lock buffer, error={hr}");
            }

            using (var sourceBuffer = frame.Frame.GetBufferLease())
            {
                // Source and destination strides both equal the row width in bytes, so the rows
                // are copied packed with no padding between them.
                hr = MFExtern.MFCopyImage(
                    ppData,
                    imageWidthBytes,
                    sourceBuffer.Buffer,
                    imageWidthBytes,
                    imageWidthBytes,
                    imageHeight);
                if (hr != HResult.S_OK)
                {
                    throw new Exception($"Failed to copy image, error={hr}");
                }
            }
            // The frame reference is disposed as soon as its pixels are copied, so this method
            // takes ownership of the reference it receives.
            frame.Dispose();

            hr = buffer.Unlock();
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed to unlock buffer, error={hr}");
            }
            // Marks the whole image as valid data, so the sample carries every copied byte.
            hr = buffer.SetCurrentLength(bufferSizeBytes);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed to set buffer length, error={hr}");
            }

            hr = MFExtern.MFCreateSample(out sample);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed to create sample, error={hr}");
            }
            hr = sample.AddBuffer(buffer);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed to add buffer, error={hr}");
            }

            // The timestamp follows from the frame count: count 3 starts at 999,999 units, just
            // under 0.1 s.
            hr = sample.SetSampleTime(WrittenFrameCount * VIDEO_FRAME_DURATION);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed to set time, error={hr}");
            }
            hr = sample.SetSampleDuration(VIDEO_FRAME_DURATION);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed to set duration, error={hr}");
            }

            hr = _writer.WriteSample(_streamIndex, sample);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed to write sample, error={hr}");
            }

            // The local references to the sample and buffer are released once the sample is
            // written.
            SafeRelease(sample);
            SafeRelease(buffer);
        }

        public override void CaptureThreadClosing()
        {
            // Finalize_ is called only when frames were written. With none, _writer may still be
            // null, and SafeRelease ignores null.
            if (WrittenFrameCount > 0)
            {
                var hr = _writer.Finalize_();
                if (hr != HResult.S_OK)
                {
                    throw new Exception($"Failed to finalize, error={hr}");
                }
            }

            SafeRelease(_writer);
            base.CaptureThreadClosing();
        }
        
        /// <summary>
        /// Nothing extra is done on finish; the file is finalized in CaptureThreadClosing.
        /// </summary>
        protected override void FinishImpl()
        {
        }

        /// <summary>
        /// Reading frames back from a video is not supported.
        /// </summary>
        protected override BufferFrame LoadFrameImpl(string filePath, int targetColorPlanes, int targetBitDepth)
        {
            throw new NotSupportedException();
        }

        protected override void Initialize()
        {
            // All frames go into one file, whose name is resolved once in SetupSink.
            FileNameProvider.Initialize(FileNameProviderModes.SingleFile, Extension);
        }

        /// <summary>
        /// Must run before the first WriteFrameImpl, which uses _writer and _streamIndex. The
        /// encoder type describes the WMV3 output and the input type describes the raw frames, so
        /// the sink writer converts between them.
        /// </summary>
        private void SetupSink(FrameInfo frameInfo)
        {
            var size = frameInfo.Size;

            // step 1: setup sink
            IMFSinkWriter writer;
            var hr = MFExtern.MFCreateSinkWriterFromURL(FileNameProvider.GetFilename(frameInfo, true), null, null, out writer);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed on call to MFCreateSinkWriterFromURL, error={hr}");
            }

            if (writer == null)
            {
                throw new Exception("Failed to create Sink Writer, Nothing will work.");
            }

            IMFMediaType encoderType = CreateEncoderType(size);
            hr = writer.AddStream(encoderType, out _streamIndex);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed to add the stream, error={hr}");
            }

            // step 3: Setup video input
            IMFMediaType inputType = CreateInputType(size, frameInfo.ColorPlanes);
            hr = writer.SetInputMediaType(_streamIndex, inputType, null);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed to set the input media type, error={hr}");
            }

            hr = writer.BeginWriting();
            if (hr != HResult.S_OK)
            {
                // Call may legitimately fail due to lack of DISPLAY - https://docs.microsoft.com/en-us/windows/win32/medfound/writing-a-video-file
                throw new Exception($"Failed to begin writing, error={hr}");
            }

            // The local media types are released after configuration. _writer is assigned only
            // after BeginWriting succeeds, so any failure leaves the field unchanged.
            SafeRelease(encoderType);
            SafeRelease(inputType);

            _writer = writer; // save for later
        }

        /// <summary>
        /// Describes the raw frames: an RGB subtype chosen by plane count, progressive, the same
        /// size and 30 fps rate as the encoder, and square pixels.
        /// </summary>
        private static IMFMediaType CreateInputType(Size size, int planes)
        {
            var hr = MFExtern.MFCreateMediaType(out var inputType);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed on call to MFCreateMediaType, error={hr}");
            }

            hr = inputType.SetGUID(MFAttributesClsid.MF_MT_MAJOR_TYPE, MFMediaType.Video);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed setting the MF_MT_MAJOR_TYPE, error={hr}");
            }

            var subtype = GetSubtypeFor(planes);
            hr = inputType.SetGUID(MFAttributesClsid.MF_MT_SUBTYPE, subtype);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed setting the MF_MT_SUBTYPE, error={hr}");
            }

            if (planes == 1)
            {
                // greyscale defaults to 1 or 255 as minimum/maximum, so grey is unviewable.  Give it a palette to map greyscale.
                var palette = new byte[1024];
                // 256 entries of 4 bytes each fill the 1,024-byte palette, and entry i holds grey
                // level i.
                for (int i = 0; i < 256; i++)
                {
                    palette[i * 4] = (byte)i; // R
                    palette[i * 4 + 1] = (byte)i; // G
                    palette[i * 4 + 2] = (byte)i; // B
                    palette[i * 4 + 3] = 255; // A
                }

                hr = inputType.SetBlob(MFAttributesClsid.MF_MT_PALETTE, palette, palette.Length);
                if (hr != HResult.S_OK)
                {
                    throw new Exception($"Failed setting the MF_MT_PALETTE, error={hr}");
                }
            }

            hr = inputType.SetUINT32(MFAttributesClsid.MF_MT_INTERLACE_MODE, (int)MFVideoInterlaceMode.Progressive);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed setting the MF_MT_INTERLACE_MODE, error={hr}");
            }

            hr = MFExtern.MFSetAttributeSize(inputType, MFAttributesClsid.MF_MT_FRAME_SIZE, size.Width, size.Height);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed setting the MF_MT_FRAME_SIZE, error={hr}");
            }
            hr = MFExtern.MFSetAttributeRatio(inputType, MFAttributesClsid.MF_MT_FRAME_RATE, VIDEO_FPS , 1);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed setting the MF_MT_FRAME_RATE, error={hr}");
            }
            hr = MFExtern.MFSetAttributeRatio(inputType, MFAttributesClsid.MF_MT_PIXEL_ASPECT_RATIO, 1, 1);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed setting the MF_MT_PIXEL_ASPECT_RATIO, error={hr}");
            }

            return inputType;
        }

        /// <summary>
        /// One plane maps to 8-bit paletted RGB8, three to RGB24 and four to RGB32; any other count
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static Guid GetSubtypeFor(int planes)
        {
            switch (planes)
            {
                case 1:
                    return MFMediaType.RGB8;
                case 3:
                    return MFMediaType.RGB24;
                case 4:
                    return MFMediaType.RGB32;
                default:
                    throw new ArgumentOutOfRangeException(nameof(planes));

            }
        }

        /// <summary>
        /// The bitrate scales with the pixel rate: width × height × 30 × 0.07 × 2. For 640×480 that
        /// gives 1,290,240 bits per second.
        /// </summary>
        private static IMFMediaType CreateEncoderType(Size size)
        {
            const int bitratePerPixelPerSecond = 2;
            var bitrate = (long)(size.Width * size.Height * VIDEO_FPS * 0.07 * bitratePerPixelPerSecond);

            var hr = MFExtern.MFCreateMediaType(out var encoderType);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed on call to MFCreateMediaType, error={hr}");
            }

            hr = encoderType.SetGUID(
                MFAttributesClsid.MF_MT_MAJOR_TYPE, MFMediaType.Video);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed setting the MF_MT_MAJOR_TYPE, error={hr}");
            }
            hr = encoderType.SetGUID(
                MFAttributesClsid.MF_MT_SUBTYPE, MFMediaType.WMV3);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed setting the MF_MT_SUBTYPE, error={hr}");
            }
            // The long bitrate is narrowed to uint for the attribute.
            hr = encoderType.SetUINT32(MFAttributesClsid.MF_MT_AVG_BITRATE, (uint)bitrate);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed setting the MF_MT_AVG_BITRATE, error={hr}");
            }
            hr = encoderType.SetUINT32(MFAttributesClsid.MF_MT_INTERLACE_MODE, (int)MFVideoInterlaceMode.Progressive);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed setting the MF_MT_INTERLACE_MODE, error={hr}");
            }
            hr = MFExtern.MFSetAttributeSize(encoderType, MFAttributesClsid.MF_MT_FRAME_SIZE, size.Width, size.Height);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed setting the MF_MT_FRAME_SIZE, error={hr}");
            }
            hr = MFExtern.MFSetAttributeRatio(encoderType, MFAttributesClsid.MF_MT_FRAME_RATE, VIDEO_FPS, 1);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed setting the MF_MT_FRAME_RATE, error={hr}");
            }
            hr = MFExtern.MFSetAttributeRatio(encoderType, MFAttributesClsid.MF_MT_PIXEL_ASPECT_RATIO, 1, 1);
            if (hr != HResult.S_OK)
            {
                throw new Exception($"Failed setting the MF_MT_PIXEL_ASPECT_RATIO, error={hr}");
            }

            return encoderType;
        }
        /// <summary>
        /// Nothing is released here; the writer is released in CaptureThreadClosing.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {

        }

        public override CaptureFormat CaptureFormat => CaptureFormat.Wmv;

    }
}
