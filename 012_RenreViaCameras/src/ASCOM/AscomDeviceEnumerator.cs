/*
 * Builds the camera list by walking the camera subkeys of the ASCOM Profile on every call, and
 * hands out a new capture provider on request.
 */
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Interfaces;

namespace RenreVia.Cameras.ASCOM
{
    /// <summary>
    /// Lists the cameras registered in the ASCOM Profile, tagged with their ProgID, which
    /// NewCameraProxy opens; a name registered twice is listed once, under its first ProgID.
    /// </summary>
    public class AscomDeviceEnumerator : SimpleDeviceEnumerator
    {
        public override string ProviderDescription => "ASCOM Cameras";

        public override IEnumerable<DeviceTagData> GetDevices()
        {
            var result = new List<DeviceTagData>();
            // Display names already listed; HashSet.Add returns false for a repeat, which leads to
            // the skip below.
            var names = new HashSet<string>();
            // The using block disposes the Profile even when reading a subkey throws.
            using (var profile = new global::ASCOM.Utilities.Profile())
            {
                // DeviceType has to be set before SubKeys is called so that the camera section is
                // the one read.
                profile.DeviceType = "Camera";
                // camera.Key holds the ProgID that becomes DeviceTag, and camera.Value the name
                // that becomes DeviceName.
                foreach (global::ASCOM.Utilities.KeyValuePair camera in profile.SubKeys(""))
                {
                    if (!names.Add(camera.Value))
                    {
                        Base.Utilities.Logger.Info($"Ignoring duplicated camera {camera.Key}:{camera.Value}");
                        continue;
                    }

                    result.Add(new DeviceTagData
                    {
                        DeviceName = camera.Value,
                        DeviceTag = camera.Key,
                        DeviceEnumerator = this
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Each call creates a separate provider instance.
        /// </summary>
        public override ICaptureProvider CreateCaptureProvider()
        {
            return new NewAscomCaptureProvider();
        }
    }
}
