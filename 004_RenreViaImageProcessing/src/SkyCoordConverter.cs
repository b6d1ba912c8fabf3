/*
 * Converts between equatorial (RA/Dec) and horizontal (Alt/Az) coordinates for one observer
 * latitude and longitude. Both directions get the hour angle from CalculateSiderealTime plus
 * longitude, then rotate the sphere by the colatitude in DoCoordTransform. All angles are in
 * degrees except RA and sidereal time, which are in hours. AltAzPosition and RADecPosition are
 * plain mutable holders.
 */
using System;
using RenreVia.Base;

namespace RenreVia.ImageProcessing
{
    [System.Diagnostics.DebuggerDisplay("Alt = {Altitude}, Az = {Azimuth}")]
    public class AltAzPosition
    {
        public double Altitude;
        public double Azimuth;

        public AltAzPosition()
        {
        }

        public AltAzPosition(AltAzPosition other)
        {
            Azimuth = other.Azimuth;
            Altitude = other.Altitude;
        }

        public AltAzPosition(double altitude, double azimuth)
        {
            Altitude = altitude;
            Azimuth = azimuth;
        }
    }
    public class RADecPosition
    {
        public double Declination;
        public double RightAscension;

        public RADecPosition()
        {
        }

        /// <summary>
        /// Takes RA first, whereas the AltAzPosition constructor takes altitude first.
        /// </summary>
        public RADecPosition(double rightAscension, double declination)
        {
            Declination = declination;
            RightAscension = rightAscension;
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendFormat("RA={0},Dec={1}", RightAscension.ToDMS(), Declination.ToDMSNS());
            return sb.ToString();
        }
    }
    public class SkyCoordConverter
    {
        private double Latitude;
        private double Longitude;

        public SkyCoordConverter(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// Uses UTC now as the time.
        /// </summary>
        public AltAzPosition ConvertRADecToAltAz(RADecPosition position)
        {
            return ConvertRADecToAltAz(position, DateTime.UtcNow);
        }

        public AltAzPosition ConvertRADecToAltAz(RADecPosition position, DateTime when)
        {
            // Hour angle in degrees: sidereal hours plus longitude/15, times 15, minus RA times
            // 15; 180 is then added before the rotation.
            var hourAngle = (TimeUtils.CalculateSiderealTime(when) + Longitude / 15) * 15
                            - position.RightAscension * 15;

            // The rotation is the colatitude; at latitude 90 it is 0, so the result is simply Dec
            // as altitude and hour angle plus 180 as azimuth.
            return DoCoordTransform(90 - Latitude, position.Declination, hourAngle + 180);
        }

        /// <summary>
        /// Rotates a point at latitude-like theta and longitude-like phi by the given angle, all in
        /// degrees; a zero rotation returns the inputs unchanged, which also avoids dividing by
        /// Sin(0).
        /// </summary>
        public static AltAzPosition DoCoordTransform(double coordinateAxisRotation,
            double theta, double phi)
        {
            if (coordinateAxisRotation == 0d)
                return new AltAzPosition(theta, phi);
            double new_theta = ASin(Sin(theta) * Cos(coordinateAxisRotation) -
                                    Cos(theta) * Sin(coordinateAxisRotation) * Cos(phi));
            double val = (Sin(theta) - Sin(new_theta) * Cos(coordinateAxisRotation)) /
                         (Cos(new_theta) * Sin(coordinateAxisRotation));
            // Clamped because rounding can push the cosine just past ±1, where Acos would return
            // NaN.
            if (val > 1.0)
                val = 1.0;
            if (val < -1.0)
                val = -1.0;
            double new_phi = ACos(val);
            // Acos covers only 0..180, so the sign of Sin(phi) decides the half: a non-positive
            // sine maps to 360 minus the angle.
            if (Sin(phi) <= 0.0)
                new_phi = 360d - new_phi;
            return new AltAzPosition(new_theta, new_phi);
        }

        public RADecPosition ConvertAltAzToRADec(AltAzPosition position, DateTime when)
        {
            // A negative colatitude undoes the forward rotation; subtracting 180 and wrapping to
            // 0..360 reverses the offset added in ConvertRADecToAltAz before converting to hours.
            var transformedAxis = DoCoordTransform(-(90 - Latitude), position.Altitude, position.Azimuth);
            var phi = transformedAxis.Azimuth - 180;
            if (phi < 0) phi += 360;
            var hourAngle = phi / 15;


            var decPos = transformedAxis.Altitude;
            // Simplifies to sidereal time plus longitude/15 minus hour angle, in hours, then
            // wrapped by FixRA.
            var raPos = FixRA(((TimeUtils.CalculateSiderealTime(when) + Longitude / 15) * 15 - hourAngle * 15) / 15);
            return new RADecPosition(raPos, decPos);
        }

        /// <summary>
        /// Wraps into 0 to 24 hours, as many periods as needed. Exactly 0 and 24 are returned
        /// unchanged.
        /// </summary>
        private static double FixRA(double p)
        {
            while (p < 0)
                p += 24;
            while (p > 24)
                p -= 24;
            return p;
        }

        /// <summary>
        /// The trig helpers below take and return degrees; ArcTan passes its (x, y) parameters to
        /// Atan2 as (y, x).
        /// </summary>
        private static double Cot(double angle)
        {
            return 1.0 / Tan(angle);
        }

        private static double Tan(double angle)
        {
            return Math.Tan(DegreesToRadians(angle));
        }

        private static double ArcSin(double p)
        {
            return RadiansToDegrees(Math.Asin(p));
        }

        private static double ArcTan(double x, double y)
        {
            return RadiansToDegrees(Math.Atan2(y, x));
        }

        private static double ACos(double val)
        {
            return RadiansToDegrees(Math.Acos(val));
        }

        private static double ASin(double val)
        {
            return RadiansToDegrees(Math.Asin(val));
        }

        private static double RadiansToDegrees(double angle)
        {
            return angle * 180.0 / Math.PI;
        }

        private static double Cos(double angle)
        {
            return Math.Cos(DegreesToRadians(angle));
        }

        private static double Sin(double angle)
        {
            return Math.Sin(DegreesToRadians(angle));
        }

        private static double DegreesToRadians(double angle)
        {
            return angle / 180.0 * Math.PI;
        }
    }
}
