using System;
using System.Drawing;
using System.Linq;
using FlyCapture2Managed;
using RenreVia.Cameras.PointGrey;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The Point Grey mode helpers over FlyCapture2Managed and the native FlyCapture2 stand-in's
    /// simulated USB camera: the largest Format7 mode is chosen, its steps and pixel formats are
    /// reported, and size, format and offsets reach the camera's Format7 configuration (capture is
    /// stopped and restarted around the change; invalid sizes are refused).
    /// </summary>
    public class PointGreyModeHelperTests
    {
        [Fact]
        public void Format7HelperPicksTheLargestModeAndConfiguresTheCamera()
        {
            var bus = new ManagedBusManager();
            Assert.Equal(1u, bus.GetNumOfCameras());
            using (var camera = new ManagedCamera())
            {
                camera.Connect(bus.GetCameraFromIndex(0));
                var helper = CameraModeHelper.Create(camera);

                Assert.Equal(new Size(1288, 964), helper.GetMaxSize());
                Assert.Equal(new Size(8, 2), helper.GetSizeStepSize());
                Assert.Equal(new Size(2, 2), helper.GetOffsetStepSize());
                var spaces = helper.GetColourSpaces().ToList();
                Assert.Equal(new[] { "RAW8", "RAW16", "MONO8", "MONO16" }, spaces.Select(s => s.ColourSpaceName));

                helper.Setup(new Size(640, 480), spaces.Single(s => s.ColourSpaceName == "MONO16"));
                helper.SetXOffset(100);
                var settings = Current(camera);
                Assert.Equal(Mode.Mode0, settings.mode);
                Assert.Equal((640u, 480u, 100u, 0u), (settings.width, settings.height, settings.offsetX, settings.offsetY));
                Assert.Equal(PixelFormat.PixelFormatMono16, settings.pixelFormat);

                // While capturing the camera refuses a new configuration: the helper stops and restarts it
                camera.StartCapture();
                helper.Setup(new Size(800, 600), spaces.Single(s => s.ColourSpaceName == "RAW8"));
                settings = Current(camera);
                Assert.Equal((800u, 600u, 0u, 0u), (settings.width, settings.height, settings.offsetX, settings.offsetY));
                Assert.Equal(PixelFormat.PixelFormatRaw8, settings.pixelFormat);
                camera.StopCapture();

                Assert.ThrowsAny<Exception>(() => helper.Setup(new Size(642, 480), spaces[0]));
                Assert.Equal(800u, Current(camera).width);
            }
        }

        private static Format7ImageSettings Current(ManagedCamera camera)
        {
            var settings = new Format7ImageSettings();
            uint packetSize = 0;
            float percentage = 0;
            camera.GetFormat7Configuration(settings, ref packetSize, ref percentage);
            return settings;
        }
    }
}
