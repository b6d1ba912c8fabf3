/*
 * Turns a device tag from the fake device list into its camera proxy: tag 1 gives the deep-sky
 * fake camera, tag 2 the planetary camera and tag 3 the resolution-test camera.
 */
using System;
using RenreVia.Base;

namespace RenreVia.Cameras.Fake
{
    /// <summary>
    /// Provider for test camera images
    /// </summary>
    /// <inheritdoc />
    public class FakeCaptureProvider : SimpleCaptureProvider
    {
        /// <inheritdoc />
        public override string ProviderDescription => "Test Cameras";

        protected override ICameraProxy BuildCameraProxy(DeviceTagData dtd)
        {
            switch ((int)dtd.DeviceTag)
            {
                case 1:
                    return new FakeCameraProxy(dtd);
                case 2:
                    return new FakePlanetaryCamera(dtd);
                case 3:
                    return new ResTestCameraProxy(dtd);
                default:
                    // Any other tag value is rejected with NotSupportedException.
                    throw new NotSupportedException();
            }
        }
    }
}
