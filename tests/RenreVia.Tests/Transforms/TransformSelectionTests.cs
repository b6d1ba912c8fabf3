/*
 * End-to-end tests that drive the preview transform through the Application model with a fake
 * camera, stub window and stub control form. WithGreyCamera clears saved test-camera state files
 * and writes a flat grey 320×240 PNG. It then initializes the model with a CameraTestDisplay,
 * selects Test Camera 1 and sets its exposure, gain, MONO8 format and image file before running
 * the check. Each test selects transforms by name and reads the Mean, CentroidX and size of the
 * next preview frame from the display. Afterwards the camera is deselected and the image deleted.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Models;
using RenreVia.Tests.Cameras;
using RenreVia.UI;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace RenreVia.Tests.Transforms
{
    /// <summary>
    /// The preview transform joined as the program joins it: Models.Transforms.SelectTransform ->
    /// Camera.ApplySelectedTransform -> MultiCaptureProvider -> the open fake camera's preview.
    /// </summary>
    [Collection("FakeCameras")]
    public class TransformSelectionTests
    {
        /// <summary>
        /// Stub window with a zero handle, enough for the Application constructor.
        /// </summary>
        private class TestWindow : IEnablableWindow
        {
            public IntPtr Handle => IntPtr.Zero;
            public bool Enabled { get; set; } = true;
        }

        /// <summary>
        /// Control form whose methods do nothing and whose DockStateChanged event is never raised.
        /// </summary>
        private class TestControlForm : IControlForm
        {
            public int Width { get; set; }
            public double AutoHidePortion { get; set; }
            public event EventHandler DockStateChanged;
            public DockState DockState { get; set; }
            public void Show(DockPanel dockPanel1) { }
            public string ActiveProfileName { get; set; }
            public bool ItemsEnabled { get; set; }
            public void WriteControlState(string filename) { }
            public void InitControls(CaptureControl captureControl, string deviceName) { }
            public void ClearControls() { }
        }

        /// <summary>
        /// Opens Test Camera 1 through the model showing a flat grey (100) mono 8-bit picture at
        /// unity brightness, and runs the check.
        /// </summary>
        private static void WithGreyCamera(Action<RenreVia.Models.Application, CameraTestDisplay> check)
        {
            // Deletes saved state files matching the test cameras before the model starts, so each
            // run begins without them.
            var stateFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenreVia", "CameraState");
            if (Directory.Exists(stateFolder))
                foreach (var file in Directory.GetFiles(stateFolder, "Test Cameras *.txt"))
                    File.Delete(file);
            var image = Path.Combine(Path.GetTempPath(), "rv-transform-" + Guid.NewGuid().ToString("N") + ".png");
            using (var bm = new Bitmap(320, 240))
            {
                using (var g = Graphics.FromImage(bm))
                    g.Clear(Color.FromArgb(100, 100, 100));
                bm.Save(image, System.Drawing.Imaging.ImageFormat.Png);
            }
            using (var model = new RenreVia.Models.Application(new TestWindow()))
            {
                var preview = new CameraTestDisplay(model) { SettleMs = 700 };
                model.Initialize(preview, new TestControlForm(), false);
                // First throws if the fake camera is not listed, failing the test early.
                var camera = model.Cameras.First(c => c.DeviceName == "Test Camera 1 (Deep Sky)");
                model.SelectedCamera = camera;
                try
                {
                    var capture = camera.CaptureControl;
                    var controls = capture.GetControls();
                    ((IExposurePropertyControl)capture.Find(CommonPropertyIDs.Exposure)).ExposureMs = 200;
                    ((IntPropertyControl)capture.Find(CommonPropertyIDs.Gain)).Value = 500;
                    controls.OfType<ColourSpacePropertyControl>().First().Value = "MONO8";
                    // The image file control is found by its canonical name "Image" among all file
                    // selection controls.
                    controls.OfType<FileSelectionControlBase>().First(c => c.Name?.CanonicalName == "Image").Value = image;
                    check(model, preview);
                }
                finally
                {
                    // The camera is deselected before the model is disposed, and the image is
                    // deleted even when the check fails.
                    model.SelectedCamera = null;
                    File.Delete(image);
                }
            }
        }

        [Fact]
        public void SelectingImageBoostBrightensThePreviewAndNoneRestoresIt()
        {
            WithGreyCamera((model, display) =>
            {
                // Baseline with no transform selected.
                Assert.InRange(display.Next().Mean, 99, 101);

                model.Transforms.SelectTransform("Image Boost");
                Assert.True(model.Transforms.AnyTransformSelected);
                // Stretched against the previous frame's peak (100), a flat frame goes to full scale.
                Assert.True(display.Next().Mean > 200, "boosted");

                model.Transforms.SelectTransform("None");
                // Selecting "None" must bring the mean back to the unboosted grey.
                Assert.InRange(display.Next().Mean, 99, 101);
            });
        }

        [Fact]
        public void TheSelectedAreaLimitsTheTransformToIt()
        {
            WithGreyCamera((model, display) =>
            {
                model.Transforms.SelectTransform("Image Boost");
                var whole = display.Next();
                Assert.True(whole.Mean > 200, "boosted");

                // As PreviewPanel does after a left drag: the left half of the frame, in frame pixels.
                model.Transforms.AreaSelection = true;
                // Half the frame width and the full height cover the left half of the frame.
                model.Transforms.SelectionRect = new Rectangle(0, 0, whole.Width / 2, whole.Height);
                var area = display.Next();
                // Half at full scale and half at 100 averages about (255+100)/2≈177. This range
                // excludes both the plain 100 and the fully boosted frame.
                Assert.InRange(area.Mean, 100 + 50, 255 - 50);
                // A brighter left half pulls the centroid left of the centre at 0.5 of the width.
                Assert.True(area.CentroidX < whole.Width * 0.45, $"only the left half is boosted: centroid {area.CentroidX} of {whole.Width}");

                model.Transforms.AreaSelection = false;
                // Clearing AreaSelection boosts the whole frame again.
                Assert.True(display.Next().Mean > 200, "the whole frame again");
            });
        }
    }
}
