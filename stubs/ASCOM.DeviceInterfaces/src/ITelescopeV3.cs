// Stands in for ASCOM.DeviceInterface.ITelescopeV3 (ASCOM.DeviceInterfaces.dll): the members of the
// telescope interface that the mount proxy (023) uses. Angles in degrees, RA in hours, rates in
// degrees per second (RightAscensionRate: seconds of RA per sidereal second).
namespace ASCOM.DeviceInterface
{
    public interface ITelescopeV3
    {
        bool Connected { get; set; }
        string Name { get; }
        string Description { get; }
        string DriverInfo { get; }
        string DriverVersion { get; }
        void SetupDialog();

        AlignmentModes AlignmentMode { get; }
        EquatorialCoordinateType EquatorialSystem { get; }
        double FocalLength { get; }
        double SiteElevation { get; set; }
        double SiteLatitude { get; set; }
        double SiteLongitude { get; set; }
        double SiderealTime { get; }

        double RightAscension { get; }
        double Declination { get; }
        double Altitude { get; }
        double Azimuth { get; }
        /// <summary>
        /// ASCOM's ITelescopeV3 also has a setter for SideOfPier, which asks a German mount to
        /// flip; this stub declares only the getter.
        /// </summary>
        PierSide SideOfPier { get; }

        bool CanSetTracking { get; }
        bool Tracking { get; set; }
        DriveRates TrackingRate { get; set; }
        ITrackingRates TrackingRates { get; }
        double RightAscensionRate { get; set; }

        bool CanPark { get; }
        bool AtPark { get; }
        void Park();
        void Unpark();

        bool CanSlew { get; }
        bool CanSlewAsync { get; }
        bool CanSlewAltAz { get; }
        bool CanSlewAltAzAsync { get; }
        bool Slewing { get; }
        void SlewToCoordinatesAsync(double rightAscension, double declination);
        void SlewToAltAzAsync(double azimuth, double altitude);
        void AbortSlew();

        bool CanSyncAltAz { get; }
        void SyncToCoordinates(double rightAscension, double declination);
        void SyncToAltAz(double azimuth, double altitude);

        bool CanMoveAxis(TelescopeAxes axis);
        IAxisRates AxisRates(TelescopeAxes axis);
        void MoveAxis(TelescopeAxes axis, double rate);

        bool CanPulseGuide { get; }
        double GuideRateRightAscension { get; set; }
        double GuideRateDeclination { get; set; }
        void PulseGuide(GuideDirections direction, int duration);
    }
}
