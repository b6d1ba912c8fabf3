using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Models;
using RenreVia.UI;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace RenreVia.Tests.Main
{
    /// <summary>
    /// The program's model built as the main window builds it (RenreViaForm's constructor), with
    /// test doubles for the main window, the preview panel and the camera settings panel.
    /// </summary>
    public class ApplicationTests
    {
        private class TestWindow : IEnablableWindow
        {
            public IntPtr Handle => IntPtr.Zero;
            public bool Enabled { get; set; } = true;
        }

        private class TestPreview : IPreviewWindow, IImageDisplay
        {
            public MultiCaptureProvider CaptureProvider;
            public IWin32Window VideoHWND => null;
            public void Initialize(MultiCaptureProvider captureProvider) => CaptureProvider = captureProvider;
            public Rectangle GetVideoRectangle() => new Rectangle(0, 0, 640, 480);
            public int Frames;
            public void DisplayFrame(FrameReference frameToDisplay)
            {
                System.Threading.Interlocked.Increment(ref Frames);
                frameToDisplay?.Dispose();
            }
            public Point Location { get; set; }
            public Size Size { get; set; } = new Size(640, 480);
        }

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
            public string Shown;
            public void InitControls(CaptureControl captureControl, string deviceName) => Shown = deviceName;
            public void ClearControls() => Shown = null;
        }

        [Fact]
        public void CamerasListsTheDevicesOfThePlugInsInTheProgramFolder()
        {
            var preview = new TestPreview();
            using (var model = new RenreVia.Models.Application(new TestWindow()))
            {
                model.Initialize(preview, new TestControlForm(), false);
                Assert.NotNull(preview.CaptureProvider);

                var cameras = model.Cameras;

                // 016's fake cameras carry [assembly: DeviceEnumeratorClass(...)] and sit in bin/
                var fake = cameras.Where(c => c.CaptureProviderDescription == "Test Cameras").Select(c => c.DeviceName).ToList();
                Assert.Equal(new[] { "Test Camera 1 (Deep Sky)", "Test Camera 2 (High Speed)", "Test Camera 3 (Resolution Test)" }, fake);
                Assert.False(model.IsCameraSelected);
                Assert.Equal(3, model.MakeMenuOptions().Count); // filter wheel, mount, focuser
            }
        }
    
        [Fact]
        public void SelectingACameraOpensItsPreviewAndShowsItsControls()
        {
            var preview = new TestPreview();
            var controlForm = new TestControlForm();
            using (var model = new RenreVia.Models.Application(new TestWindow()))
            {
                model.Initialize(preview, controlForm, false);
                var camera = model.Cameras.First(c => c.DeviceName == "Test Camera 1 (Deep Sky)");

                model.SelectedCamera = camera;
                Assert.True(camera.IsOpen);
                Assert.True(camera.IsPreviewing);
                Assert.Equal(camera.DeviceName, controlForm.Shown);
                Assert.NotEmpty(camera.Controls);
                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (preview.Frames < 2 && DateTime.UtcNow < deadline)
                    System.Threading.Thread.Sleep(50);
                Assert.True(preview.Frames >= 2);

                model.SelectedCamera = null;
                Assert.False(camera.IsOpen);
                Assert.Null(controlForm.Shown);
            }
        }
    }
}
