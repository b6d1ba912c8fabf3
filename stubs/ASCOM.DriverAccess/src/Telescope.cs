// Stands in for ASCOM.DriverAccess.Telescope (ASCOM.DriverAccess.dll): a simulated German
// equatorial mount. Its position (apparent RA/Dec) moves with time: the sky drifts past it when it
// does not track (or tracks at another rate than sidereal), and MoveAxis, PulseGuide and slews
// move it; Altitude/Azimuth follow from the site and the clock. No hardware, no COM.
using System;
using System.Diagnostics;
using ASCOM.DeviceInterface;
using AstroTransform = ASCOM.Astrometry.Transform.Transform;

namespace ASCOM.DriverAccess
{
    public class Telescope : ITelescopeV3, IDisposable
    {
        private const double SiderealArcsecPerSecond = 15.041067;
        private const double MaxAxisRate = 6.0;   // deg/s, for MoveAxis and slews
        private const double SlewArrival = 1e-4;  // deg

        private readonly object _lock = new object();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private double _lastSeconds;

        private bool _connected;
        private double _ra;      // hours, apparent
        private double _dec;     // degrees
        private bool _tracking;
        private DriveRates _trackingRate = DriveRates.driveSidereal;
        private double _raRateOffset;
        private bool _atPark;
        private readonly double[] _axisRate = new double[2];
        private readonly double[] _pulseRate = new double[2];
        private readonly double[] _pulseUntil = new double[2];
        private bool _slewing;
        private double _targetRa;
        private double _targetDec;

        public Telescope(string progId)
        {
            DriverCheck.Registered("Telescope", progId);
            // Starts pointing at the meridian, on the celestial equator.
            _ra = SiderealTimeNow();
            _dec = 0;
        }

        /// <summary>
        /// Only sets a flag and never fails, where ASCOM's DriverAccess.Telescope passes the change
        /// to its driver.
        /// </summary>
        public bool Connected
        {
            get => _connected;
            set => _connected = value;
        }

        public string Name => "Telescope Simulator";
        public string Description => "Simulated German equatorial mount (ASCOM stand-in)";
        public string DriverInfo => "RenreVia ASCOM stand-in telescope simulator";
        public string DriverVersion => "1.0";

        public void SetupDialog()
        {
            // The simulated mount has nothing to set up.
        }

        public AlignmentModes AlignmentMode => AlignmentModes.algGermanPolar;
        public EquatorialCoordinateType EquatorialSystem => EquatorialCoordinateType.equTopocentric;
        public double FocalLength => 1.0;
        public double SiteElevation { get; set; } = 50;
        public double SiteLatitude { get; set; } = 51.5;
        public double SiteLongitude { get; set; } = 0.0;

        /// <summary>
        /// Gives local mean sidereal time, where ASCOM defines SiderealTime as local apparent
        /// sidereal time; the two differ by the equation of the equinoxes, about a second at most.
        /// </summary>
        public double SiderealTime
        {
            get
            {
                Check(nameof(SiderealTime));
                return SiderealTimeNow();
            }
        }

        public double RightAscension
        {
            get
            {
                lock (_lock)
                {
                    Advance(nameof(RightAscension));
                    return _ra;
                }
            }
        }

        public double Declination
        {
            get
            {
                lock (_lock)
                {
                    Advance(nameof(Declination));
                    return _dec;
                }
            }
        }

        public double Altitude => Horizon(nameof(Altitude)).ElevationTopocentric;
        public double Azimuth => Horizon(nameof(Azimuth)).AzimuthTopocentric;

        /// <summary>
        /// Chosen from the hour angle alone, so it flips exactly as the pointing crosses the
        /// meridian, and it cannot be set. An ASCOM mount reports the side it is really on, which
        /// near the meridian can be either, and may let SideOfPier be set to request a flip.
        /// </summary>
        public PierSide SideOfPier
        {
            get
            {
                // Looking west (hour angle 0..12 h) the mount is on the east side of the pier.
                var hourAngle = ((SiderealTimeNow() - RightAscension) % 24 + 24) % 24;
                return hourAngle < 12 ? PierSide.pierEast : PierSide.pierWest;
            }
        }

        public bool CanSetTracking => true;

        public bool Tracking
        {
            get
            {
                lock (_lock)
                {
                    Advance(nameof(Tracking));
                    return _tracking;
                }
            }
            set
            {
                lock (_lock)
                {
                    Advance(nameof(Tracking));
                    _tracking = value;
                }
            }
        }

        public DriveRates TrackingRate
        {
            get
            {
                Check(nameof(TrackingRate));
                return _trackingRate;
            }
            set
            {
                lock (_lock)
                {
                    Advance(nameof(TrackingRate));
                    _trackingRate = value;
                }
            }
        }

        public ITrackingRates TrackingRates => new SimulatedTrackingRates();

        public double RightAscensionRate
        {
            get
            {
                Check(nameof(RightAscensionRate));
                return _raRateOffset;
            }
            set
            {
                lock (_lock)
                {
                    Advance(nameof(RightAscensionRate));
                    _raRateOffset = value;
                }
            }
        }

        public bool CanPark => true;

        public bool AtPark
        {
            get
            {
                Check(nameof(AtPark));
                return _atPark;
            }
        }

        /// <summary>
        /// Jumps the declination to the pole at once and leaves RA where it is, where a real mount
        /// takes time to reach its park position.
        /// </summary>
        public void Park()
        {
            lock (_lock)
            {
                Advance(nameof(Park));
                StopMoving();
                _tracking = false;
                // Parks pointing at the visible celestial pole.
                _dec = SiteLatitude >= 0 ? 90 : -90;
                _atPark = true;
            }
        }

        public void Unpark()
        {
            Check(nameof(Unpark));
            _atPark = false;
        }

        public bool CanSlew => true;
        public bool CanSlewAsync => true;
        public bool CanSlewAltAz => true;
        public bool CanSlewAltAzAsync => true;

        public bool Slewing
        {
            get
            {
                lock (_lock)
                {
                    Advance(nameof(Slewing));
                    return _slewing || _axisRate[0] != 0 || _axisRate[1] != 0;
                }
            }
        }

        public void SlewToCoordinatesAsync(double rightAscension, double declination)
        {
            if (rightAscension < 0 || rightAscension >= 24 || declination < -90 || declination > 90)
                throw new InvalidValueException($"Cannot slew to RA {rightAscension}, Dec {declination}");
            lock (_lock)
            {
                Advance(nameof(SlewToCoordinatesAsync));
                NotParked();
                _targetRa = rightAscension;
                _targetDec = declination;
                _slewing = true;
            }
        }

        /// <summary>
        /// Converts the horizon position to RA/Dec once, at the call, and then slews to those fixed
        /// coordinates. The mount therefore arrives at an RA/Dec that has by then turned away from
        /// the requested azimuth and altitude, whereas an ASCOM alt-az slew ends at the given
        /// horizon position.
        /// </summary>
        public void SlewToAltAzAsync(double azimuth, double altitude)
        {
            var t = NewTransform();
            t.SetAzimuthElevation(azimuth, altitude);
            SlewToCoordinatesAsync(t.RAApparent, t.DECApparent);
        }

        public void AbortSlew()
        {
            lock (_lock)
            {
                Advance(nameof(AbortSlew));
                StopMoving();
            }
        }

        public bool CanSyncAltAz => true;

        public void SyncToCoordinates(double rightAscension, double declination)
        {
            lock (_lock)
            {
                Advance(nameof(SyncToCoordinates));
                NotParked();
                _ra = ((rightAscension % 24) + 24) % 24;
                _dec = Math.Max(-90, Math.Min(90, declination));
            }
        }

        public void SyncToAltAz(double azimuth, double altitude)
        {
            var t = NewTransform();
            t.SetAzimuthElevation(azimuth, altitude);
            SyncToCoordinates(t.RAApparent, t.DECApparent);
        }

        public bool CanMoveAxis(TelescopeAxes axis) => axis != TelescopeAxes.axisTertiary;

        public IAxisRates AxisRates(TelescopeAxes axis)
        {
            return axis == TelescopeAxes.axisTertiary
                ? new SimulatedAxisRates()
                : new SimulatedAxisRates(new SimulatedRate(0, MaxAxisRate));
        }

        /// <summary>Moves an axis at rate degrees per second (primary: RA, east positive; secondary: Dec, north positive) until called with 0.</summary>
        public void MoveAxis(TelescopeAxes axis, double rate)
        {
            if (!CanMoveAxis(axis) || Math.Abs(rate) > MaxAxisRate)
                throw new InvalidValueException($"Cannot move {axis} at {rate} deg/s");
            lock (_lock)
            {
                Advance(nameof(MoveAxis));
                if (rate != 0) NotParked();
                _slewing = false;
                _axisRate[(int)axis] = rate;
            }
        }

        public bool CanPulseGuide => true;
        public double GuideRateRightAscension { get; set; } = 0.5 * SiderealArcsecPerSecond / 3600;
        public double GuideRateDeclination { get; set; } = 0.5 * SiderealArcsecPerSecond / 3600;

        public void PulseGuide(GuideDirections direction, int duration)
        {
            lock (_lock)
            {
                Advance(nameof(PulseGuide));
                NotParked();
                var axis = direction == GuideDirections.guideNorth || direction == GuideDirections.guideSouth ? 1 : 0;
                var positive = direction == GuideDirections.guideNorth || direction == GuideDirections.guideEast;
                var rate = axis == 0 ? GuideRateRightAscension : GuideRateDeclination;
                _pulseRate[axis] = positive ? rate : -rate;
                _pulseUntil[axis] = _lastSeconds + duration / 1000.0;
            }
        }

        public void Dispose()
        {
            _connected = false;
        }

        private void Check(string member) => DriverCheck.Connected(_connected, member);

        private void NotParked()
        {
            if (_atPark)
                throw new DriverException("The mount is parked");
        }

        private void StopMoving()
        {
            _slewing = false;
            _axisRate[0] = _axisRate[1] = 0;
            _pulseUntil[0] = _pulseUntil[1] = 0;
        }

        /// <summary>Brings the position up to the present. Call with _lock held.</summary>
        private void Advance(string member)
        {
            Check(member);
            var now = _clock.Elapsed.TotalSeconds;
            var dt = now - _lastSeconds;

            // The sky turns at the sidereal rate; a mount that tracks turns with it at its drive
            // rate, and RightAscensionRate (seconds of RA per second) adds to that.
            var turn = !_tracking ? 0 : DriveRateArcsecPerSecond(_trackingRate);
            var raHours = (SiderealArcsecPerSecond - turn) / 15.0 * dt / 3600.0;
            if (_tracking) raHours += _raRateOffset * dt / 3600.0;

            var raDegrees = _axisRate[0] * dt;
            var decDegrees = _axisRate[1] * dt;
            raDegrees += _pulseRate[0] * Math.Max(0, Math.Min(now, _pulseUntil[0]) - _lastSeconds);
            decDegrees += _pulseRate[1] * Math.Max(0, Math.Min(now, _pulseUntil[1]) - _lastSeconds);

            _ra += raHours + raDegrees / 15.0;
            _dec += decDegrees;

            if (_slewing)
            {
                var raError = ((_targetRa - _ra) % 24 + 36) % 24 - 12;  // hours, shortest way
                var step = MaxAxisRate * dt;
                _ra += Math.Sign(raError) * Math.Min(Math.Abs(raError), step / 15.0);
                _dec += Math.Sign(_targetDec - _dec) * Math.Min(Math.Abs(_targetDec - _dec), step);
                if (Math.Abs(raError) * 15 <= step + SlewArrival && Math.Abs(_targetDec - _dec) <= SlewArrival)
                    _slewing = false;
            }

            _ra = (_ra % 24 + 24) % 24;
            _dec = Math.Max(-90, Math.Min(90, _dec));
            _lastSeconds = now;
        }

        private static double DriveRateArcsecPerSecond(DriveRates rate)
        {
            switch (rate)
            {
                case DriveRates.driveLunar: return 14.685;
                case DriveRates.driveSolar: return 15.0;
                case DriveRates.driveKing: return 15.0369;
                default: return SiderealArcsecPerSecond;
            }
        }

        private AstroTransform Horizon(string member)
        {
            var t = NewTransform();
            lock (_lock)
            {
                Advance(member);
                t.SetApparent(_ra, _dec);
            }
            return t;
        }

        private AstroTransform NewTransform()
        {
            return new AstroTransform {SiteLatitude = SiteLatitude, SiteLongitude = SiteLongitude, SiteElevation = SiteElevation};
        }

        /// <summary>Local mean sidereal time in hours (Meeus 12.4).</summary>
        private double SiderealTimeNow()
        {
            var jd = 2440587.5 + (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalDays;
            var t = (jd - 2451545.0) / 36525.0;
            var gmst = 280.46061837 + 360.98564736629 * (jd - 2451545.0) + 0.000387933 * t * t - t * t * t / 38710000.0;
            return ((gmst + SiteLongitude) / 15.0 % 24 + 24) % 24;
        }
    }
}
