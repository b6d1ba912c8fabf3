/*
 * Converts between DateTime and Julian Day numbers with the standard Gregorian-calendar algorithm,
 * and derives Greenwich mean sidereal time and a rough longitude from a time zone.
 * JulianDayToDateDime reuses DateTimeToJulianDay to find the midnight of the decoded date, then
 * turns the remainder into hours, minutes and seconds.
 */
using System;


namespace RenreVia.ImageProcessing
{
    public class TimeUtils
    {
        // Converts from UTC time in a System.DateTime into a Julian Day
        public static double DateTimeToJulianDay(DateTime dt)
        {
            int year = dt.Year;
            int month = dt.Month;
            // January and February count as months 13 and 14 of the previous year, so the leap day
            // falls at the end of the counted year.
            if (month <= 2)
            {
                year -= 1;
                month += 12;
            }

            double E = Math.Floor(year / 100d);
            double F = Math.Floor(E / 4d);
            double B = 2 - E + F;

            // Only the day is used, so the result is the Julian Day at 0h. For 2000-01-01: -13 + 1
            // + 2452653 + 428 - 1524.5 = 2451544.5.
            double C = dt.Day;
            double D = Math.Floor(365.25 * (year + 4716));
            double F2 = Math.Floor(30.6001 * (month + 1));

            return B + C + D + F2 - 1524.5;
        }

        
        public static DateTime JulianDayToDateDime(double JD)
        {
            double Q = Math.Floor(JD + 0.5);
            double J3 = Math.Floor((Q - 1867216.25) / 36524.25);
            double J2 = Math.Floor(J3 / 4);
            double A = Math.Floor(Math.Floor(Q + 1 + J3 - J2) + 1524);
            double J4 = Math.Floor((A - 122.1) / 365.25);
            double J6 = Math.Floor(365.25 * J4);
            double K = Math.Floor((A - J6) / 30.6001);
            double K2 = Math.Floor(30.6001 * K);

            double dDay = A - J6 - K2;
            double dmonth;
            // K is 14 or 15 for January and February, which gives months 1 and 2. For example, JD
            // 2451545.0 yields A 2453082, J4 6715 and K 14, so day 1, month 1, year 2000.
            if ((((K - 13) <= 12) && ((K - 13) > 0)))
            {
                dmonth = K - 13;
            }
            else
            {
                dmonth = K - 1;
            }
            double dyear;
            if (dmonth == 1 || dmonth == 2)
                dyear = J4 - 4715;
            else
                dyear = J4 - 4716;

            // The fraction past that midnight gives the time, floored at each step; 2451545.0
            // minus 2451544.5 is 0.5 day, so 12:00:00.
            double J8 = DateTimeToJulianDay(new DateTime((int)dyear, (int)dmonth, (int)dDay));
            double dd = JD - J8;
            double dHour = Math.Floor(dd * 24);
            dd = dd - (dHour / 24);
            double dMinute = Math.Floor((dd) * 24 * 60);
            double dSeconde = Math.Floor((dd - (dMinute / 24 / 60)) * 24 * 60 * 60);
            return new DateTime((int) dyear, (int) dmonth, (int)dDay, (int)dHour, (int)dMinute, (int)dSeconde );
        }



        
        public static double CalculateSiderealTime(DateTime dt_utc)
        {

            var jd = DateTimeToJulianDay(dt_utc);
            var ts = dt_utc - new DateTime(dt_utc.Year, dt_utc.Month, dt_utc.Day);
            var hh = ts.TotalHours;
            var dtTotalDays = (jd + hh/24.0  - 2451545.0);
            double d = jd-2451545.0;
            double t = (dtTotalDays / 36525);
            double lst = 6.697374558 + (0.06570982441908 * d) + (1.00273790935 * hh) + 0.000026 * t * t;
            // The result is in hours, wrapped into 0 to 24; 2000-01-01 12:00 UTC gives about
            // 18.697.
            return lst - Math.Floor(lst / 24) * 24;
        }

        /// <summary>
        /// Estimate the longitude in decimal degrees based on the current timezone and whether DST
        /// is in effect or not.
        /// </summary>
        /// <param name="forDateTime">Optional dateTime, currrent time will be used if not supplied</param>
        /// <returns>Decimal degrees longitude, East is positive</returns>
        public static double EstimateLongitude(DateTime? forDateTime = null)
        {
            return EstimateLongitude(TimeZoneInfo.Local, forDateTime ?? DateTime.Now);
        }

        public static double EstimateLongitude(TimeZoneInfo timeZone, DateTime dateTime)
        {
            var hoursBehind = timeZone.GetUtcOffset(dateTime).TotalHours;
            if (timeZone.IsDaylightSavingTime(dateTime))
                hoursBehind -= 1;
            var offsetDegrees = hoursBehind * 15;
            // Negative degrees wrap by adding 360, so UTC-5 without DST gives 285 rather than -75.
            return offsetDegrees >= 0 ? offsetDegrees : (offsetDegrees + 360);
        }
    }
}
