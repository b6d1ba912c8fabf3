/*
 * Simulates a camera by turning a chosen image file into frames: each grab clones the loaded image
 * or makes a blank frame, then scales brightness by exposure and gain, blurs, shifts and rotates
 * it, and applies gamma. It then converts the frame to the selected colour format and adds noise,
 * an inverted flat and a dark frame. AddMoreControls builds the testing controls whose values
 * GrabFrame reads on every frame, and UpdateResolution keeps the resolution control matched to the
 * chosen image so the size check in GrabFrame passes. The state carried between frames is the
 * cumulative rotation angle and the decaying focus drift. SetupGrabThread reloads the image and
 * lets the first grab skip the exposure wait.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using Matrix = System.Drawing.Drawing2D.Matrix;

namespace RenreVia.Cameras.Fake
{
    internal class FakeCameraProxy : FakeCameraProxyBase
    {
        /// <summary>
        /// On/off switches read once per frame in GrabFrame; each starts off.
        /// </summary>
        private SimpleOnOffFeature _randomRotate;
        private SimpleOnOffFeature _randomOffset;
        private SimpleOnOffFeature _randomBlur;
        /// <summary>
        /// Noise strength 0..50; zero disables the noise step, and larger values widen the Gaussian
        /// spread.
        /// </summary>
        private FakeIntFeature _randomNoise;
        /// <summary>
        /// Shared generator for the focus drift; the offset jitter creates its own Random on every
        /// frame.
        /// </summary>
        private readonly Random _rand = new Random();
        /// <summary>
        /// Random source that produces normally distributed values through RandomGauss.
        /// </summary>
        public class Gaussian : Random
        {
            // Box-Muller contains an analytic method for transforming a set of random
            // uniform distributions to gaussian distribution
            // http://en.wikipedia.org/wiki/Normal_distribution#Generating_values_from_normal_distribution

            public Gaussian(int seed)
                : base(seed)
            {
            }

            public Gaussian()
            {
            }

            /// <summary>
            /// Scratch values overwritten on every RandomGauss call; they carry nothing from one
            /// call to the next.
            /// </summary>
            private double u1, u2;
            private double temp1, temp2;

            /// <summary>
            /// Draws two uniforms, forms the radius sqrt(-2 ln u1) and the angle 2πu2, and keeps
            /// only the cosine component, so each call yields one sample scaled by sigma and
            /// shifted by mu; the sine partner is discarded. A sigma of zero or less throws.
            /// </summary>
            public double RandomGauss(double mu = 0, double sigma = 1)
            {
                if (sigma <= 0) throw new ArgumentOutOfRangeException("sigma", "Must be greater than zero.");
                u1 = NextDouble();
                u2 = NextDouble();
                temp1 = Math.Sqrt(-2 * Math.Log(u1));
                temp2 = 2 * Math.PI * u2;
                return mu + sigma * (temp1 * Math.Cos(temp2));
            }
        }
        private FileDropDownDiscreteValuePropertyControl _imageChooser;

        /// <summary>
        /// Image chooser variant that reports -1 as its target plane count instead of the base
        /// value; GrabFrame converts the plane count itself after processing.
        /// </summary>
        private class NoPlaneChangeFileDropDownProp : FileDropDownDiscreteValuePropertyControl
        {
            protected override int GetTargetColorPlanes()
            {
                return -1;
            }

            public NoPlaneChangeFileDropDownProp(PropertyName name, IPreviewControl previewControl, string cameraName, IResolution resolutionControl, ColourSpacePropertyControl colourPropertyControl, bool enforceResolutionMatch) : base(name, previewControl, cameraName, resolutionControl, colourPropertyControl, enforceResolutionMatch)
            {
            }
        }
        private NoiseSelectionControl _darkNoiseControl;
        private FakeST4 _st4Control;
        private DoublePropertyControl _st4Scaling;
        private IntPropertyControl _st4Rotation;
        /// <summary>
        /// Persists between frames and decays toward zero on each frame while the random seeing
        /// switch is on.
        /// </summary>
        private float _focusDrift;
        private FakeIntFeature _focusOffset;
        /// <summary>
        /// Set true by SetupGrabThread so the first grab skips the exposure wait; the first
        /// GrabFrame clears it.
        /// </summary>
        private bool _firstFrame = false;

        public FakeCameraProxy(DeviceTagData dtd) : base(dtd)
        {
        }

        /// <summary>
        /// Builds the testing controls after the base has created the colour, resolution, exposure
        /// and gain controls, because several constructors here take those. It ends by setting a
        /// 1000 ms exposure and matching the resolution to the default image.
        /// </summary>
        protected override void AddMoreControls(IPreviewControl previewControl, ControlMap result)
        {
            _randomRotate = new SimpleOnOffFeature(new PropertyName("Random Rotation"), false);
            _randomOffset = new SimpleOnOffFeature(new PropertyName("Random Offset"), false);
            _randomBlur = new SimpleOnOffFeature(new PropertyName("Random Seeing"), false);
            _randomNoise = new FakeIntFeature(0, 50) { Name = new PropertyName("Random Noise"), Value = 0 };

            // The default image is a sample file beside the assembly.
            var sampleFile = System.IO.Path.Combine(RenreVia.Base.ActivationContext.AssemblyDirectory, "SampleFiles\\m42_dim.png");
            _imageChooser = new NoPlaneChangeFileDropDownProp(new PropertyName("Image"), previewControl, Name, _resolutionPropertyControl, _colourPropertyControl, false) { Value = sampleFile };
            // Changing the image resizes the resolution control, so grabbed frames pass the size
            // check.
            _imageChooser.Changed += ImageChooserOnChanged;
            
            _darkNoiseControl = new NoiseSelectionControl(previewControl, Name, _resolutionPropertyControl, _colourPropertyControl, "SampleFiles\\1280x960x32RGB_dark.png");
            _antiFlatControl = new AntiFlatSelectionControl(previewControl, Name, _resolutionPropertyControl, _colourPropertyControl);
            _st4Control = new FakeST4();

            // GrabFrame divides the guide rate by 1000; the default of 10 turns each unit of guide
            // amount into 0.01 of offset.
            _st4Scaling = new DoublePropertyControl(new MockFloatFeature(new PropertyName("ST4 Rate"))
            {
                Minimum = .1,
                Maximum = 1000.0,
                Value = 10.0
            }, null, previewControl)
            {
                Logarithmic = true,
            };
            // Angle in degrees by which the guide offset is rotated before it is added to the
            // frame offset.
            _st4Rotation = new IntPropertyControl(new MockIntFeature(new PropertyName("ST4 Rotation"))
            {
                Minimum = 0,
                Maximum = 360,
            }, null, previewControl);

            // A focus offset of -10..10 becomes a blur of half its absolute value, so at most 5.
            _focusOffset = new FakeIntFeature(-10, 10) { Name = new PropertyName("Focus Offset"), Value = 0 };
            
            var featureControls = new List<IBasePropertyControl>()
            {
                _st4Rotation,
                _st4Scaling,
                _st4Control,
                _antiFlatControl,
                _darkNoiseControl,
                new IntPropertyControl(_focusOffset, previewControl) { Id = (CommonPropertyIDs)8 },
                new IntPropertyControl(_randomNoise, previewControl),
                new DiscreteValuePropertyControl(_randomBlur, previewControl, false),
                new DiscreteValuePropertyControl(_randomOffset, previewControl, false),
                new DiscreteValuePropertyControl(_randomRotate, previewControl, false),
                _imageChooser
            };
            result.Add(CategoryNames.TestingControls, featureControls);
            
            _fakeExposureControl.ExposureMs = 1000;
            UpdateResolution();
        }

        /// <summary>
        /// Formats offered by the colour space control; GrabFrame converts the frame's plane count
        /// to match the selected one.
        /// </summary>
        protected override List<ColourSpace> GetColourSpaces()
        {
            return new List<ColourSpace>()
            {
                new ColourSpace(ColourSpaceId.RGB, "RGB32", 1, 4, false, 8),
                new ColourSpace(ColourSpaceId.Mono, "MONO8", 1, 1, false, 8),
                new ColourSpace(ColourSpaceId.Mono, "MONO16", 2, 1, false, 16),
                new ColourSpace(ColourSpaceId.Bayer_RGGB, "RAW16", 2, 1, false, 16),
                new ColourSpace(ColourSpaceId.Bayer_RGGB, "RAW8", 1, 1, false, 8)
            };
        }

        protected override string GetDefaultColourSpace()
        {
            return "RGB32";
        }

        /// <summary>
        /// Returns null when stopped or cancelled, or when the frame does not match the current
        /// resolution. Blur, transforms and gamma work on the unconverted image; noise, the flat
        /// and the dark frame are added after conversion to the selected format.
        /// </summary>
        protected override BufferFrame GrabFrame(System.Threading.CancellationToken token)
        {
            // The wait stands in for the exposure: it lasts ExposureMs unless the stop event or
            // the token fires first, and in that case no frame is produced. The first frame after
            // setup skips the wait.
            if (!_firstFrame && (System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[] { _stopEvent, token.WaitHandle }, (int)(_exposureControl.ExposureMs)) != System.Threading.WaitHandle.WaitTimeout))
                return null;
            _firstFrame = false;
            var size = _resolutionPropertyControl.GetSize();

            var surface = _imageChooser.GetFrameReference();
            BufferFrame frame = null;
            if (surface != null)
            {
                // Processing works on the clone; the surface reference is disposed as soon as it
                // has been cloned.
                using (surface)
                    frame = surface.Frame.Clone();
            }
            else
            {
                // Without a chosen image, a frame of the current size and colour format is
                // created.
                frame = new BufferFrame(size.Width, size.Height, _colourSpaceInfo);
            }

            // give the generated image a bit of a brightness boost with exposure so that the gain control seems to make sense
            var exposureFactor = (_exposureControl.ExposureMs / 1000) * (_gain.Value / 100d);
            // Example: 2000 ms at gain 100 gives a factor of 2, doubling pixel values up to
            // saturation; 1000 ms at gain 100 gives 1, and the step is skipped within the 0.01
            // tolerance.
            if (Math.Abs(exposureFactor - 1) > 0.01)
                ApplyExposure(frame, (float)exposureFactor);

            // A chosen image whose size differs from what the resolution control reports cannot be
            // used, so the frame is released and no frame is returned.
            if (frame.Info.Width != size.Width || frame.Info.Height != size.Height)
            {
                // Fallback
                frame.Release();
                return null;
            }

            frame.Info.EndTimeStamp = DateTime.UtcNow;

            var w = frame.Info.Width;
            var h = frame.Info.Height;

            // Simulate some random rotation and offset over time
            var r = new Random();

            int randomRange = 50; // Creates a [-2.5..2.5] range around zero
            // Next(50) yields 0..49, so each offset lands in -2.5..2.4 in steps of 0.1.
            float offsetX = (r.Next(randomRange) - randomRange / 2f) / 10.0f;
            float offsetY = (r.Next(randomRange) - randomRange / 2f) / 10.0f;

            if (!_randomOffset.BoolValue)
            {
                offsetX = offsetY = 0f;
            }

            // Guide amounts are scaled by rate/1000 (rate 10 and amount 100 give 1) and then
            // rotated by the ST4 rotation angle about the origin, so the guide axes can sit at any
            // angle to the image axes.
            PointF scopeOffset = new PointF((float)(_st4Control.GuideEWAmount * (_st4Scaling.Value / 1000)), 
                (float)(_st4Control.GuideNSAmount * (_st4Scaling.Value / 1000)));
            var scopeOffsetRot = new Matrix();
            scopeOffsetRot.Rotate((float)_st4Rotation.Value);
            var offsets = new PointF[] {scopeOffset};
            scopeOffsetRot.TransformPoints(offsets);
            var rotatedScopeOffset = offsets[0];
            offsetX += rotatedScopeOffset.X;
            offsetY += rotatedScopeOffset.Y;

            // OK, random rotation is VERY noticeable, limit it a bit...
            float rotation = 0;
            if (_randomRotate.BoolValue)
            {
                // The angle accumulates across frames and is kept while the switch is off, so
                // re-enabling resumes from the last angle; because it is halved below, each frame
                // turns 0.05 degrees further.
                _rot += 0.1f;
                rotation = _rot;
            }

            // simulate the image moving in and out of focus a bit, with a bit of randomness
            float blur = _focusOffset.Value / 2f;
            if (_randomBlur.BoolValue)
            {
                // Next(11) - 5 gives -5..5, and dividing by 5 gives a step of -1..1; multiplying
                // by 0.9 afterwards pulls the drift back toward zero, so it wanders instead of
                // growing.
                _focusDrift += ((_rand.Next(11) - 5) / 5f);
                _focusDrift *= 0.9f;
                blur += _focusDrift;
            }
            // Focus is symmetric: a negative offset blurs as much as a positive one, and exactly
            // zero skips blurring.
            blur = Math.Abs(blur);

            if (blur > 0)
            {
                OpenCVImageUtils.GaussianBlur(frame, blur);
            }

            // The transforms apply in append order: shift by the offset, move the image centre to
            // the origin, rotate, then move back, so the rotation turns about the centre. For
            // example, on a 1280x960 frame the rotation sits between translations of -640,-480 and
            // +640,+480.
            var m = new Matrix();
            m.Translate(offsetX, offsetY);
            m.Translate(-w / 2f, -h / 2f, System.Drawing.Drawing2D.MatrixOrder.Append);
            m.Rotate(rotation / 2f, System.Drawing.Drawing2D.MatrixOrder.Append);
            m.Translate(w / 2f, h / 2f, System.Drawing.Drawing2D.MatrixOrder.Append);
            OpenCVImageUtils.Transform(frame, m);

            if (_gamma.Value != 1)
                OpenCVImageUtils.ApplyGamma(frame, _gamma.Value);

            // The processed frame can have a different plane count from the selected format. For
            // raw formats a multi-plane frame is mosaicked to RGGB; otherwise planes are added or
            // dropped. The old frame is released only after the new one exists.
            if (frame.Info.ColorPlanes != _colourSpaceInfo.ColorPlanes)
            {
                // Convert back to raw?
                if (_colourSpaceInfo.ColourSpaceId.IsRaw() && frame.Info.ColorPlanes > 1)
                {
                    // This works for 8 bits/pixel at least
                    var raw = frame.MakeBayerRGGBFromRGB();
                    frame.Release();
                    frame = raw;
                }
                else
                {
                    var newFrame = frame.ChangeColorPlaneCount(_colourSpaceInfo.ColorPlanes);
                    frame.Release();
                    frame = newFrame;
                }
            }
            // Stamps the selected colour space id and the exposure onto the frame's info.
            frame.Info.ForceSetColourSpaceIdOnDarkFrameLoad(_colourControl.ColourSpaceId);

            frame.Info.ExposureMs = _exposureControl.ExposureMs;

            // Add some random noise to each pixel

            var noise = _randomNoise.Value;
            // This guard matters: RandomGauss throws for a sigma of zero or less, and a value of
            // zero would produce one.
            if (noise > 0)
                AddRandomNoise(frame, noise);
            
            // A null reference means no anti-flat frame is chosen; the using block then has
            // nothing to dispose.
            using (var anti = _antiFlatControl.GetFrameReference())
            {
                if (anti != null)
                {
                    var flat = new FlatFrame(anti.Frame);
                    flat.Invert();
                    flat.ApplyTo(frame);
                }
            }
            
            // add dark noise if needed
            using (var darkFrame = _darkNoiseControl.GetFrameReference())
            {
                // The dark frame is added pixel by pixel; AddDarkNoise skips it when its buffer
                // size differs.
                if (darkFrame != null)
                    AddDarkNoise(frame, darkFrame.Frame);
            }
            
            return frame;
        }

        /// <summary>
        /// Scales every sample in place by d. Frames deeper than 8 bits are treated as 16-bit
        /// samples, so the element count is half the byte size.
        /// </summary>
        private void ApplyExposure(ICapturedFrame frame, float d)
        {
            using (var access = frame.GetBufferLease())
            {
                if (frame.Info.BitDepth > 8)
                    ApplyExposure16(access.Buffer, frame.BufferSize / 2, d);
                else
                    ApplyExposure8(access.Buffer, frame.BufferSize, d);
            }
        }

        private unsafe void ApplyExposure8(IntPtr buffer, uint elementCount, float f)
        {
            byte* p = (byte*)buffer.ToPointer();
            // Products above 255 saturate at 255 instead of wrapping; the float-to-byte cast drops
            // the fraction.
            for (var i = 0U; i < elementCount; i++)
            {
                *p = (byte)(Math.Min(*p * f, 255));
                p++;
            }
        }

        /// <summary>
        /// Same as ApplyExposure8, but clamped at 65535.
        /// </summary>
        private unsafe void ApplyExposure16(IntPtr buffer, uint elementCount, float f)
        {
            ushort* p = (ushort*)buffer.ToPointer();
            for (var i = 0U; i < elementCount; i++)
            {
                *p = (ushort)(Math.Min(*p * f, ushort.MaxValue));
                p++;
            }
        }

        private void ImageChooserOnChanged(object sender, EventArgs eventArgs)
        {
            UpdateResolution();
        }

        private void UpdateResolution()
        {
            // Loads the chosen file only to read its size; the image is released right after.
            var image = FrameLoader.Load(_imageChooser.Value, -1, -1, false);
            if (image != null)
            {
                _resolutionPropertyControl.SetSizeTo(image.Info.Width, image.Info.Height);
                image.Release();
            }
        }

        /// <summary>
        /// Adds zero-mean Gaussian noise with a standard deviation of value/2 to every sample,
        /// clamped to the sample range. For 16-bit samples the deviation is scaled by 256: value 10
        /// gives sigma 5 for 8-bit and 1280 for 16-bit. The bit depth comes from the colour
        /// control, not from the frame.
        /// </summary>
        private unsafe void AddRandomNoise(ICapturedFrame bufferFrame, long value)
        {
            var random = new Gaussian();
            double middle = value / 2.0;
            using(var buffData = bufferFrame.GetBufferLease())
            {
                if (_colourControl.BitDepth > 8)
                {
                    middle *= 256; // Fix the middle for 16 bits/pixel (ugly conversion)
                    ushort* p = (ushort*)buffData.Buffer.ToPointer();
                    uint elements = bufferFrame.BufferSize / sizeof(ushort);
                    for (var i = 0; i < elements; i++)
                    {
                        var sum = *p + random.RandomGauss(0, middle);
                        if (sum < 0)
                            sum = 0;
                        *p++ = sum > ushort.MaxValue ? ushort.MaxValue : (ushort)sum;
                    }
                    return;
                }
                byte* pixel = (byte*)buffData.Buffer.ToPointer();
                var elementCount = bufferFrame.BufferSize;
                for (var i = 0; i < elementCount; i++)
                {
                    var sum = *pixel + random.RandomGauss(0, middle);
                    if (sum < 0)
                        sum = 0;
                    *pixel++ = sum > byte.MaxValue ? byte.MaxValue : (byte)sum;
                }
            }
        }

        /// <summary>
        /// Adds the dark frame sample by sample with saturation. It does nothing when the dark
        /// frame is null or its byte size differs from the frame's, as with another resolution or
        /// format.
        /// </summary>
        private unsafe void AddDarkNoise(ICapturedFrame bufferFrame, ICapturedFrame darkFrame)
        {
            if (darkFrame == null) return;
            if (darkFrame.BufferSize != bufferFrame.BufferSize)
                return;
            using(var buffData = bufferFrame.GetBufferLease())
            using(var darkData = darkFrame.GetBufferLease())
            {
                if (_colourControl.BitDepth > 8)
                {
                    ushort* p = (ushort*)buffData.Buffer.ToPointer();
                    ushort* p2 = (ushort*)darkData.Buffer.ToPointer();
                    uint elements = bufferFrame.BufferSize / sizeof(ushort);
                    for (var i = 0; i < elements; i++)
                    {
                        // The sum is computed as an int, so values past 65535 are caught and
                        // clamped instead of wrapping.
                        var sum = *p + *p2++;
                        *p++ = sum > ushort.MaxValue ? ushort.MaxValue : (ushort)sum;
                    }

                    return;
                }

                byte* pixel = (byte*)buffData.Buffer.ToPointer();
                byte* darkPixel = (byte*)darkData.Buffer.ToPointer();
                var elementCount = bufferFrame.BufferSize;
                for (var i = 0; i < elementCount; i++)
                {
                    var sum = *pixel + *darkPixel++;
                    *pixel++ = sum > byte.MaxValue ? byte.MaxValue : (byte)sum;
                }
            }
        }

        /// <summary>
        /// Reloads the chosen image before grabbing starts; setting the flag after base setup lets
        /// the first grab return without waiting an exposure.
        /// </summary>
        protected override void SetupGrabThread()
        {
            _imageChooser?.ReloadFrame();
            base.SetupGrabThread();
            _firstFrame = true;
        }

        /// <summary>
        /// Accumulated random rotation angle; it grows only while random rotation is on.
        /// </summary>
        private float _rot;
        private AntiFlatSelectionControl _antiFlatControl;

        /// <summary>
        /// Overrides the base's false and enables still mode for this camera.
        /// </summary>
        public override bool CanRunStillMode
        {
            get { return true; }
        }
    }
}
