/*
 * Simulates a high-speed planetary camera by drawing an embedded image centred on a frame of the
 * selected resolution. The frame is converted to the chosen planes and bit depth, then gets
 * optional focus blur, drifting seeing and brightness-dependent noise. A stopwatch paces GrabFrame
 * so frames come no faster than the exposure time. Noise comes from a table of bell-shaped values
 * built once in the constructor and read from a random start each frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using RenreVia.ImageProcessing;

namespace RenreVia.Cameras.Fake
{
    class FakePlanetaryCamera : FakeCameraProxyBase
    {
        private Bitmap _bm;
        private SimpleOnOffFeature _randomOffset;
        private SimpleOnOffFeature _randomBlur;
        private FakeIntFeature _randomNoise;
        private FakeIntFeature _focusOffset;
        /// <summary>
        /// Random-walk state for the seeing blur, damped each frame so it stays near zero.
        /// </summary>
        private float _focusDrift = 0;
        private readonly Random _rand = new Random();
        private sbyte[] _noise;
        private const int _noiseLen = 58731; // noise table walked from a random start gives quasi random noise without needing to call Random for every pixel.
        /// <summary>
        /// Measures time since the previous frame; GrabFrame restarts it after each wait.
        /// </summary>
        private Stopwatch _sw = Stopwatch.StartNew();

        /// <summary>
        /// Histogram of rounded drift, offset by 10 so values -10..10 map to slots 0..20.
        /// </summary>
        private int[] _driftStats = new int[21];

        public FakePlanetaryCamera(DeviceTagData dtd) : base(dtd)
        {
            using (var stm = Assembly.GetExecutingAssembly().GetManifestResourceStream("RenreVia.Cameras.Fake.622px-PIA02873.jpg"))
            {
                this._bm = new Bitmap(stm);
            }

            this._noise = new sbyte[_noiseLen];
            var r = new Random();
            for (int i = 0; i < _noiseLen; i++)
            {
                // The sum of four draws of 0..63 ranges 0..252 and clusters near its middle.
                // Subtracting 128 gives -128..124 with mean -2, which fits in an sbyte.
                this._noise[i] = (sbyte)(r.Next(64) + r.Next(64) + r.Next(64) + r.Next(64) - 128);
            }
        }

        protected override ICapturedFrame GrabFrame()
        {
            // Spins until the exposure time has passed since the last frame; with the default 50
            // ms that caps output near 20 frames per second.
            SpinWait.SpinUntil(() =>
            {
                return this._sw.ElapsedMilliseconds >= this._exposureControl.ExposureMs;
            });
            this._sw.Restart();

            var size = this._resolutionPropertyControl.GetSize();
            var image = BufferFrame.CreateBitmap(size.Width, size.Height, PixelFormat.Format32bppRgb);
            using (var g = Graphics.FromImage(image))
            {
                // Three draws of 0..9 give 0..27 pixels, weighted towards the middle, and only
                // ever shift right or down.
                var xoffset = this._randomOffset.BoolValue
                    ? this._rand.Next(10) + this._rand.Next(10) + this._rand.Next(10)
                    : 0;
                var yoffset = this._randomOffset.BoolValue
                    ? this._rand.Next(10) + this._rand.Next(10) + this._rand.Next(10)
                    : 0;
                // Centres the bitmap; when it is larger than the frame the position goes negative
                // and the edges are cropped.
                var xz = (image.Width - this._bm.Width)/2 + xoffset;
                var yz = (image.Height - this._bm.Height)/2 + yoffset;
                g.DrawImageUnscaled(this._bm, xz, yz);
            }
            var frame = new BufferFrame(image);
            // Planes are changed before bit depth, and each replaced frame is released so only the
            // final buffer survives.
            if (frame.Info.ColorPlanes != this._colourPropertyControl.ColorPlanes)
            {
                var newFrame = frame.ChangeColorPlaneCount(this._colourPropertyControl.ColorPlanes);
                frame.Release();
                frame = newFrame;
            }
            if (frame.Info.BitDepth != this._colourPropertyControl.BitDepth)
            {
                var newFrame = frame.ChangeBitDepth(this._colourPropertyControl.BitDepth);
                frame.Release();
                frame = newFrame;
            }

            // Focus offset -10..10 gives a base radius of -5..5; the sign is dropped below, so
            // offsets either side of zero blur equally.
            var blurRadius = this._focusOffset.Value / 2f;

            if (this._randomBlur.BoolValue)
            {
                // Adds a step of -1..1 in 0.2 increments, then damps by 0.9. Starting at 0,
                // |drift| can never exceed 9, so the histogram index stays within 1..19.
                this._focusDrift += (_rand.Next(11) - 5) / 5f;
                this._focusDrift *= (0.9f);
                this._driftStats[(int)Math.Round(this._focusDrift) + 10] += 1;
                blurRadius += this._focusDrift;
            }

            blurRadius = Math.Abs(blurRadius);
            // A zero radius skips the blur, e.g. focus 0 with seeing off.
            if (blurRadius > 0f)
            {
                OpenCVMatrixTransform.GaussianBlur(frame, blurRadius);
            }
            

            if (this._randomNoise.Value != 0)
            {
                ApplyNoise(frame, this._randomNoise.Value);
            }

            return frame;
        }


        /// <summary>
        /// Noise strength per pixel value is noiseScale/10 * sqrt(value)/64, so brighter pixels get
        /// more noise. For example, scale 10 and value 100 give 0.156, so a table entry of 64
        /// shifts the pixel by 10. Every byte is treated as a sample; zero bytes stay black and
        /// don't advance the table index.
        /// </summary>
        private unsafe void ApplyNoise(ICapturedFrame frame, long noiseScale)
        {
            var sigmas = new float[256];
            for (int i = 0; i < 256; i++)
            {
                sigmas[i] = (float)(noiseScale / 10f * Math.Sqrt(i) / 64.0);
            }
            var buff = (byte*)frame.Buffer.ToPointer();
            var randStart = this._rand.Next(_noiseLen);

            for (int i = 0; i < frame.BufferSize; i++)
            {
                int pixel = *buff;
                if (pixel > 0)
                {
                    // The product is truncated toward zero, then the sum is clamped to 0..255.
                    pixel += (int)(_noise[randStart] * sigmas[pixel]);
                    *buff = (byte)(pixel < 0 ? 0 : (pixel > 255 ? 255 : pixel));
                    randStart = (randStart + 1) % _noiseLen; // quasi random noise. Distribution is the same each frame, but the order changes according to randStart.
                }
                buff++;
            }
        }

        protected override void AddMoreControls(IPreviewControl previewControl, ControlMap result)
        {
            this._randomOffset = new SimpleOnOffFeature(new PropertyName("Random Offset"), false);
            this._randomBlur = new SimpleOnOffFeature(new PropertyName("Random Seeing"), false);
            // Noise starts off here, unlike the deep-sky camera.
            this._randomNoise = new FakeIntFeature(0, 50) { Name = new PropertyName("Random Noise"), Value = 0 };
            this._focusOffset = new FakeIntFeature(-10, 10) { Name = new PropertyName("Focus Offset"), Value = 0 };
            var controls = new List<IBasePropertyControl>
            {
                new IntPropertyControl(this._randomNoise, previewControl),
                new DiscreteValuePropertyControl(this._randomBlur, previewControl),
                new DiscreteValuePropertyControl(this._randomOffset, previewControl),

                new IntPropertyControl(this._focusOffset, previewControl){Id = CommonPropertyIDs.FocusPosition},
            };
            result.Add("Testing Controls", controls);

            // The base class has already created the exposure control; 50 ms paces frames through
            // the stopwatch wait.
            this._fakeExposureControl.ExposureMs = 50;
        }

        protected override List<ColourSpace> GetColourSpaces()
        {
            return new List<ColourSpace>
            {
                new ColourSpace(ColourSpaceId.RGB, "RGB32", 1, 4),
                new ColourSpace(ColourSpaceId.MONO, "MONO8"),
            };
        }

        protected override string GetDefaultColourSpace()
        {
            // Must be one of the two names from GetColourSpaces.
            return "MONO8";
        }
    }
}
