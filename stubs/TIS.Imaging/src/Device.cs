// Stands in for TIS.Imaging.Device: a video capture device by name and serial number.
namespace TIS.Imaging
{
    public class Device
    {
        private readonly string _serial;

        public Device(string name, string serial)
        {
            Name = name;
            _serial = serial;
        }

        public string Name { get; }

        public bool GetSerialNumber(out string serial)
        {
            serial = _serial;
            return !string.IsNullOrEmpty(serial);
        }

        public override string ToString() => Name;
    }
}
