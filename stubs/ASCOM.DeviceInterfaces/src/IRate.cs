// Stands in for ASCOM.DeviceInterface.IRate (ASCOM.DeviceInterfaces.dll): one range of axis rates, in degrees per second.
namespace ASCOM.DeviceInterface
{
    public interface IRate
    {
        double Maximum { get; set; }
        double Minimum { get; set; }
        void Dispose();
    }
}
