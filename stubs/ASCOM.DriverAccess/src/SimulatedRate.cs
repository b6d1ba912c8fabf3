// Part of the stand-in for ASCOM.DriverAccess.dll: one axis-rate range (IRate) of the simulated mount.
using ASCOM.DeviceInterface;

namespace ASCOM.DriverAccess
{
    internal class SimulatedRate : IRate
    {
        public SimulatedRate(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public double Maximum { get; set; }
        public double Minimum { get; set; }

        public void Dispose()
        {
        }
    }
}
