/*
 * Keeps only the newest grabbed frame for a consumer to collect. Each grab result is copied into a
 * new BufferFrame, through the frame unpacker when one is set or directly for unpacked formats.
 * Any uncollected earlier frame is then released, and the camera buffer is queued again.
 * GetLatestFrame hands the frame over and empties the slot, so each frame is returned once.
 * OnStartCapture must run before grabbing, since it sets the size and colour-space data that
 * copying uses.
 */
using System;
using PylonC.NET;
using PylonC.NETSupportLibrary;
using RenreVia.Base;

namespace RenreVia.Cameras.Basler
{
    /// <summary>
    /// Keeps the most recently grabbed frame, unpacked where needed, 
    /// until the capture code collects it.
    /// </summary>
    internal class ProxyImageProvider: ImageProvider
    {
        private readonly object _lock = new object();
        private BufferFrame _currentFrame = null;

        protected System.Drawing.Size _size;
        protected IColourSpace _colourSpace;
        private bool _packed;
        private ColourSpaceInfo _colourSpaceInfo;

        protected override void HandleGrabbedFrame(PylonGrabResult_t grabResult)
        {
            // Copying happens outside the lock, so the consumer waits only for the swap.
            var frame = CreateBufferFrame(grabResult);
            lock (_lock)
            {
                _currentFrame?.Release();
                _currentFrame = frame;
            }
            // The buffer is requeued only after its data has been copied out.
            Pylon.StreamGrabberQueueBuffer(_hGrabber, grabResult.hBuffer, 0);
        }

        public BufferFrame GetLatestFrame()
        {
            lock (_lock)
            {
                var result = _currentFrame;
                // The caller takes the frame over; a second call before the next grab returns
                // null.
                _currentFrame = null;
                return result;
            }
        }

        public override void OnStartCapture(IColourSpace colourSpaceControl, System.Drawing.Size sz)
        {
            _size = sz;
            // Frames are described by the unpacked colour space, so 12-bit data is laid out as
            // 16-bit.
            _colourSpace = new UnpackedColourSpace(colourSpaceControl);
            _colourSpaceInfo = new ColourSpaceInfo(_colourSpace);
            _packed = colourSpaceControl.IsPacked;
            base.OnStartCapture(colourSpaceControl, sz);
        }

        private BufferFrame CreateBufferFrame(PylonGrabResult_t grabResult)
        {
            if (!MBuffers.TryGetValue(grabResult.hBuffer, out var frameBuffer))
            {
                throw new Exception("Failed to find the buffer associated with the handle returned in grab result.");
            }

            if (FrameUnpacker != null)
            {
                FrameUnpacker.UnpackData(frameBuffer.Pointer, (int)grabResult.PayloadSize);
                var result = new BufferFrame(_size.Width, _size.Height, _colourSpaceInfo);
                result.CopyFrom(FrameUnpacker.UnpackedData, FrameUnpacker.UnpackedLength);
                return result;
            }

            if (!_packed)
            {
                var result = new BufferFrame(_size.Width, _size.Height, _colourSpaceInfo);
                result.CopyFrom(frameBuffer.Pointer, (int)grabResult.PayloadSize);
                // Shifts 16-bit samples when the effective depth is lower: depth 16 with effective
                // 12 shifts by 4.
                if (_colourSpace.BitDepth > _colourSpace.EffectiveBitDepth 
                    && (_colourSpace.BitDepth == 16))
                {
                    result.BitshiftShorts(_colourSpace.BitDepth - _colourSpace.EffectiveBitDepth);
                }
                return result;
            }

            // Packed data with no unpacker yields null, which HandleGrabbedFrame stores as the
            // current frame.
            return null;
        }

        public override void OnStopCapture()
        {
            ClearCurrentFrame();
            base.OnStopCapture();
        }

        public override void Start()
        {
            ClearCurrentFrame();
            base.Start();
        }

        private void ClearCurrentFrame()
        {
            lock (_lock)
            {
                _currentFrame?.Release();
                _currentFrame = null;
            }
        }
    }
}
