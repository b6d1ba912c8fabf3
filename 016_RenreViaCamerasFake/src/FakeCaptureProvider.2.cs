/*
 * Offers the simulated cameras to the capture system: GetDevices lists two tagged devices, and
 * BuildCameraProxy turns a device's tag into the matching proxy.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.Fake
{
    /// <summary>
    /// Provides test cameras that generate simulated frames.
    /// </summary>
    public class FakeCaptureProvider : SimpleCaptureProvider
    {
        public override string ProviderDescription => "Test Cameras";


        /// <summary>
        /// Any exception while building the list is traced, and the devices added so far are still
        /// returned.
        /// </summary>
        public override IEnumerable<DeviceTagData> GetDevices()
        {
            Tracer.TraceStart(LogLevel.Debug);
            var result = new List<DeviceTagData>();
            try
            {
                result.Add(new DeviceTagData()
                {
                    CaptureProvider = this,
                    DeviceName = "Test Camera 1 (Deep Sky)",
                    DeviceTag = 1
                });
                result.Add(new DeviceTagData()
                {
                    CaptureProvider = this,
                    DeviceName = "Test Camera 2 (High Speed)",
                    DeviceTag = 2
                });
                Tracer.TraceEnd(LogLevel.Debug);
            }
            catch (Exception e)
            {
                Tracer.TraceException("Enumerating Fake devices", e);
            }
            return result;

        }
        /// <summary>
        /// Tag 1 gives the image-file camera, 2 the planetary one and 3 ResTestCameraProxy; any
        /// other tag throws NotImplementedException.
        /// </summary>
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
            }

            throw new NotImplementedException();
        }
    }
}
