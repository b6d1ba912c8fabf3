// Stands in for ASCOM.DeviceInterface.IAxisRates (ASCOM.DeviceInterfaces.dll): the rate ranges an axis moves at (indexed from 1, as ASCOM's are).
using System.Collections;

namespace ASCOM.DeviceInterface
{
    public interface IAxisRates
    {
        int Count { get; }
        IRate this[int index] { get; }
        IEnumerator GetEnumerator();
        void Dispose();
    }
}
