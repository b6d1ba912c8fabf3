/*
 * Lists three fixed test cameras, each carrying this enumerator and a numeric tag, and hands out a
 * FakeCaptureProvider that later builds a proxy from each tag. GetDevices takes no input, so
 * unless an add throws it always yields the same three entries in tag order.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.Fake
{
    /// <summary>
    /// Supply the list of Fake cameras available for demo
    /// and testing
    /// </summary>
   public  class FakeDeviceEnumerator : SimpleDeviceEnumerator
    {
        ///  <inheritdoc />
        public override string ProviderDescription => "Test Cameras";

        /// <inheritdoc />
        public override ICaptureProvider CreateCaptureProvider()
        {
            // A new provider is created on every call, and no instance is shared between calls.
            return new FakeCaptureProvider();
        }

        /// <inheritdoc />
        public override IEnumerable<DeviceTagData> GetDevices()
        {
            // Tags 1, 2 and 3 are listed here. Their tags must match the switch in
            // FakeCaptureProvider.BuildCameraProxy.
            Logger.LogStart();
            var result = new List<DeviceTagData>();
            try
            {
                result.Add(new DeviceTagData
                    {
                        DeviceEnumerator = this,
                        DeviceName = "Test Camera 1 (Deep Sky)",
                        DeviceTag = 1,
                    });
                result.Add(new DeviceTagData
                {
                    DeviceEnumerator = this,
                    DeviceName = "Test Camera 2 (High Speed)",
                    DeviceTag = 2,
                });
                result.Add(new DeviceTagData
                {
                    DeviceEnumerator = this,
                    DeviceName = "Test Camera 3 (Resolution Test)",
                    DeviceTag = 3,
                });
                Logger.LogEnd();
            }
            catch (Exception ex)
            {
                // If an add throws, the error is logged and any entries already added are still
                // returned. LogEnd is skipped on that path.
                Logger.Error(ex, "Enumerating Fake devices");
            }
            return result;
        }
    }
}
