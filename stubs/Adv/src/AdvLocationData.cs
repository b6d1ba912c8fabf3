// Stands in for Adv (the ADV video recorder library, AdvLib), not served on NuGet: the observing site.

namespace Adv
{
    public class AdvLocationData
    {
        internal bool IsSet { get; private set; }
        internal double Longitude { get; private set; }
        internal double Latitude { get; private set; }
        internal double Altitude { get; private set; }

        public void SetLocation(double longitude, double latitude, double altitude)
        {
            Longitude = longitude;
            Latitude = latitude;
            Altitude = altitude;
            IsSet = true;
        }
    }
}
