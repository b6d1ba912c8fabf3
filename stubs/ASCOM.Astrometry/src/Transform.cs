// Stands in for ASCOM.Astrometry.Transform.Transform (ASCOM.Astrometry.dll): converts between J2000,
// apparent (JNow) and topocentric horizon coordinates for a site, at the present moment.
// The maths is real but plain: IAU 1976 precession (Meeus ch. 21), Greenwich mean sidereal time
// (Meeus 12.4) and the spherical horizon transform; nutation, aberration, parallax and refraction
// (each under a minute of arc for stars) are left out. RA in hours, other angles in degrees,
// longitude east positive.
using System;

namespace ASCOM.Astrometry.Transform
{
    public class Transform : IDisposable
    {
        private const double J2000 = 2451545.0;
        private const double Rad = Math.PI / 180.0;

        // The position held, as apparent (JNow) coordinates.
        private double _raApparent;
        private double _decApparent;

        public double SiteLatitude { get; set; }
        public double SiteLongitude { get; set; }
        public double SiteElevation { get; set; }

        public void SetJ2000(double ra, double dec)
        {
            var (ra1, dec1) = Precess(ra, dec, CenturiesSinceJ2000(), false);
            _raApparent = ra1;
            _decApparent = dec1;
        }

        public void SetApparent(double ra, double dec)
        {
            _raApparent = Hours(ra);
            _decApparent = dec;
        }

        public void SetAzimuthElevation(double azimuth, double elevation)
        {
            var phi = SiteLatitude * Rad;
            var az = azimuth * Rad;
            var alt = elevation * Rad;
            var sinDec = Math.Sin(phi) * Math.Sin(alt) + Math.Cos(phi) * Math.Cos(alt) * Math.Cos(az);
            var hourAngle = Math.Atan2(-Math.Sin(az) * Math.Cos(alt),
                Math.Sin(alt) * Math.Cos(phi) - Math.Cos(alt) * Math.Sin(phi) * Math.Cos(az)) / Rad;
            _decApparent = Math.Asin(Clamp(sinDec)) / Rad;
            _raApparent = Hours(LocalSiderealTime(SiteLongitude) - hourAngle / 15.0);
        }

        public double RAApparent => _raApparent;
        public double DECApparent => _decApparent;

        public double RAJ2000 => Precess(_raApparent, _decApparent, CenturiesSinceJ2000(), true).ra;
        public double DecJ2000 => Precess(_raApparent, _decApparent, CenturiesSinceJ2000(), true).dec;

        public double ElevationTopocentric => Horizon().alt;
        public double AzimuthTopocentric => Horizon().az;

        public void Dispose()
        {
        }

        private (double alt, double az) Horizon()
        {
            var phi = SiteLatitude * Rad;
            var dec = _decApparent * Rad;
            var h = (LocalSiderealTime(SiteLongitude) - _raApparent) * 15.0 * Rad;
            var sinAlt = Math.Sin(phi) * Math.Sin(dec) + Math.Cos(phi) * Math.Cos(dec) * Math.Cos(h);
            var az = Math.Atan2(-Math.Cos(dec) * Math.Sin(h),
                Math.Sin(dec) * Math.Cos(phi) - Math.Cos(dec) * Math.Sin(phi) * Math.Cos(h)) / Rad;
            return (Math.Asin(Clamp(sinAlt)) / Rad, (az % 360.0 + 360.0) % 360.0);
        }

        private static double JulianDate => 2440587.5 + (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalDays;

        private static double CenturiesSinceJ2000() => (JulianDate - J2000) / 36525.0;

        /// <summary>Local mean sidereal time in hours, for a longitude in degrees (east positive).</summary>
        private static double LocalSiderealTime(double longitude)
        {
            var t = CenturiesSinceJ2000();
            var gmst = 280.46061837 + 360.98564736629 * (JulianDate - J2000) + 0.000387933 * t * t - t * t * t / 38710000.0;
            return Hours((gmst + longitude) / 15.0);
        }

        /// <summary>
        /// Precesses from J2000 to the equinox t centuries later, or back when toJ2000 is set
        /// (the rotation's transpose).
        /// </summary>
        private static (double ra, double dec) Precess(double ra, double dec, double t, bool toJ2000)
        {
            var zeta = (2306.2181 * t + 0.30188 * t * t + 0.017998 * t * t * t) / 3600.0 * Rad;
            var z = (2306.2181 * t + 1.09468 * t * t + 0.018203 * t * t * t) / 3600.0 * Rad;
            var theta = (2004.3109 * t - 0.42665 * t * t - 0.041833 * t * t * t) / 3600.0 * Rad;
            var a = ra * 15.0 * Rad;
            var d = dec * Rad;
            double x, y, w, result;
            if (!toJ2000)
            {
                x = Math.Cos(theta) * Math.Cos(d) * Math.Cos(a + zeta) - Math.Sin(theta) * Math.Sin(d);
                y = Math.Cos(d) * Math.Sin(a + zeta);
                w = Math.Sin(theta) * Math.Cos(d) * Math.Cos(a + zeta) + Math.Cos(theta) * Math.Sin(d);
                result = Math.Atan2(y, x) + z;
            }
            else
            {
                var bx = Math.Cos(d) * Math.Cos(a - z);
                var by = Math.Cos(d) * Math.Sin(a - z);
                var bz = Math.Sin(d);
                x = Math.Cos(theta) * bx + Math.Sin(theta) * bz;
                y = by;
                w = -Math.Sin(theta) * bx + Math.Cos(theta) * bz;
                result = Math.Atan2(y, x) - zeta;
            }
            return (Hours(result / Rad / 15.0), Math.Asin(Clamp(w)) / Rad);
        }

        private static double Hours(double h) => (h % 24.0 + 24.0) % 24.0;

        private static double Clamp(double v) => Math.Max(-1.0, Math.Min(1.0, v));
    }
}
