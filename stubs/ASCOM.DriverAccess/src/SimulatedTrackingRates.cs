// Part of the stand-in for ASCOM.DriverAccess.dll: the drive rates (ITrackingRates) of the
// simulated mount, all four, indexed from 1 as ASCOM collections are.
using System.Collections;
using ASCOM.DeviceInterface;

namespace ASCOM.DriverAccess
{
    internal class SimulatedTrackingRates : ITrackingRates
    {
        private readonly DriveRates[] _rates =
            {DriveRates.driveSidereal, DriveRates.driveLunar, DriveRates.driveSolar, DriveRates.driveKing};

        public int Count => _rates.Length;

        public DriveRates this[int index]
        {
            get
            {
                if (index < 1 || index > _rates.Length)
                    throw new InvalidValueException($"TrackingRates index {index} is outside 1..{_rates.Length}");
                return _rates[index - 1];
            }
        }

        public IEnumerator GetEnumerator() => _rates.GetEnumerator();

        public void Dispose()
        {
        }
    }
}
