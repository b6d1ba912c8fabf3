/*
 * Builds the capture sizes offered for a QHY camera from the width and height in its image format.
 * It reports sizes divided by the factor held by a separate bin control. A verifier keeps
 * requested sizes within bounds, with widths a multiple of 4 and heights even.
 */
using static RenreVia.Cameras.QHY.QHYSDK;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using System;
using System.Drawing;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.QHY
{
    class ResolutionPropertyControl : CustomResolutionControlBase
    {
        private readonly Camera _camera;
        private readonly BinPropertyControl _bin;

        public ResolutionPropertyControl(IPreviewControl previewControl, Camera camera, BinPropertyControl bin) : base(
            previewControl)
        {
            _camera = camera;
            _bin = bin;
            uint w, h, bpp, channels;
            // Only width and height feed the choices; bits per pixel, channels and the size
            // queries below are only logged.
            _camera.GetImageFormat(out w, out h, out bpp, out channels);
            Logger.Info($@"GetImageFormat returned {w}x{h}x{bpp}x{channels}");
            Logger.Info($@"Overscan area is {_camera.GetOverscanSize()}");
            Logger.Info($@"Effective area is {_camera.GetEffectiveSize()}");
            Logger.Info($@"Chip size is {_camera.GetChipSize()}");
            SetupChoices(w, h);
        }

        private void SetupChoices(uint width, uint height)
        {
            // The full format size becomes the sensor and maximum size used by the size getters
            // below.
            _maxWidth = (int)width;
            _maxHeight = (int)height;
            AddChoice(width, height);
            if (width != height)
            {
                // A square choice on the shorter side, for example 2000x2000 for a 3000x2000
                // sensor, is added only when the sensor is not already square.
                AddChoice(Math.Min(width, height), Math.Min(width, height));
            }

            // Fractional choices scale the full size, so 0.75 of 3000x2000 gives 2250x2000. Fixed
            // common sizes follow.
            AddChoice(width * 0.75, height);
            AddChoice(width, height * 0.75);
            AddChoice(width * 0.75, height * 0.75);
            AddChoice(width * 0.5, height);
            AddChoice(width, height * 0.5);
            AddChoice(width * 0.5, height * 0.5);
            AddChoice(width * 0.5, height * 0.25);
            AddChoice(width * 0.25, height * 0.5);
            AddChoice(width * 0.25, height * 0.25);
            AddChoice(1600, 1200);
            AddChoice(1280, 1024);
            AddChoice(1024, 768);
            AddChoice(800, 600);
            AddChoice(640, 480);
            AddChoice(320, 240);
            FinishInitialization();
        }

        protected override ISizeVerification CreateSizeVerifier()
        {
            return new EvenSizeVerifier();
        }

        protected override void SizeChanged()
        {
        }

        public override Size GetSize()
        {
            var bin = _bin.Bin;
            // Integer division drops remainders: 3000x2000 at bin 3 gives 1000x666.
            return new Size(_width / bin, _height / bin);
        }

        public override Size GetSensorSize()
        {
            return new Size(_maxWidth, _maxHeight);
        }

        public override Size GetMaxBinnedSize()
        {
            var bin = _bin.Bin;
            return new Size(_maxWidth / bin, _maxHeight / bin);
        }

        public void ResetSize(Size sensorsize)
        {
            // Old choices are cleared first so those for the previous sensor size do not stay
            // beside the new ones.
            _choices.Clear();
            SetupChoices((uint) sensorsize.Width, (uint) sensorsize.Height);
        }
    }

    class EvenSizeVerifier : ISizeVerification
    {
        public Tuple<string, Size> Verify(Size szDesired, Size min, Size max)
        {
            int W = szDesired.Width;
            int H = szDesired.Height;

            if (W % 4 != 0)
            {
                // Width is rounded down before clamping, so 1023 becomes 1020; clamping can then
                // replace it with the min or max width.
                W = (W / 4) * 4;
            }

            W = Math.Min(Math.Max(min.Width, W), max.Width);
            H = Math.Min(Math.Max(min.Height, H), max.Height);

            // Height is rounded up after clamping, or down when rounding up would exceed the
            // maximum.
            if (H % 2 == 1) H = H + 1 > max.Height ? H - 1 : H + 1;

            var szFixed = new Size(W, H);
            // The message is set whenever the result differs from the request, including when only
            // clamping changed it.
            return
                Tuple.Create(szFixed != szDesired ? "Width must be a multiple of 4, height must be even." : "", szFixed);
        }
    }
}
