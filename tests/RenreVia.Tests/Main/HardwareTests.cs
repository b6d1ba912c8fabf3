/*
 * Each test builds its own Application model over a test camera display and picks a device by
 * clicking an entry in one of the Options menu's device submenus. It then works the device through
 * the model or the selected camera, and clicks "None" in a finally block before the model is
 * disposed. Choose both clicks an entry and returns the submenu's entry texts, so one call also
 * checks what the menu offers. As these tests use them, submenu 0 holds filter wheels, 1 mounts
 * and 2 focusers.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Models;
using RenreVia.UI;
using Xunit;

namespace RenreVia.Tests.Main
{
    /// <summary>
    /// Filter wheels, mounts and focusers as the Options menu offers them: the plug-ins in bin/
    /// (003 over the ASCOM stand-in's simulated wheel, 023 over its simulated telescope) and the
    /// camera's own ST4 port.
    /// </summary>
    [Collection("FakeCameras")] // opens the fake cameras
    public class HardwareTests
    {
        /// <summary>
        /// Gives the model a window with no native handle; Enabled is a plain settable flag.
        /// </summary>
        private class TestWindow : IEnablableWindow
        {
            public IntPtr Handle => IntPtr.Zero;
            public bool Enabled { get; set; } = true;
        }

        private static RenreVia.Models.Application NewModel()
        {
            var model = new RenreVia.Models.Application(new TestWindow());
            // Initialize runs before the model is handed out, so every test can read Cameras,
            // Wheels, Mounts and Focusers at once.
            model.Initialize(new Cameras.CameraTestDisplay(model), null, false);
            return model;
        }

        /// <summary>Clicks the named entry of one of the Options menu's device menus.</summary>
        private static string[] Choose(RenreVia.Models.Application model, int menu, string entry)
        {
            // The menu is built anew on each call and picked by position; OfType keeps only menu
            // items, dropping any other strip item kinds.
            var items = model.MakeMenuOptions()[menu].DropDownItems.OfType<ToolStripMenuItem>().ToList();
            // If no entry has the given text, including a null entry, nothing is clicked and the
            // texts are still returned.
            items.FirstOrDefault(i => i.Text == entry)?.PerformClick();
            return items.Select(i => i.Text).ToArray();
        }

        [Fact]
        public void TheWheelChosenInTheMenuTurnsToTheFilterPickedInTheCameraControls()
        {
            using (var model = NewModel())
            {
                Assert.Equal(new[] { "None", "Filter Wheel Simulator", "Properties..." }, Choose(model, 0, "Filter Wheel Simulator"));
                // The wheel is kept so it can still be checked after the menu has gone back to
                // None.
                var wheel = model.Wheels.SelectedWheel;
                try
                {
                    model.SelectedCamera = model.Cameras.First(c => c.DeviceName == "Test Camera 1 (Deep Sky)");
                    var control = (IDiscreteValuePropertyControl)model.SelectedCamera.Controls.GetControl(CommonPropertyIDs.FilterWheel).RawControl;
                    // Selecting the camera is what connects the chosen wheel; the wheel is only
                    // checked after that.
                    Assert.True(wheel.Connected);
                    Assert.Equal(new[] { "Red", "Green", "Blue", "Luminance", "H-Alpha" }, control.AvailableValues);

                    control.Value = "Blue";
                    // Blue is the third listed filter and the wheel is expected at position 3.
                    Assert.Equal(3, wheel.Position);
                    Assert.Equal("Blue", wheel.CurrentFilter);
                    Assert.Equal("Blue", control.Value);
                }
                finally
                {
                    // The camera is deselected before the wheel is reset, and both steps run even
                    // when an assertion fails.
                    model.SelectedCamera = null;
                    Choose(model, 0, "None");
                }
                Assert.False(wheel.Connected);
            }
        }

        [Fact]
        public void TheAscomMountMovesAtTheChosenRateGuidesAndTracks()
        {
            using (var model = NewModel())
            {
                Assert.Equal(new[] { "None", "On Camera ST4", "Telescope Simulator", "Properties..." }, Choose(model, 1, "Telescope Simulator"));
                var mount = model.Mounts.SelectedMount;
                try
                {
                    mount.Connected = true; // as the camera's hardware controls connect it
                    mount.Tracking = true;
                    // Stop with nothing moving must leave tracking on.
                    mount.Stop(); // Stop pressed before any move
                    Assert.True(mount.Tracking);
                    var rate = mount.GetSlewRates().Max(); // the mount panel's default choice
                    var dec = mount.Dec;
                    // Axis 1 is the one whose motion shows in Dec.
                    mount.MoveAxis(1, rate); // "N" held ...
                    Thread.Sleep(300);
                    mount.MoveAxis(1, 0);    // ... and let go
                    // Worked example: at rate 4 a 300 ms hold gives about 4 × 0.3 / 240 = 0.005°,
                    // inside the allowed 0.0042° to 0.083°.
                    Assert.InRange(mount.Dec - dec, 0.25 * rate / 240, 5 * rate / 240); // rate is x sidereal, ~1/240 deg/s

                    mount.Tracking = false;
                    Assert.False(mount.Tracking);
                    mount.Tracking = true;
                    Assert.True(mount.Tracking);

                    // Guide pulses go straight to the proxy (nothing in the program sends them yet).
                    using (var proxy = Mounts.MountFinder.OpenDevice(mount.Name))
                    {
                        dec = proxy.Dec;
                        proxy.PulseGuide(GuideDirection.South, 500);
                        // The wait is longer than the 500 ms pulse, so the whole pulse has acted
                        // before Dec is read again.
                        Thread.Sleep(700);
                        Assert.True(proxy.Dec < dec);
                    }
                }
                finally
                {
                    Choose(model, 1, "None");
                }
                // Choosing None disconnects the mount that was connected by hand.
                Assert.False(mount.Connected);
            }
        }

        [Fact]
        public void TheCameraST4MountGuidesThroughTheOpenCamerasPort()
        {
            using (var model = NewModel())
            {
                Choose(model, 1, "On Camera ST4");
                var mount = model.Mounts.SelectedMount;
                try
                {
                    model.SelectedCamera = model.Cameras.First(c => c.DeviceName == "Test Camera 1 (Deep Sky)");
                    // Selecting the camera connects the ST4 mount through that camera's port.
                    Assert.True(mount.Connected);
                    var st4 = model.SelectedCamera.Controls.GetControl(CommonPropertyIDs.ST4).RawControl;
                    // GuideNSAmount is read by reflection off the raw control rather than through
                    // a typed interface.
                    int NorthMs() => (int)st4.GetType().GetProperty("GuideNSAmount").GetValue(st4);

                    // Single asserts that this mount offers exactly one rate.
                    mount.MoveAxis(1, mount.GetSlewRates().Single()); // north, in 100 ms pulses
                    Thread.Sleep(450);
                    mount.MoveAxis(1, 0);
                    // The wide range allows for timing slack around the roughly 450 ms that north
                    // was held.
                    Assert.InRange(NorthMs(), 200, 2000);
                }
                finally
                {
                    model.SelectedCamera = null;
                    Choose(model, 1, "None");
                }
            }
        }

        [Fact]
        public void NoFocuserPlugInIsShippedSoTheFocuserMenuOffersOnlyNone()
        {
            using (var model = NewModel())
            {
                Assert.Empty(model.Focusers);
                // A null entry clicks nothing, so this only lists the focuser menu.
                Assert.Equal(new[] { "None", "Properties..." }, Choose(model, 2, null));
            }
        }
    }
}
