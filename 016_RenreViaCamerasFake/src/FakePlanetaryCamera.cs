/*
 * Simulates a planetary camera that paces frames by the exposure time and draws an embedded planet
 * image onto a black frame of the current resolution. Each frame is converted to the selected
 * colour space, then optionally blurred using a focus offset plus a damped random drift. It can
 * also get brightness-scaled noise drawn from a table built once in the constructor. The features
 * that steer this are created in AddMoreControls, and GrabFrame reads them, so they must exist
 * before the first grab.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Features;

namespace RenreVia.Cameras.Fake
{
    internal class FakePlanetaryCamera : FakeCameraProxyBase
    {
        private readonly Bitmap _bm;
        private SimpleOnOffFeature _randomOffset;
        private SimpleOnOffFeature _randomBlur;
        private FakeIntFeature _randomNoise;
        private FakeIntFeature _focusOffset;
        private float _focusDrift;
        private readonly sbyte[] _noise;
        private const int _noiseLen = 58731;
        private readonly Random _rand = new Random();
        private readonly Stopwatch _sw = Stopwatch.StartNew();
        /// <summary>
        /// Counts the rounded focus drift, shifted by 10 so that drift values -10..10 land in
        /// indexes 0..20.
        /// </summary>
        private readonly int[] _driftStats = new int[21];

        public FakePlanetaryCamera(DeviceTagData dtd) : base(dtd)
        {
            using (
                Stream stream = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("RenreVia.Cameras.Fake.622px-PIA02873.jpg"))
            {
                _bm = new Bitmap(stream);
            }
            _noise = new sbyte[_noiseLen];						// Initialise the gaussian noise pattern
            Random random = new Random();
            for (int i = 0; i < _noiseLen; i++)
            {
                // Each value is the sum of four draws from 0..63 minus 128, giving -128..124 with
                // most values near zero.
                _noise[i] = (sbyte) (random.Next(64) + random.Next(64) + random.Next(64) + random.Next(64) - 128);
            }
        }

        protected override BufferFrame GrabFrame(CancellationToken token)
        {
            // Wait for exposure to complete
            var wait = (int)(_exposureControl.ExposureMs - _sw.ElapsedMilliseconds);
            // Waits out the rest of the exposure without spinning; stop or cancel ends it early.
            if (wait > 0 && WaitHandle.WaitAny(new[] { _stopEvent, token.WaitHandle }, wait) != WaitHandle.WaitTimeout)
                return null;
            // The stopwatch restarts after the wait, so the next call waits only for the part of
            // the exposure not already spent building this frame. If building took longer than the
            // exposure, the wait is zero or negative and is skipped.
            _sw.Restart();
            // Create a black image
            Size sz = _resolutionPropertyControl.GetSize();
            var bm = BufferFrame.CreateBitmap(sz.Width, sz.Height, PixelFormat.Format32bppRgb);

            using (var g = Graphics.FromImage(bm))
            {   
                // The sum of three draws from 0..9 gives 0..27 pixels, weighted toward the middle,
                // so the image only ever shifts right or down.
                var xOffset = _randomOffset.BoolValue
                    ? _rand.Next(10) + _rand.Next(10) +
                      _rand.Next(10)
                    : 0;
                var yOffset = _randomOffset.BoolValue
                    ? _rand.Next(10) + _rand.Next(10) +
                      _rand.Next(10)
                    : 0;
                // Draw the "planet" into the image
                var x = ((bm.Width - _bm.Width)/2) + xOffset;
                // The planet is centred in the frame; if the frame is smaller than the image, x or
                // y goes negative and the image is clipped.
                var y = ((bm.Height - _bm.Height)/2) + yOffset;
                g.DrawImageUnscaled(_bm, x, y);
            }
            BufferFrame result = new BufferFrame(bm, true);
            // The conversions run before blur and noise, so those act on the bytes of the selected
            // format. Each conversion yields a new frame, and the previous one is released.
            if (result.Info.ColorPlanes != _colourPropertyControl.ColorPlanes)
            {
                var tmp = result.ChangeColorPlaneCount(_colourPropertyControl.ColorPlanes);
                result.Release();
                result = tmp;
            }
            if (result.Info.BitDepth != _colourPropertyControl.BitDepth)
            {
                var tmp = result.ChangeBitDepth(_colourPropertyControl.BitDepth);
                result.Release();
                result = tmp;
            }

            // Blur the image if required
            float sigma = _focusOffset.Value / 2f;
            if (_randomBlur.BoolValue)
            {
                // Each step adds -1.0..+1.0 in steps of 0.2 and then damps by 0.9. The drift
                // therefore never exceeds ±9, and its stats index stays within the array.
                _focusDrift += (_rand.Next(11) - 5) / 5f;
                _focusDrift *= 0.9f;
                _driftStats[(int) (Math.Round(_focusDrift) + 10)]++;
                sigma += _focusDrift;
            }
            // Negative focus offsets blur like positive ones: an offset of -4 gives sigma -2,
            // which becomes 2.
            sigma = Math.Abs(sigma);
            if (sigma > 0)
            {
                OpenCVImageUtils.GaussianBlur(result, sigma);
            }
            // Add noise if required
            if (_randomNoise.Value != 0)
            {
                ApplyNoise(result, _randomNoise.Value);
            }

            return result;
        }

        private unsafe void ApplyNoise(ICapturedFrame frame, long noiseScale)
        {
            // precalculate array to scale noise with brightness
            float[] noiseFactors = new float[256];
            for (int i = 0; i < 256; i++)
            {
                // The factor grows with the square root of the pixel value. At noiseScale 50, a
                // value of 64 gets 5*8/64 = 0.625 and a value of 255 gets about 1.25.
                noiseFactors[i] = (float)((noiseScale / 10f) * (Math.Sqrt(i) / 64));
            }

            using (var lease = frame.GetBufferLease())
            {
                var data = (byte*)((IntPtr)lease.Buffer).ToPointer();
                // Each frame starts at a random point in the table. The index advances only on
                // nonzero bytes and wraps at the end of the table.
                int n = _rand.Next(_noiseLen);
                for (int i = 0; i < (long)frame.BufferSize; i++)
                {
                    int v = *data;
                    // Zero bytes are left untouched, so the black background stays black.
                    if (v > 0)
                    {
                        v += (int) (_noise[n]*noiseFactors[v]);
                        *data = (byte)(v < 0 ? 0 : v > 255 ? 255 : v);
                        n = (n + 1) % _noiseLen;
                    }
                    data++;
                }
            }
        }

        protected override void AddMoreControls(IPreviewControl previewControl, ControlMap result)
        {
            _randomOffset = new SimpleOnOffFeature(new PropertyName("Random Offset"), false);
            _randomBlur = new SimpleOnOffFeature(new PropertyName("Random Seeing"), false);
            _randomNoise = new FakeIntFeature(0, 50) {Name = new PropertyName("Random Noise"), Value = 0};
            _focusOffset = new FakeIntFeature(-10, 10) {Name = new PropertyName("Focus Offset"), Value = 0};
            var ctrl = new List<IBasePropertyControl>
            {
                new IntPropertyControl(_randomNoise, previewControl),
                new DiscreteValuePropertyControl(_randomBlur, previewControl, false),
                new DiscreteValuePropertyControl(_randomOffset, previewControl, false),
                new IntPropertyControl(_focusOffset, previewControl) { Id = CommonPropertyIDs.Focus }
            };
            result.Add(CategoryNames.TestingControls, ctrl);
            // Building the controls also sets this camera's default exposure to 50 ms.
            _fakeExposureControl.ExposureMs = 50;
        }

        protected override List<ColourSpace> GetColourSpaces()
        {
            return new List<ColourSpace>
            {
                new ColourSpace(ColourSpaceId.RGB, "RGB32", 1, 4, false, 8),
                new ColourSpace(ColourSpaceId.Mono, "MONO8", 1, 1, false, 8)
            };
        }

        protected override string GetDefaultColourSpace()
        {
            return "MONO8";
        }
    }
}
