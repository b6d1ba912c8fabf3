using System;
using System.Collections.Generic;
using System.Linq;
using RenreVia.ImageProcessing;
using Xunit;

namespace RenreVia.Tests.ImageProcessing
{
    public class SkyMathsTests
    {
        private static readonly DateTime J2000 = new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void JulianDayAndSiderealTimeMatchTheJ2000Epoch()
        {
            // DateTimeToJulianDay gives the JD of the date's 0h UT (its time of day is ignored).
            Assert.Equal(2451544.5, TimeUtils.DateTimeToJulianDay(J2000), 6);
            Assert.Equal(new DateTime(2000, 1, 1, 12, 0, 0), TimeUtils.JulianDayToDateDime(2451545.0));
            Assert.Equal(18.697374558, TimeUtils.CalculateSiderealTime(J2000), 6);
            // One solar day later sidereal time is 3m56.56s ahead.
            Assert.Equal(18.697374558 + 0.0657098, TimeUtils.CalculateSiderealTime(J2000.AddDays(1)), 4);
        }

        [Fact]
        public void SkyCoordConverterPlacesPoleAndMeridianStars()
        {
            var converter = new SkyCoordConverter(52, 0);
            // At Greenwich at J2000.0 the meridian is at RA 18.6974 h.
            var meridian = converter.ConvertRADecToAltAz(new RADecPosition(18.697374558, 20), J2000);
            Assert.Equal(58, meridian.Altitude, 4);
            Assert.Equal(180, meridian.Azimuth, 4);
            Assert.Equal(52, converter.ConvertRADecToAltAz(new RADecPosition(3, 89.9999), J2000).Altitude, 3);

            // Six hours past the meridian a star is in the west, and converts back to where it was.
            var west = converter.ConvertRADecToAltAz(new RADecPosition(12.697374558, 20), J2000);
            Assert.InRange(west.Azimuth, 180, 360);
            var back = converter.ConvertAltAzToRADec(west, J2000);
            Assert.Equal(12.697374558, back.RightAscension, 4);
            Assert.Equal(20, back.Declination, 4);

            // Far west, where local sidereal time is below zero hours, a star 4 h east of the
            // meridian still converts back into 0-24 h.
            var west170 = new SkyCoordConverter(52, -170);
            var when = J2000.AddHours(6);
            var east = west170.ConvertRADecToAltAz(new RADecPosition(17.38, 20), when);
            Assert.Equal(17.38, west170.ConvertAltAzToRADec(east, when).RightAscension, 4);
        }

        [Fact]
        public void FourierTransformGivesTheHalfSpectrumOfEachRow()
        {
            // DC 3 plus a cosine of amplitude 4 at 2 cycles per 16 samples.
            var row = Enumerable.Range(0, 16).Select(i => 3 + 4 * Math.Cos(2 * Math.PI * 2 * i / 16)).ToArray();
            var spectrum = FourierUtil.Transform(new List<double[]> { row }).Single();
            Assert.Equal(8, spectrum.Length);
            Assert.Equal(3, spectrum[0], 6);
            Assert.Equal(2, spectrum[2], 6);
            Assert.True(spectrum.Where((v, i) => i != 0 && i != 2).All(v => v < 1e-9));
        }
    }
}
