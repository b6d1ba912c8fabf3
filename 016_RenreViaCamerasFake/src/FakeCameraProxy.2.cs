/*
 * Simulates a deep-sky camera. It loads a still image from disk, checks that it matches the chosen
 * resolution, then changes it each frame with optional offset, rotation, blur, gamma, random noise
 * and an added dark frame. The base class calls AddMoreControls after the shared camera controls
 * exist, so that method can set the exposure and match the resolution to the chosen image. Picking
 * another image matches the resolution again through the Changed handler. GrabFrame reads the
 * control values on every call, so a change applies from the next frame.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using System.Drawing.Drawing2D;
using System.Threading;
using RenreVia.ImageProcessing;

namespace RenreVia.Cameras.Fake
{
    class FakeCameraProxy : FakeCameraProxyBase
    {
        /// <summary>
        /// Shared generator used for the blur sigma; offsets and angle draw from a fresh Random
        /// each frame.
        /// </summary>
        private readonly Random _rand = new Random();
        private SimpleOnOffFeature _randomRotate;
        private SimpleOnOffFeature _randomOffset;
        private SimpleOnOffFeature _randomBlur;
        private FakeIntFeature _randomNoise;
        private SimpleOnOffFeature _patternNoise;
        private FileDropDownDiscreteValuePropertyControl _imageChooser;
        /// <summary>
        /// Dark-frame chooser driven by the Add Dark Noise switch; AddDarkNoise reads its Frame.
        /// </summary>
        private FileBrowsingDiscreteValuePropertyControl _darkControl;

        public FakeCameraProxy(DeviceTagData dtd) : base(dtd)
        {
        }

        protected override void AddMoreControls(IPreviewControl previewControl, ControlMap result)
        {
            this._randomRotate = new SimpleOnOffFeature(new PropertyName("Random Rotation"), false);
            this._randomOffset = new SimpleOnOffFeature(new PropertyName("Random Offset"), false);
            this._randomBlur = new SimpleOnOffFeature(new PropertyName("Random Seeing"), false);
            // FakeIntFeature starts at its maximum, so Value is overridden here to start noise at
            // 10 out of 0..50.
            this._randomNoise = new FakeIntFeature(0, 50) { Name = new PropertyName("Random Noise"), Value = 10 };
            this._patternNoise = new SimpleOnOffFeature(new PropertyName("Add Dark Noise"), false);
            string darkFramePath = "SampleFiles\\m42_dim.png";
            this._imageChooser = new FileDropDownDiscreteValuePropertyControl(new PropertyName("Image"), new List<string> { darkFramePath }, previewControl);
            // Keeps the resolution matched to whatever image is picked, because GrabFrame returns
            // null when the two sizes differ.
            this._imageChooser.Changed += this.ImageChooserOnChanged;
            this._darkControl = new FileBrowsingDiscreteValuePropertyControl(this._patternNoise, previewControl, "SampleFiles\\1280x960x32RGB_dark.png", this._colourPropertyControl);
            var controls = new List<IBasePropertyControl>
            {
                this._darkControl,
                new IntPropertyControl(this._randomNoise, previewControl),
                new DiscreteValuePropertyControl(this._randomBlur, previewControl),
                new DiscreteValuePropertyControl(this._randomOffset, previewControl),
                new DiscreteValuePropertyControl(this._randomRotate, previewControl),
                this._imageChooser
            };
            result.Add("Testing Controls", controls);
            // The base GetControlsImpl creates _fakeExposureControl before this method runs, so it
            // can be set here: one second per simulated frame.
            this._fakeExposureControl.ExposureMs = 1000;
            // Runs after _imageChooser exists so the initial sample image sets the resolution,
            // e.g. a file 800 by 600 selects 800x600.
            this.UpdateResolution();
        }

        protected override List<ColourSpace> GetColourSpaces()
        {
            // These names are what the colour space drop-down shows, and GetDefaultColourSpace
            // must return one of them.
            return new List<ColourSpace>
            {
                new ColourSpace(ColourSpaceId.RGB, "RGB32", 1, 4),
                new ColourSpace(ColourSpaceId.MONO, "MONO8"),
                new ColourSpace(ColourSpaceId.MONO, "MONO16", 2, 1, false, 16),
                new ColourSpace(ColourSpaceId.RAW, "RAW16", 2, 1, false, 16),
                new ColourSpace(ColourSpaceId.RAW, "RAW8"),
            };
        }

        protected override string GetDefaultColourSpace()
        {
            // Must equal one of the names from GetColourSpaces, since it is assigned as the
            // drop-down value.
            return "RGB32";
        }

        protected override ICapturedFrame GrabFrame()
        {

            // Blocks for the exposure time; the cast truncates fractional milliseconds, e.g.
            // 1000.7 waits 1000.
            Thread.Sleep((int)this._exposureControl.ExposureMs);
            var size = this._resolutionPropertyControl.GetSize();
            // Reloads the chosen file every frame in the current planes and bit depth, so colour
            // space changes take effect on the next grab.
            var frame = FrameLoader.Load(this._imageChooser.Value, this._colourControl.ColorPlanes,
                this._colourControl.BitDepth);
            if (frame == null)
            {
                // With no loadable image this gives a blank frame of the selected resolution,
                // which then passes the size check below.
                frame = new BufferFrame(size.Width, size.Height, this._colourSpaceInfo);
            }
            // An image whose size differs from the selected resolution is dropped; it is released
            // first so its buffer is freed, and the caller gets null for this frame.
            if (frame.Info.Width != size.Width || frame.Info.Height != size.Height)
            {
                // Camera returns different size
                frame.Release();
                return null;
            }

            // Stamps the frame with the colour space ID selected in the colour control.
            frame.Info.ForceSetColourSpaceIdOnDarkFrameLoad(((IColourSpace)base._colourControl).ColourSpaceId);
            frame.Info.TimeStamp = DateTime.UtcNow;
            var width = frame.Info.Width;
            var height = frame.Info.Height;
            var rand = new Random();
            const int maxRand = 50;
			
            // Next(50) gives 0..49; subtracting 25 and dividing by 10 gives -2.5..2.4 pixels, e.g.
            // 37 gives 1.2.
            var x = ((rand.Next(maxRand) - maxRand/2f))/10f;
            var y = ((rand.Next(maxRand) - maxRand/2f))/10f;
            // Same range in degrees, halved again at the Rotate call, so the final turn is
            // -1.25..1.2 degrees.
            var angle = ((rand.Next(maxRand) - maxRand/2f))/10f;
            if (_randomOffset.BoolValue == false)
            {
                x = y = 0;
            }
            if (_randomRotate.BoolValue == false)
            {
                angle = 0;
            }

            if (_randomBlur.BoolValue)
            {
                // Sigma ranges 0.05..2.5, e.g. a draw of 19 gives 20/20 = 1.0; blur is applied
                // before the geometric transform.
                var sigma = (this._rand.Next(maxRand) + 1) / 20f;
                OpenCVMatrixTransform.GaussianBlur(frame, sigma);
            }
            // Built as: shift by the offset, move the centre to the origin, rotate, move back.
            // This makes the rotation turn about the frame centre rather than the top-left corner.
            // With both switches off the matrix is the identity, but the transform still runs.
            var matrix = new Matrix();
            // Can't rotate whilst offsetting, so do this in stages
            matrix.Translate(x, y);
            matrix.Translate(-width / 2f, -height / 2f, MatrixOrder.Append);
            matrix.Rotate(angle / 2f, MatrixOrder.Append);
            matrix.Translate(width / 2f, height / 2f, MatrixOrder.Append);
            OpenCVMatrixTransform.Transform(frame, matrix);
            // Gamma starts at 1.0, so this extra pass is skipped unless the user changes it.
            if (this._gamma.Value != 1)
                OpenCVMatrixTransform.ApplyGamma(frame, this._gamma.Value);

            // Copies the current exposure setting into the frame metadata.
            frame.Info.ExposureMs = this._exposureControl.ExposureMs;
            var randomNoise = this._randomNoise.Value;
            // Zero skips the per-sample noise pass entirely.
            if (randomNoise > 0)
            {
                this.AddRandomNoise(frame, randomNoise);
            }
            // Dark noise goes last, so it is added on top of the frame that already has random
            // noise.
            if (this._patternNoise.BoolValue)
            {
                this.AddDarkNoise(frame);
            }
            return frame;
        }



        private void ImageChooserOnChanged(object sender, EventArgs eventArgs)
        {
            this.UpdateResolution();
        }

        /// <summary>
        /// Loads with -1 for planes and depth only to read the image dimensions, then releases the
        /// frame. A path that fails to load leaves the resolution unchanged.
        /// </summary>
        private void UpdateResolution()
        {
            var frame = FrameLoader.Load(this._imageChooser.Value, -1, -1);
            if (frame != null)
            {
                this._resolutionPropertyControl.SetSizeTo(frame.Info.Width, frame.Info.Height);
                frame.Release();
            }
        }

        /// <summary>
        /// Adds uniform noise in 0..value-1 to every sample and saturates instead of wrapping.
        /// Depths above 8 treat the buffer as 16-bit words, so the loop runs over BufferSize/2
        /// entries. For example, with value 10 a 16-bit sample of 65530 plus 8 clamps to 65535.
        /// </summary>
        private unsafe void AddRandomNoise(ICapturedFrame bufferFrame, long value)
        {
            var rand = new Random();
            var val = (int)value;
            if (this._colourControl.BitDepth > 8)
            {
                var ptr = (ushort*)bufferFrame.Buffer.ToPointer();
                var len = bufferFrame.BufferSize / 2;
                for (var i = 0; i < len; i++)
                {
                    // The sum is computed as an int before the cast, so the clamp can catch values
                    // past the type's maximum.
                    var newVal = *ptr + rand.Next(val);
                    *ptr++ = (ushort)(newVal > 65535 ? 65535 : newVal);
                }
            }
            else
            {
                var ptr = (byte*)bufferFrame.Buffer.ToPointer();
                var len = bufferFrame.BufferSize;
                for (var i = 0; i < len; i++)
                {
                    var newVal = *ptr + rand.Next(val);
                    *ptr++ = (byte)(newVal > 255 ? 255 : newVal);
                }
            }
        }


        /// <summary>
        /// Adds the dark frame to the image sample by sample with saturation, e.g. 8-bit 200 plus
        /// 80 gives 255. It does nothing when no dark frame is loaded or its byte size differs, as
        /// with a dark frame of another resolution or depth.
        /// </summary>
        private unsafe void AddDarkNoise(ICapturedFrame bufferFrame)
        {
            var darkFrame = this._darkControl.Frame;
            if (darkFrame == null || darkFrame.BufferSize != bufferFrame.BufferSize)
                return;

            if (this._colourControl.BitDepth > 8)
            {
                var ptr = (ushort*)bufferFrame.Buffer.ToPointer();
                var ptrDark = (ushort*)darkFrame.Buffer.ToPointer();
                var len = bufferFrame.BufferSize / 2;
                for (var i = 0; i < len; i++)
                {
                    var newVal = *ptr + *ptrDark++;
                    *ptr++ = (ushort)(newVal > 65535 ? 65535 : newVal);
                }
            }
            else
            {
                var ptr = (byte*)bufferFrame.Buffer.ToPointer();
                var ptrdark = (byte*)darkFrame.Buffer.ToPointer();
                var len = bufferFrame.BufferSize;
                for (var i = 0; i < len; i++)
                {
                    var newVal = *ptr + *ptrdark++;
                    *ptr++ = (byte)(newVal > 255 ? 255 : newVal);
                }
            }
        }
    }
}
