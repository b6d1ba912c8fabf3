using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    /// <summary>
    /// Identifies one device found by an <see cref="IDeviceEnumerator"/>: the name shown to the
    /// user, the enumerator's own tag for opening it, and the enumerator that found it.
    /// </summary>
    public class DeviceTagData
    {
        public string DeviceName { get; set; }

        /// <summary>
        /// Enumerator-specific handle, e.g. an index, a device path or an SDK object.
        /// </summary>
        public object DeviceTag { get; set; }

        public IDeviceEnumerator DeviceEnumerator { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// The enumerator that creates the capture provider for this device (its
        /// ProviderDescription and IsDirectDriver describe the driver).
        /// </summary>
        public IDeviceEnumerator CaptureProvider => DeviceEnumerator;

        public override string ToString() => DeviceName;
    }
}
