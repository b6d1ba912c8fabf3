using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.User
{
    /// <summary>
    /// Exposure in whole milliseconds, 1 ms to one hour. The camera reads it when each exposure
    /// starts.
    /// </summary>
    internal class ExposureIntFeature : IntFeature
    {
        public ExposureIntFeature() : base(ControlNames.Exposure)
        {
            Minimum = 1;
            Maximum = 3600000;
            Value = 50;
        }
    }
}
