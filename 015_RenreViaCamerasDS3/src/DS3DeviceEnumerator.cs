/*
 * Registers the device enumerator for DS3CaptureProvider under the "DirectShow Cameras"
 * description.
 */
using RenreVia.Cameras.NewDirectShow;

namespace RenreVia.Cameras.DS3 {
    public class DS3DeviceEnumerator : DeviceEnumerator<DS3CaptureProvider> {
        public DS3DeviceEnumerator() : base("DirectShow Cameras")
        {
        }
    }
}
