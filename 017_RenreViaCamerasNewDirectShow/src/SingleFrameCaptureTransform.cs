/*
 * Writes one frame to a PNG file and ignores every later frame. The constructor puts the file name
 * provider into single-file PNG mode. The first TransformFrame call flips the bitmap and saves it,
 * then marks capture as done whether or not the save worked; CaptureSuccess becomes true only when
 * it did.
 */
using DirectShowLib;

using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;

namespace RenreVia.Cameras.NewDirectShow
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Forms;

    public class SingleFrameCaptureTransform : IFrameTransform, IWithROIRect, IFrameTransformCapabilities
    {
        private readonly IFileNameProvider _fnp;
        private volatile bool _hasCaptured = false;

        public bool RequiresLiveMode => true;

        public UserControl GetControl()
        {
            return null;
        }

        public string Status { get; }

        public SingleFrameCaptureTransform(IFileNameProvider fnp)
        {
            _fnp = fnp;
            fnp.Initialize(FileNameProviderModes.SingleFile, ".png");
        }

        public bool HasCaptured => _hasCaptured;

        public bool CaptureSuccess { get; private set; }

        public IFrameTransformCapabilities Capabilities => this;

        public string Name => nameof(SingleFrameCaptureTransform);

        public bool TransformFrame(ICapturedFrame frame) => TransformFrame(frame, true);

        public bool TransformFrame(ICapturedFrame frame, bool upsideDown)
        {
            // Once a capture has been attempted, each later frame returns false and WantsFrame
            // reports false.
            if (_hasCaptured)
                return false;

            try
            {
                using (var bmp = frame.GetFrameBitmap())
                {
                    // Rotating 180 degrees and then flipping horizontally amounts to a vertical
                    // flip, which turns the image upside down.
                    bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
                    bmp.Save(_fnp.GetFilename(null, true), ImageFormat.Png);
                }
                CaptureSuccess = true;
            }
            finally
            {
                // Set in finally so a failing save still ends capture; the exception then reaches
                // the caller with CaptureSuccess still false.
                _hasCaptured = true;
            }
            return true;
        }

        public bool SupportsPixelFormat(PixelFormat pixelFormat)
        {
            return true;
        }

        public bool SetROIRect(Rectangle value)
        {
            // Ignored
            return false;
        }

        public bool SupportsROI => false;

        public bool AltersImage => true;

        public bool RequiresROI => false;

        public void SetActive(bool isActive)
        {
        }

        public bool IsFocusScore => false;

        public bool AcceptsRawFrame()
        {
            return true;
        }

        public bool WantsFrame => !_hasCaptured;

        /// <summary>
        /// False, so SampleGrabberCallback runs this in its first stage when it is the manipulating
        /// transform.
        /// </summary>
        public bool IsEndOfChainTransform => false;
    }
}
