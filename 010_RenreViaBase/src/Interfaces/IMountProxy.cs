/*
 * Disposable mount wrapper: pointing in RA/Dec and Alt/Az, park, slew, sync, axis moves, tracking
 * and pulse guiding, with Can... properties telling which of these the mount offers, plus epoch
 * conversion, sidereal time and site data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RenreVia.Base.Interfaces
{
    public interface IMountProxy : IDisposable
    {
        void Stop();
        double Altitude { get; }
        double Azimuth { get; }
        double Dec { get; }
        double RA { get; }
        bool Parked { get; set; }
        void Unpark();
        void Park();
        bool Slewing { get; }
        SideOfPier SideOfPier { get; }
        IEnumerable<double> GetSlewRates();
        void MoveAxis(int iAxis, double rate);
        TrackingRate Tracking { get; set; }
        void Configure(IWin32Window parent);
        bool CanConfigure { get; }
        bool CanReportPointing { get; }
        bool CanMoveAxis { get; }
        bool CanSlewToAltAz { get; }
        bool CanSlewToRaDec { get; }
        bool CanParkUnpark { get; }
        /// <summary>
        /// IsJNow tells whether coordinates are JNow; J2000ToJNow and JNowToJ2000 convert between
        /// epochs, returning both values as a tuple.
        /// </summary>
        bool IsJNow { get; }
        bool CanPulseGuide { get; }
        bool IsEQ { get; }
        bool IsAltAz { get; }
        bool CanSetTracking { get; }
        /// <summary>
        /// Longitude, Latitude and FocalLengthMM are nullable, so callers must handle a missing
        /// value.
        /// </summary>
        double? Longitude { get; }
        double? Latitude { get; }
        void SyncTo(double actualPositionRightAscension, double actualPositionDeclination);
        void SlewToAltAz(double alt, double az);
        void SlewTo(double targetPositionRightAscension, double targetPositionDeclination);
        (double ra, double dec) J2000ToJNow(double ra, double dec);
        (double ra, double dec) JNowToJ2000(double ra, double dec);
        void PulseGuide(GuideDirection direction, int durationMs);
        /// <summary>
        /// Holds separate rates for the two axes as a PointF.
        /// </summary>
        PointF PulseGuideRate { get; }
        void EnsureConnected();
        object AscomMount { get; }
        double SiderealTime { get; }
        double? FocalLengthMM { get; }
        bool CanReportLocation { get; }
    }
}
