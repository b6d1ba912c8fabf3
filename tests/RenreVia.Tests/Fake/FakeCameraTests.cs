/*
 * Runs the fake camera plug-in end to end, the way the program does. Open finds the enumerator by
 * its attribute through FindFakeEnumerator, deletes the plug-in's saved control state, creates the
 * provider, initialises it with a CameraTestDisplay and opens the device. Each test then sets
 * controls, starts preview and reads frames from display.Next, checking size, depth, planes, mean
 * or centroid. Close runs in every finally block and stops preview, closes the device and disposes
 * the provider, in that order. The capture tests call PrepareToCapture, then RunCapture, poll
 * CapturedFrameCount and then call StopCapture, and only read the written file back after Close.
 * The xUnit collection attribute keeps these tests from running in parallel with each other, and
 * they share the on-disk CameraState folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Tests.Cameras;
using Xunit;

namespace RenreVia.Tests.Fake
{
    /// <summary>
    /// The fake cameras (RenreVia.Cameras.Fake) joined as the program joins a camera plug-in:
    /// InterfaceFactory finds the enumerator by the plug-in's [assembly: DeviceEnumeratorClass],
    /// the enumerator lists the devices and makes the ICaptureProvider, which opens a device, shows
    /// its frames through an IImageDisplay and writes captures.
    /// </summary>
    [Collection("FakeCameras")]
    public class FakeCameraTests
    {
        /// <summary>The preview window's stand-in, waiting for frames made with new settings.</summary>
        private static CameraTestDisplay NewDisplay() => new CameraTestDisplay { SettleMs = 700 };

        /// <summary>A grey 320x240 picture, with a white square at (x, y) when size is above 0.</summary>
        private static string WriteImage(int grey, int x = 0, int y = 0, int size = 0)
        {
            // Each call gets its own GUID-named temp folder, so pictures from different tests or
            // runs never share a path.
            var folder = Path.Combine(Path.GetTempPath(), "rv-fake-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "image.png");
            using (var bm = new Bitmap(320, 240))
            using (var g = Graphics.FromImage(bm))
            {
                // The same value in all three channels gives a neutral grey, and grey must be 0 to
                // 255 or FromArgb throws. With grey 100 shown as MONO8 at unity exposure and gain,
                // the frame mean comes out near 100.
                g.Clear(Color.FromArgb(grey, grey, grey));
                // With the default size of 0 the picture is plain grey. The ST4 test passes grey 0
                // with a 40-pixel square at (100, 100), which puts one bright blob on black with
                // its centroid near (119.5, 119.5).
                if (size > 0)
                    g.FillRectangle(Brushes.White, x, y, size, size);
                // PNG is lossless, so the grey levels the camera reads back are exactly the ones
                // drawn.
                bm.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            return file;
        }

        /// <summary>Shows the given picture as 8-bit mono frames.</summary>
        private static void ShowMono8(ICaptureProvider provider, string image)
        {
            // MONO8 gives one 8-bit plane, so frame means compare directly with the picture's 0 to
            // 255 grey levels.
            Control<ColourSpacePropertyControl>(provider, ControlNames.ColourSpace.CanonicalName).Value = "MONO8";
            Control<FileSelectionControlBase>(provider, "Image").Value = image;
        }

        private static IDeviceEnumerator FindFakeEnumerator()
        {
            // Every enumerator found by the attribute is returned. Single throws if no enumerator,
            // or more than one, has this description, so a missing or doubled plug-in fails the
            // test here.
            var enumerators = new InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute>().Execute();
            return enumerators.Single(e => e.ProviderDescription == "Test Cameras");
        }

        /// <summary>Opens the device the way the program does, with a display, and starts preview.</summary>
        private static ICaptureProvider Open(int tag, CameraTestDisplay display)
        {
            var enumerator = FindFakeEnumerator();
            // Uses the listed device whose tag matches. If none matches, tag data is built by hand
            // with the same enumerator and tag, named "Test " plus the tag.
            var dtd = enumerator.GetDevices().FirstOrDefault(d => (int)d.DeviceTag == tag)
                      ?? new DeviceTagData { DeviceEnumerator = enumerator, DeviceName = "Test " + tag, DeviceTag = tag };
            // Each test starts from the camera's defaults: the provider restores the controls the
            // last session left (AppData/RenreVia/CameraState).
            var stateFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenreVia", "CameraState");
            // Only files with this plug-in's prefix are deleted, so saved state for other cameras
            // is kept.
            if (Directory.Exists(stateFolder))
                foreach (var file in Directory.GetFiles(stateFolder, "Test Cameras *.txt"))
                    File.Delete(file);
            // The provider is created, given the display in Initialize, and only then opened with
            // the tag data.
            var provider = enumerator.CreateCaptureProvider();
            provider.Initialize(display);
            provider.OpenDevice(dtd);
            // A failed open stops the test here instead of later, at a control lookup or a frame
            // wait.
            Assert.True(provider.HasDevice());
            return provider;
        }

        private static void Close(ICaptureProvider provider)
        {
            // Teardown runs in the reverse order of Open: preview first, then the device, then the
            // provider itself.
            provider.StopPreview("test over");
            provider.CloseDevice();
            provider.Dispose();
        }

        private static T Control<T>(ICaptureProvider provider, string canonicalName) where T : class, IBasePropertyControl
        {
            // Names are compared by canonical name. A control whose Name is null simply does not
            // match, and First throws if no control of type T has that name.
            return provider.CaptureControl.GetControls().OfType<T>().First(c => c.Name?.CanonicalName == canonicalName);
        }

        [Fact]
        public unsafe void FrameMemoryComesZeroedFromTheAllocator()
        {
            // Frames without paged memory come from kernel32's VirtualAlloc (libkernel32.so here).
            using (var buffer = RenreVia.Base.Memory.Allocator.Allocate(RenreVia.Base.Memory.BufferAllocationType.Unpooled, 1 << 20))
            using (var lease = buffer.GetAccessLease())
            {
                // 1 << 20 is 1,048,576 bytes, so the OR below reads the first and the last byte.
                // It is 0 only when both are 0.
                var p = (byte*)lease.Buffer;
                Assert.Equal(0, p[0] | p[(1 << 20) - 1]);
                // Writing a byte and reading it back shows that the lease points at writable
                // memory.
                p[12345] = 7;
                Assert.Equal(7, p[12345]);
            }
        }

        [Fact]
        public void EnumeratorFoundByAttributeListsTheTestCameras()
        {
            // Assert.Equal compares the sequences element by element, so the enumerator must list
            // the three devices in exactly this order.
            var names = FindFakeEnumerator().GetDevices().Select(d => d.DeviceName).ToList();

            Assert.Equal(new[] { "Test Camera 1 (Deep Sky)", "Test Camera 2 (High Speed)", "Test Camera 3 (Resolution Test)" }, names);
        }

        [Fact]
        public void PreviewDeliversFramesOfTheSelectedColourSpace()
        {
            var display = NewDisplay();
            var provider = Open(1, display);
            try
            {
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 50;
                provider.StartPreview();
                // The first frame uses the camera's default colour space: 1280x960 at 8 bits with
                // at least three planes.
                var rgb = display.Next();
                Assert.Equal(1280, rgb.Width);
                Assert.Equal(960, rgb.Height);
                Assert.Equal(8, rgb.BitDepth);
                Assert.True(rgb.Planes >= 3);

                // The colour space changes while preview is running. The Width check shows that
                // the switch keeps the resolution.
                Control<ColourSpacePropertyControl>(provider, ControlNames.ColourSpace.CanonicalName).Value = "MONO16";
                var mono = display.Next();
                Assert.Equal(1, mono.Planes);
                Assert.Equal(16, mono.BitDepth);
                Assert.Equal(1280, mono.Width);
            }
            finally { Close(provider); }
        }

        [Fact]
        public void DisposingTheImageProviderWhilePreviewingStopsAndDisposesTheCamera()
        {
            var display = NewDisplay();
            var provider = Open(1, display);
            try
            {
                // ImageProvider is a non-public instance property, so it is read by reflection. If
                // it is renamed, GetProperty returns null and GetValue throws.
                var imageProvider = (BaseImageProvider)provider.GetType().GetProperty("ImageProvider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(provider);
                // A slow frame keeps the process thread busy while the provider is disposed.
                var processing = new ManualResetEventSlim();
                // The handler runs for each frame. It signals, then holds the frame thread for a
                // second, so the Dispose call below lands while a frame is being processed.
                imageProvider.FrameCaptured += (s, e) => { processing.Set(); Thread.Sleep(1000); };
                provider.StartPreview();
                // Waits up to 10 s for the first frame to reach the handler, and fails if none
                // arrives.
                Assert.True(processing.Wait(10000));
                imageProvider.Dispose();
                // A null CurrentDevice shows that disposing released the camera even with a frame
                // in flight.
                Assert.Null(imageProvider.CurrentDevice);
            }
            finally { Close(provider); }
        }

        [Fact]
        public void PlanetaryCameraShowsThePlanet()
        {
            var display = NewDisplay();
            var provider = Open(2, display);
            try
            {
                provider.StartPreview();
                var frame = display.Next();
                // The planetary camera's frame has one plane. Its mean must stay above 5 on black,
                // and its centroid must lie within 60 pixels of the horizontal centre.
                Assert.Equal(1, frame.Planes);
                Assert.True(frame.Mean > 5, "the planet is drawn on black");
                Assert.InRange(frame.CentroidX, frame.Width / 2.0 - 60, frame.Width / 2.0 + 60);
            }
            finally { Close(provider); }
        }

        [Fact]
        public void ExposureAndGainScaleTheBrightness()
        {
            var display = NewDisplay();
            var provider = Open(1, display);
            try
            {
                var exposure = (IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure);
                var gain = (IntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain);
                ShowMono8(provider, WriteImage(100));
                exposure.ExposureMs = 200;
                gain.Value = 500; // 0.2 s x 5 = unity
                provider.StartPreview();
                var unity = display.Next();
                gain.Value = 250; // half
                var half = display.Next();
                exposure.ExposureMs = 100; // a quarter
                var quarter = display.Next();

                // Brightness is linear in exposure times gain. Grey 100 reads 100 at 200 ms and
                // 500, halving the gain to 250 gives 50, and halving the exposure to 100 ms gives
                // 25. Each range allows one level either side.
                Assert.InRange(unity.Mean, 99, 101);
                Assert.InRange(half.Mean, 49, 51);
                Assert.InRange(quarter.Mean, 24, 26);
            }
            finally { Close(provider); }
        }

        [Fact]
        public void NoiseAndDarkFrameControlsAddToTheFrame()
        {
            var display = NewDisplay();
            var provider = Open(1, display);
            try
            {
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 50;
                ((IntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain)).Value = 500;
                provider.StartPreview();
                var plain = display.Next();

                // The dark file control is found by its canonical name, like the Image control.
                var dark = Control<FileSelectionControlBase>(provider, "Add Dark Noise");
                // The camera lists its dark when the program runs from its own folder.
                dark.Value = dark.AvailableValues.FirstOrDefault(v => v.EndsWith("1280x960x32RGB_dark.png"))
                             ?? Path.Combine(RenreVia.Base.ActivationContext.AssemblyDirectory, "SampleFiles", "1280x960x32RGB_dark.png");
                var withDark = display.Next();
                // The dark is added on top of the picture, so the mean must rise by more than one
                // level.
                Assert.True(withDark.Mean > plain.Mean + 1, $"dark {withDark.Mean} vs {plain.Mean}");

                // At 40 the test only asks that the mean rise by more than one level above the
                // dark-added frame.
                Control<IntPropertyControl>(provider, "Random Noise").Value = 40;
                var noisy = display.Next();
                Assert.True(noisy.Mean > withDark.Mean + 1, $"noise {noisy.Mean} vs {withDark.Mean}");
            }
            finally { Close(provider); }
        }

        [Fact]
        public void ImageChoiceSetsTheResolutionAndAntiFlatDarkensTheEdges()
        {
            // The folder and both pictures are deleted in the finally block once the test ends.
            var folder = Path.Combine(Path.GetTempPath(), "rv-fake-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var small = Path.Combine(folder, "small.png");
            using (var bm = new Bitmap(320, 240))
            using (var g = Graphics.FromImage(bm))
            {
                g.Clear(Color.FromArgb(100, 100, 100));
                bm.Save(small, System.Drawing.Imaging.ImageFormat.Png);
            }
            // A flat whose right half is dark: applied inverted, it darkens the frame's right half
            // (vignetting), so the frame's brightness moves left.
            var flat = Path.Combine(folder, "flat.png");
            using (var bm = new Bitmap(320, 240))
            {
                for (var x = 0; x < 320; x++)
                for (var y = 0; y < 240; y++)
                {
                    // The left half is 255 and the right half 128. If the right half comes out at
                    // about half the brightness of the left, the centroid of a flat frame falls
                    // near (80 + 240 × 0.5) / 1.5 = 133, which is below the 140 asserted.
                    var v = x < 160 ? 255 : 128;
                    bm.SetPixel(x, y, Color.FromArgb(v, v, v));
                }
                bm.Save(flat, System.Drawing.Imaging.ImageFormat.Png);
            }

            var display = NewDisplay();
            var provider = Open(1, display);
            try
            {
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 50;
                ((IntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain)).Value = 500;
                Control<ColourSpacePropertyControl>(provider, ControlNames.ColourSpace.CanonicalName).Value = "MONO8";
                Control<FileSelectionControlBase>(provider, "Image").Value = small;
                provider.StartPreview();
                var frame = display.Next();
                Assert.Equal(320, frame.Width);
                Assert.Equal(240, frame.Height);
                // Choosing the image also sets the Resolution control to the picture's 320x240,
                // not just the frame size.
                Assert.Equal(new Size(320, 240), ((IResolution)provider.CaptureControl.Find(CommonPropertyIDs.Resolution)).GetSize());
                // A uniform grey frame 320 wide has its centroid at the middle, 160, and the test
                // allows 5 pixels either way.
                Assert.InRange(frame.CentroidX, 155, 165);

                Control<FileSelectionControlBase>(provider, "Add Dust and Vignetting").Value = flat;
                var vignetted = display.Next();
                Assert.True(vignetted.CentroidX < 140, $"centroid {vignetted.CentroidX}");
            }
            finally { Close(provider); Directory.Delete(folder, true); }
        }

        [Fact]
        public void ST4PulsesMoveTheImage()
        {
            var display = NewDisplay();
            var provider = Open(1, display);
            try
            {
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 200;
                ((IntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain)).Value = 500; // unity at 200 ms
                ShowMono8(provider, WriteImage(0, 100, 100, 40));
                provider.StartPreview();
                var before = display.Next();

                // Single requires exactly one ST4 guide control on the provider.
                var st4 = provider.CaptureControl.GetControls().OfType<IST4GuideControl>().Single();
                st4.GuideOn(GuideDirection.East, 2000); // 2000 x rate 10 / 1000 = 20 pixels
                var after = display.Next();

                // An East pulse must move the blob about 20 pixels in +X, give or take 5, while Y
                // moves no more than 3 pixels.
                Assert.InRange(after.CentroidX - before.CentroidX, 15, 25);
                Assert.InRange(after.CentroidY - before.CentroidY, -3, 3);
            }
            finally { Close(provider); }
        }

        [Fact]
        public void CaptureWritesASerFileThatReadsBack()
        {
            var path = Path.Combine(Path.GetTempPath(), "rv-fake-" + Guid.NewGuid().ToString("N"), "capture.ser");
            var display = NewDisplay();
            var provider = Open(1, display);
            try
            {
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 20;
                Control<ColourSpacePropertyControl>(provider, ControlNames.ColourSpace.CanonicalName).Value = "MONO8";
                var format = provider.CaptureControl.GetControls().OfType<OutputFormatChooser>().Single();
                // Takes the first output format whose name contains SER in any letter case. If
                // there is none, the assertion message lists the names that are available.
                var ser = format.AvailableValues.FirstOrDefault(v => v.ToUpperInvariant().Contains("SER"));
                Assert.True(ser != null, string.Join(", ", format.AvailableValues));
                format.Value = ser;
                provider.StartPreview();
                display.Next(1);

                string error = null;
                // The handler is attached before PrepareToCapture so that any error message ends
                // up in the assertion's message.
                provider.ErrorEvent += (sender, e) => error = e.Message + " " + e.Exception;
                Assert.True(provider.PrepareToCapture(new ExactFileNameProvider(path)), error);
                Assert.True(provider.RunCapture(5));
                // Polls every 20 ms for up to 20 s. Running past the deadline fails nothing here,
                // but the frame count in the header check below then fails instead.
                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (provider.CapturedFrameCount < 5 && DateTime.UtcNow < deadline)
                    Thread.Sleep(20);
                // StopCapture may return false if the capture has already ended by itself. That is
                // accepted as long as Capturing is false.
                Assert.True(provider.StopCapture() || !provider.Capturing);
            }
            finally { Close(provider); }

            // The file is read only after Close, once the capture has finished with it.
            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                // The SER header is a 14-byte id followed by seven 32-bit fields: LuID, ColorID (0
                // for mono), endianness, width, height, bit depth and frame count.
                Assert.Equal("LUCAM-RECORDER", Encoding.ASCII.GetString(r.ReadBytes(14)));
                r.ReadInt32();
                Assert.Equal(0, r.ReadInt32()); // mono
                r.ReadInt32();
                Assert.Equal(1280, r.ReadInt32());
                Assert.Equal(960, r.ReadInt32());
                Assert.Equal(8, r.ReadInt32());
                // The 178-byte header is 42 bytes of id and fields, three 40-byte text fields and
                // two 8-byte dates. For five 8-bit 1280x960 frames the file is 178 + 5 × 1,228,800
                // + 5 × 8 = 6,144,218 bytes.
                var frames = r.ReadInt32();
                Assert.Equal(5, frames);
                // header, the frames, then one 8-byte time stamp per frame
                Assert.Equal(178 + frames * 1280L * 960 + frames * 8L, r.BaseStream.Length);
            }
        }

        /// <summary>Captures three frames in the given colour space and still format, as the capture button does.</summary>
        private static string CaptureStills(string colourSpace, string format, string extension)
        {
            // The file extension is passed in so that each still format gets a matching name.
            var path = Path.Combine(Path.GetTempPath(), "rv-fake-" + Guid.NewGuid().ToString("N"), "still." + extension);
            var display = NewDisplay();
            var provider = Open(1, display);
            try
            {
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 20;
                Control<ColourSpacePropertyControl>(provider, ControlNames.ColourSpace.CanonicalName).Value = colourSpace;
                provider.StartPreview();
                display.Next(1);
                // Chosen once the frames are in the new colour space, which re-initialises the chooser.
                var chooser = provider.CaptureControl.GetControls().OfType<OutputFormatChooser>().Single();
                // Turned off before Value is set. The format is then matched by a case-insensitive
                // substring such as FIT, JP or TIF.
                chooser.Automatic = false;
                chooser.Value = chooser.AvailableValues.First(v => v.ToUpperInvariant().Contains(format));
                string error = null;
                provider.ErrorEvent += (sender, e) => error = e.Message + " " + e.Exception;
                Assert.True(provider.PrepareToCapture(new ExactFileNameProvider(path)), error);
                Assert.True(provider.RunCapture(3), error);
                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (provider.CapturedFrameCount < 3 && DateTime.UtcNow < deadline)
                    Thread.Sleep(20);
                Assert.True(provider.StopCapture() || !provider.Capturing);
            }
            finally { Close(provider); }
            // The path is returned only after Close, so callers read a finished file.
            return path;
        }

        [Fact]
        public void StillCapturesWriteRawFitsWithHeadersAndColourTiffAndJpegThatLoadBack()
        {
            // Sixteen-bit raw Bayer to FITS (one sample per pixel): each frame rewrites the one named file.
            var fits = File.ReadAllBytes(CaptureStills("RAW16", "FIT", "fits"));
            // The FITS header is one 2880-byte block of 36 cards, each 80 characters long.
            var header = Encoding.ASCII.GetString(fits, 0, 2880);
            // The key is padded to 8 characters. The value starts after the "= " at column 10, any
            // text from the first '/' is cut off, and the rest is trimmed. First throws if the key
            // is missing.
            string Card(string key) => Enumerable.Range(0, 36).Select(i => header.Substring(i * 80, 80)).First(c => c.StartsWith(key.PadRight(8))).Substring(10).Split('/')[0].Trim();
            // The raw 16-bit frames are expected to be stored with a BITPIX of 32, so each sample
            // takes 4 bytes.
            Assert.Equal("32", Card("BITPIX"));
            Assert.Equal("1280", Card("NAXIS1"));
            Assert.Equal("960", Card("NAXIS2"));
            // The data are padded to whole 2880-byte blocks. 1280 × 960 × 4 = 4,915,200 bytes
            // needs 1707 blocks (4,916,160 bytes), and with the header the file is 4,919,040
            // bytes. That is one frame's worth, since each frame rewrites the file.
            Assert.Equal(2880 + 2880 * (int)Math.Ceiling(1280 * 960 * 4 / 2880.0), fits.Length);
            // The 20 ms exposure set in CaptureStills is written in seconds as 0.02.
            Assert.Equal("0.02", Card("EXPTIME"));

            // Eight-bit mono to JPEG, read back through FrameLoader as darks are, widened to 16 bits.
            var dark = FrameLoader.Load(CaptureStills("MONO8", "JP", "jpg"), 1, 16);
            Assert.NotNull(dark);
            Assert.Equal(new Size(1280, 960), new Size(dark.Info.Width, dark.Info.Height));
            Assert.Equal(16, dark.Info.BitDepth);
            // The loaded frame is released once its size and depth have been checked.
            dark.Release();

            // Colour to TIFF, read back with its planes.
            var colour = FrameLoader.Load(CaptureStills("RGB32", "TIF", "tif"));
            // The TIFF reads back with at least three colour planes at the full 1280 width, and
            // the message reports the plane count if it fails.
            Assert.True(colour.Info.ColorPlanes >= 3 && colour.Info.Width == 1280, colour.Info.ColorPlanes + " planes");
            colour.Release();
        }
    }
}
