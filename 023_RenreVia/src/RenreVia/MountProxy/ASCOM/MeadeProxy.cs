/*
 * Forwards ASCOM ITelescopeV3 calls to the wrapped driver, except AxisRates, which answers every
 * axis with a new MeadeAxisRates without asking the driver. Clients that choose MoveAxis rates
 * from AxisRates therefore see that fixed range, while MoveAxis itself still goes to the driver,
 * which decides whether a rate is accepted. The proxy holds no state beyond the driver reference,
 * so every read reflects the driver's current answer. Dispose releases the driver only when the
 * driver implements IDisposable.
 */
using System;
using ASCOM.DeviceInterface;

namespace RenreVia.MountProxy.ASCOM
{
    /// <summary>
    /// Wraps a Meade mount's driver, whose AxisRates do not let MoveAxis work, and reports the one
    /// range of MeadeAxisRates instead. Every other member goes straight to the driver.
    /// </summary>
    class MeadeProxy : ITelescopeV3, IDisposable
    {
        /// <summary>
        /// This is not null-checked: a null driver passes the constructor and fails with
        /// NullReferenceException on the first forwarded call.
        /// </summary>
        private readonly ITelescopeV3 _mount;

        public MeadeProxy(ITelescopeV3 mount)
        {
            _mount = mount;
        }

        /// <summary>
        /// The axis argument is ignored, so the primary, secondary and tertiary axes all report the
        /// same range, and each call returns a fresh object.
        /// </summary>
        public IAxisRates AxisRates(TelescopeAxes axis) => new MeadeAxisRates();

        /// <summary>
        /// The as-cast gives null for a driver without IDisposable, and ?. then skips the call.
        /// </summary>
        public void Dispose() => (_mount as IDisposable)?.Dispose();

        /// <summary>
        /// Setting Connected goes straight to the driver; the proxy keeps no connection flag of its
        /// own.
        /// </summary>
        public bool Connected { get => _mount.Connected; set => _mount.Connected = value; }
        public string Name => _mount.Name;
        public string Description => _mount.Description;
        public string DriverInfo => _mount.DriverInfo;
        public string DriverVersion => _mount.DriverVersion;
        public void SetupDialog() => _mount.SetupDialog();

        public AlignmentModes AlignmentMode => _mount.AlignmentMode;
        public EquatorialCoordinateType EquatorialSystem => _mount.EquatorialSystem;
        public double FocalLength => _mount.FocalLength;
        public double SiteElevation { get => _mount.SiteElevation; set => _mount.SiteElevation = value; }
        public double SiteLatitude { get => _mount.SiteLatitude; set => _mount.SiteLatitude = value; }
        public double SiteLongitude { get => _mount.SiteLongitude; set => _mount.SiteLongitude = value; }
        public double SiderealTime => _mount.SiderealTime;

        public double RightAscension => _mount.RightAscension;
        public double Declination => _mount.Declination;
        public double Altitude => _mount.Altitude;
        public double Azimuth => _mount.Azimuth;
        public PierSide SideOfPier => _mount.SideOfPier;

        public bool CanSetTracking => _mount.CanSetTracking;
        public bool Tracking { get => _mount.Tracking; set => _mount.Tracking = value; }
        public DriveRates TrackingRate { get => _mount.TrackingRate; set => _mount.TrackingRate = value; }
        public ITrackingRates TrackingRates => _mount.TrackingRates;
        public double RightAscensionRate { get => _mount.RightAscensionRate; set => _mount.RightAscensionRate = value; }

        public bool CanPark => _mount.CanPark;
        public bool AtPark => _mount.AtPark;
        public void Park() => _mount.Park();
        public void Unpark() => _mount.Unpark();

        public bool CanSlew => _mount.CanSlew;
        public bool CanSlewAsync => _mount.CanSlewAsync;
        public bool CanSlewAltAz => _mount.CanSlewAltAz;
        public bool CanSlewAltAzAsync => _mount.CanSlewAltAzAsync;
        public bool Slewing => _mount.Slewing;
        public void SlewToCoordinatesAsync(double rightAscension, double declination) => _mount.SlewToCoordinatesAsync(rightAscension, declination);
        public void SlewToAltAzAsync(double azimuth, double altitude) => _mount.SlewToAltAzAsync(azimuth, altitude);
        public void AbortSlew() => _mount.AbortSlew();

        public bool CanSyncAltAz => _mount.CanSyncAltAz;
        public void SyncToCoordinates(double rightAscension, double declination) => _mount.SyncToCoordinates(rightAscension, declination);
        public void SyncToAltAz(double azimuth, double altitude) => _mount.SyncToAltAz(azimuth, altitude);

        /// <summary>
        /// CanMoveAxis and MoveAxis still come from the driver; only the advertised rates are
        /// replaced, so a rate picked from MeadeAxisRates is passed to the driver's MoveAxis
        /// unchanged.
        /// </summary>
        public bool CanMoveAxis(TelescopeAxes axis) => _mount.CanMoveAxis(axis);
        public void MoveAxis(TelescopeAxes axis, double rate) => _mount.MoveAxis(axis, rate);

        public bool CanPulseGuide => _mount.CanPulseGuide;
        public double GuideRateRightAscension { get => _mount.GuideRateRightAscension; set => _mount.GuideRateRightAscension = value; }
        public double GuideRateDeclination { get => _mount.GuideRateDeclination; set => _mount.GuideRateDeclination = value; }
        /// <summary>
        /// The duration is in milliseconds, as the ASCOM interface defines it, and is passed on
        /// unchanged.
        /// </summary>
        public void PulseGuide(GuideDirections direction, int duration) => _mount.PulseGuide(direction, duration);
    }
}
