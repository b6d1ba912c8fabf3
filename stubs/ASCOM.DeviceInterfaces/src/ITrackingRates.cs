// Stands in for ASCOM.DeviceInterface.ITrackingRates (ASCOM.DeviceInterfaces.dll): the drive rates a mount supports (indexed from 1, as ASCOM's are).
using System.Collections;

namespace ASCOM.DeviceInterface
{
    public interface ITrackingRates : IEnumerable
    {
        int Count { get; }
        DriveRates this[int index] { get; }
        new IEnumerator GetEnumerator();
        void Dispose();
    }
}
