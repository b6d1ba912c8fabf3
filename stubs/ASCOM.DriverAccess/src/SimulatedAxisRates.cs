// Part of the stand-in for ASCOM.DriverAccess.dll: the axis-rate ranges (IAxisRates) of the
// simulated mount, indexed from 1 as ASCOM collections are.
using System.Collections;
using ASCOM.DeviceInterface;

namespace ASCOM.DriverAccess
{
    internal class SimulatedAxisRates : IAxisRates
    {
        private readonly IRate[] _rates;

        public SimulatedAxisRates(params IRate[] rates)
        {
            _rates = rates;
        }

        public int Count => _rates.Length;

        public IRate this[int index]
        {
            get
            {
                if (index < 1 || index > _rates.Length)
                    throw new InvalidValueException($"AxisRates index {index} is outside 1..{_rates.Length}");
                return _rates[index - 1];
            }
        }

        public IEnumerator GetEnumerator() => _rates.GetEnumerator();

        public void Dispose()
        {
        }
    }
}
