/*
 * Wraps an ASCOM telescope driver behind IMountProxy and connects lazily: members reach the driver
 * through ConnectedMount, which runs TryConnect first. On the first connection the driver may be
 * swapped for a MeadeProxy when its name or description mentions Meade. Slew rates arrive as
 * multiples of sidereal rate, are divided by SiderealRateSecondsPerDegree into degrees per second,
 * and are snapped into the axis rate ranges cached by GetSlewRates. MoveAxis saves tracking state
 * on each non-zero move and restores it on a zero move or in Stop. Tracking rates map to ASCOM
 * DriveRates, or to RightAscensionRate offsets when the device name contains EQMOD. Dispose
 * disconnects and drops the driver, after which members that go through ConnectedMount throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ASCOM.DeviceInterface;
using ASCOM.Utilities;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using RenreVia.MountProxy.ASCOM;
using Transform = ASCOM.Astrometry.Transform.Transform;

namespace RenreVia.MountProxy.ASCOM
{
    class MountWrapper : IMountProxy
    {
        /// <summary>
        /// Dividing a multiple of sidereal rate by this gives degrees per second: 1x gives
        /// 1/239.3447 ≈ 0.004178 deg/s, and a rate equal to this constant gives exactly 1 deg/s.
        /// </summary>
        private const double SiderealRateSecondsPerDegree = 239.3447;
        /// <summary>
        /// Replaced by a MeadeProxy on the first connection when the driver looks like a Meade, and
        /// set to null by Dispose.
        /// </summary>
        private ITelescopeV3 _mount;
        /// <summary>
        /// Both fields are captured by every non-zero MoveAxis and are read back by Stop and by a
        /// zero-rate MoveAxis.
        /// </summary>
        private bool _wasTracking;
        private DriveRates _trackingRate;

        /// <summary>
        /// Only creates the driver from its ProgID; no connection is attempted until a member goes
        /// through ConnectedMount.
        /// </summary>
        internal MountWrapper(string deviceName, string progId)
        {
            Logger.LogStart(LogLevel.Info);
            DeviceName = deviceName;
            Logger.Info(
                $"Creating ASCOM Telescope mount of type {progId} ('{deviceName}')");
            _mount = new global::ASCOM.DriverAccess.Telescope(progId);
            Logger.LogEnd(LogLevel.Info);
        }

        /// <summary>
        /// _hasConnected makes the first-connection info gathering run once per instance;
        /// _isConnected lets TryConnect return at once and is cleared by Dispose and Configure so
        /// that the next access reconnects.
        /// </summary>
        private bool _hasConnected;
        private bool _isConnected;

        private void TryConnect()
        {
            if (_mount == null)
                throw new InvalidOperationException("No mount to connect.");
            if (_isConnected) return;

            if (!_mount.Connected)
                _mount.Connected = true;

            // The delegate sleeps 250 ms before each check, so the driver is polled about every
            // quarter second for up to about 5 seconds.
            SpinWait.SpinUntil(() =>
            {
                Thread.Sleep(250);
                return _mount.Connected;
            }, 5000);

            // A mount that still reports disconnected is only warned about; the wrapper carries on
            // and marks itself connected below.
            if (!_mount.Connected)
                Logger.Warn("Mount claims not to be connected after waiting at least 5 seconds. Cross fingers time...");

            if (!_hasConnected)
            {
                try
                {

                    // If any of these reads throws, the Meade check is skipped and the original
                    // driver is kept.
                    var name = _mount.Name;
                    var driverInfo = _mount.DriverInfo;
                    var description = _mount.Description;
                    var driverVersion = _mount.DriverVersion;
                    Logger.Info(
                        $"The mount claims to be {name}, {driverInfo}, {description}, {driverVersion}");

                    // Both strings are lowercased, so the match ignores case; a match wraps the
                    // current driver, and every later call goes through the proxy.
                    if (name.ToLower().Contains("meade") || description.ToLower().Contains("meade"))
                    {
                        Logger.Info("Using a MeadeProxy to try to get working MoveAxis on this mount");
                        _mount = new MeadeProxy(_mount);
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Trying to get more info from ASCOM mount and it threw. Sigh...");
                }

                // Set even when the info query threw, so the query and the Meade check are not
                // retried on a later connection.
                _hasConnected = true;

                try
                {
                    Logger.Info($"The mount reports an alignment mode of {_mount.AlignmentMode}");
                }
                catch (Exception e)
                {
                    //Just log and carry on - this is concerning...
                    Logger.Warn(e, "Error trying to get ASCOM basic information. This does NOT bode well...");
                }
            }

            // Set regardless of the driver's Connected value, so later accesses skip the
            // connection wait.
            _isConnected = true;
        }
        public void Dispose()
        {
            // Errors during disconnect or disposal are logged and swallowed, and the reference is
            // dropped either way, so a later TryConnect throws InvalidOperationException.
            if (_mount != null)
            {
                try
                {
                    _mount.Connected = false;
                    _isConnected = false;
                    (_mount as IDisposable)?.Dispose();
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Disposing of MountWrapper");
                }

                _mount = null;
            }
        }
        public string DeviceName { get; }

        /// <summary>
        /// The driver is disconnected before its setup dialog opens, and clearing _isConnected
        /// makes the next ConnectedMount access reconnect with the new settings.
        /// </summary>
        public void Configure(System.Windows.Forms.IWin32Window parentWindow)
        {
            _mount.Connected = false;
            _isConnected = false;
            _mount.SetupDialog();
        }

        public void Stop()
        {
            // Restores the tracking state and rate saved by the last non-zero MoveAxis, only when
            // that move found tracking on. Before any such move, nothing is restored.
            ConnectedMount.AbortSlew();
            if (_wasTracking)
            {
                ConnectedMount.Tracking = _wasTracking;
                ConnectedMount.TrackingRate = _trackingRate;
            }
        }

        public bool CanSetTracking => ConnectedMount.CanSetTracking;


        /// <summary>
        /// Reading ConnectedMount runs TryConnect, so this forces a connection attempt; after
        /// Dispose it throws from TryConnect.
        /// </summary>
        public void EnsureConnected()
        {
            if (ConnectedMount == null)
                throw new InvalidOperationException("Mount failed to connect");
        }



        public double Altitude => ConnectedMount.Altitude;

        public double Azimuth => ConnectedMount.Azimuth;

        public double Dec => ConnectedMount.Declination;

        public double RA => ConnectedMount.RightAscension;

        public bool Parked
        {
            get => ConnectedMount.AtPark;
            // Park and Unpark are only called when AtPark differs from the requested value, so
            // setting the current state does nothing.
            set
            {
                if (value && !ConnectedMount.AtPark)
                    ConnectedMount.Park();
                if (!value && ConnectedMount.AtPark)
                    ConnectedMount.Unpark();
            }
        }
        public bool CanParkUnpark => ConnectedMount.CanPark;

        public void Unpark()
        {
            ConnectedMount.Unpark();
        }

        public void Park()
        {
            ConnectedMount.Park();
        }

        public bool Slewing => ConnectedMount.Slewing;

        public SideOfPier SideOfPier
        {
            get
            {
                try
                {
                    // pierEast maps to EastSideLookingWest and pierWest to WestSideLookingEast;
                    // pierUnknown, other values and any exception give Unknown.
                    switch (ConnectedMount.SideOfPier)
                    {
                        case PierSide.pierEast:
                            return SideOfPier.EastSideLookingWest;
                        case PierSide.pierWest:
                            return SideOfPier.WestSideLookingEast;
                        default:
                            return SideOfPier.Unknown;
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Error from asking the mount for its side of pier");
                    return SideOfPier.Unknown;
                }
            }
        }

        /// <summary>
        /// Both are derived from slew capabilities alone, so a mount that can slew both ways
        /// reports true for IsEQ and IsAltAz.
        /// </summary>
        public bool IsEQ => ConnectedMount.CanSlew || ConnectedMount.CanSlewAsync;

        public bool IsAltAz => ConnectedMount.CanSlewAltAz || ConnectedMount.CanSlewAltAzAsync;

        // SlewTo and SlewToAltAz slew asynchronously, so these ask for the async slews.
        public bool CanSlewToRaDec => ConnectedMount.CanSlewAsync;

        public bool CanSlewToAltAz => ConnectedMount.CanSlewAltAzAsync;

        /// <summary>
        /// Candidate rates are multiples of sidereal rate. The range lists for both axes are read
        /// and cached in _axis0 and _axis1 before returning, but the IsAllowed filter runs lazily
        /// when the result is enumerated.
        /// </summary>
        public IEnumerable<double> GetSlewRates()
        {
            var wellKnownRates = new[]
            {
                1d,  // 1x sidereal/guide speed
                4d,
                16d,
                60d,
                120d,
                SiderealRateSecondsPerDegree ,
                480d,
                720d,
                960d,
                1920d,
                4800d,
                9600d,
                12000d
            };

            _axis0 = GetSlewRates(0);
            _axis1 = GetSlewRates(1);

            // A range whose minimum equals its maximum is a fixed rate; these are converted to
            // sidereal multiples, added to the candidates, and make _hasFixedRates true, which
            // turns off the MoveAxis adjustment.
            var allowedRates = _axis0
                .Concat(_axis1)
                .Where(x => x.Item1 == x.Item2)
                .Select(x => x.Item1).Distinct().Select(x => x * SiderealRateSecondsPerDegree).ToList();
            _hasFixedRates = allowedRates.Any();

            var testingRates = wellKnownRates.Concat(allowedRates).Distinct().OrderBy(x => x)
                .ToList();

            Logger.Info(
                $"Testing slew rates for availability : {string.Join(", ", testingRates)}");

            // A candidate must fit a range on both axes. For example, a single range of 0.5 to 4
            // deg/s covers 119.67x to 957.38x, so 120, 239.3447, 480 and 720 pass and 960 does
            // not.
            return testingRates.Where(x => IsAllowed(x, _axis0, 0)
                                           && IsAllowed(x, _axis1, 1));
        }

        /// <summary>
        /// d is a sidereal multiple converted to degrees per second, and range bounds are
        /// inclusive; with an empty range list no rate is allowed.
        /// </summary>
        private static bool IsAllowed(double d, Tuple<double, double>[] axisRates, int i)
        {
            if (axisRates.Any(x => x.Item1 <= d / SiderealRateSecondsPerDegree && x.Item2 >= d / SiderealRateSecondsPerDegree))
            return
                true;

            Logger.Info(
                $"Slew rate of {d} is not allowed for axis {i}");
            return false;
        }

        /// <summary>
        /// Any failure while reading rates gives an empty list, so that axis then allows no
        /// candidate rate and SanitizeRate passes requested rates through unchanged.
        /// </summary>
        private Tuple<double, double>[] GetSlewRates(int axis)
        {

            try
            {
                return GetSlewRatesViaIndexing(axis);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Couldn't get slew rates via indexing");
                return new Tuple<double, double>[0];
            }
        }

        private Tuple<double, double>[] GetSlewRatesViaIndexing(int axis)
        {
            var axisRates = ConnectedMount.AxisRates((TelescopeAxes)axis);
            var rateCount = axisRates.Count;
            Logger.Info($"Axis {axis} has {rateCount} slew rates.");
            var slewRates = new List<Tuple<double, double>>();
            if (rateCount > 0)
            {
                // If reading index 0 succeeds, offset is 0 and items 0 to count-1 are read; if it
                // throws, offset is 1 and items 1 to count are read, which suits collections
                // indexed from 1.
                var oneBased = false;
                try
                {
                    var _ = axisRates[0];
                    oneBased = true;
                }
                catch (Exception)
                {
                }

                var offset = oneBased ? 0 : 1;
                for (var i = 0; i < rateCount; i++)
                {
                    var rate = axisRates[i + offset];
                    slewRates.Add(Tuple.Create(rate.Minimum, rate.Maximum));
                }
                
            }

            Logger.Info($"Slew rates are : {string.Join(", ", slewRates.Select(x => $"{x.Item1}-{x.Item2}"))}");
            return slewRates.ToArray();
        }

        /// <summary>
        /// Both stay null until GetSlewRates runs; SanitizeRate fills them on first use.
        /// </summary>
        private Tuple<double, double>[] _axis0;
        private Tuple<double, double>[] _axis1;
        /// <summary>
        /// Saved with the tracking state and written back instead of TrackingRate for EQMOD devices
        /// when a move stops.
        /// </summary>
        private double _raRate;
        private bool _hasFixedRates;

        /// <summary>
        /// rate is a multiple of sidereal rate. Each non-zero call overwrites the saved tracking
        /// state with the current one, so the state restored later is whatever was in effect at the
        /// last non-zero move.
        /// </summary>
        public void MoveAxis(int iAxis, double rate)
        {
            int rateFudge = 0;
            if (rate != 0)
            {
                _wasTracking = ConnectedMount.Tracking;
                _trackingRate = ConnectedMount.TrackingRate;
                _raRate = ConnectedMount.RightAscensionRate; ;
                // When tracking, on the primary axis, below 16x and with no fixed rates, 1 is
                // added before conversion: rate 4 sends (4+1)/239.3447 ≈ 0.02089 deg/s, and rate
                // -4 sends -3/239.3447 ≈ -0.01253 deg/s.
                if (_wasTracking && iAxis == 0 && Math.Abs(rate) < 16 && !_hasFixedRates) rateFudge = 1;
            }


            double degreesPerSecond = (rate + rateFudge) / SiderealRateSecondsPerDegree;

            // A zero rate always reaches the mount as 0, because SanitizeRate multiplies its
            // result by Math.Sign(0), which is 0.
            ConnectedMount.MoveAxis((TelescopeAxes)iAxis, SanitizeRate(iAxis, degreesPerSecond));

            // _wasTracking is not cleared here, so a later Stop restores tracking again.
            if (rate == 0 && _wasTracking)
            {
                ConnectedMount.Tracking = _wasTracking;
                if (DeviceName.Contains("EQMOD")) ConnectedMount.RightAscensionRate = _raRate;
                else ConnectedMount.TrackingRate = _trackingRate;
            }
        }
        private double SanitizeRate(int iAxis, double targetRate)
        {
            // The first call fills the axis caches; ToList forces the lazy filter so its per-rate
            // logging happens now. Any axis other than 0 uses the axis-1 ranges.
            if (_axis0 == null)
                GetSlewRates().ToList();

            return SanitizeRate(iAxis == 0 ? _axis0 : _axis1, targetRate);
        }

        /// <summary>
        /// Works on magnitude and reapplies the sign. A rate inside any range passes unchanged;
        /// otherwise the nearest range bound is used, and on a tie the first bound found wins. For
        /// example, with ranges 0.01 to 0.5 and 1 to 3, a target of -0.7 has distances 0.69, 0.2,
        /// 0.3 and 2.3, so -0.5 is returned.
        /// </summary>
        private static double SanitizeRate(Tuple<double, double>[] axisRates, double targetRate)
        {
            var sign = Math.Sign(targetRate);
            targetRate = Math.Abs(targetRate);
            foreach (var slewRate in axisRates)
            {
                if (targetRate >= slewRate.Item1 && targetRate <= slewRate.Item2)
                {
                    Logger.Verbose(() => $"Sending valid rate of {targetRate} to the mount.");
                    return targetRate * sign;
                }
            }

            double d;
            d = double.MaxValue;

            // With an empty range list the loop never runs and the target comes back unchanged.
            var best = targetRate;
            foreach (var slewRate in axisRates)
            {
                var current = Math.Abs(slewRate.Item1 - targetRate);
                if (current < d)
                {
                    d = current;
                    best = slewRate.Item1;
                }

                current = Math.Abs(slewRate.Item2 - targetRate);
                if (current < d)
                {
                    d = current;
                    best = slewRate.Item2;
                }
            }

            Logger.Verbose(() =>
                $"Changing rate of {targetRate} to nearest supported rate of {best}");
            return best * sign;

        }

        public TrackingRate Tracking
        {
            get
            {
                // The rate is only read while tracking is on, so Off here means tracking is
                // disabled.
                if (!ConnectedMount.Tracking) return TrackingRate.Off;

                try
                {
                    if (DeviceName.Contains("EQMOD"))
                        return ConvertRate(ConnectedMount.RightAscensionRate);
                    return ConvertRate(ConnectedMount.TrackingRate);
                }
                catch (NotImplementedException)
                {
                    return TrackingRate.Sidereal;
                }
                catch (Exception e)
                {
                    // Also treats exceptions of any type whose name contains
                    // NotImplementedException as sidereal; anything else, including the
                    // ArgumentOutOfRangeException from ConvertRate, propagates.
                    if (e.GetType().Name.Contains("NotImplementedException"))
                        return TrackingRate.Sidereal;
                    throw;
                }
            }
            set
            {
                // Reading Tracking connects and queries the mount, and a value equal to the
                // current one changes nothing.
                if (value == Tracking)
                    return;
                if (value == TrackingRate.Off)
                {
                    ConnectedMount.Tracking = false;
                    return;
                }
                // Tracking is switched on before the rate is written. EQMOD devices receive a
                // RightAscensionRate offset and all others a DriveRates value.
                ConnectedMount.Tracking = true;
                if (DeviceName.Contains("EQMOD")) ConnectedMount.RightAscensionRate = GetRARate(value);
                else ConnectedMount.TrackingRate = ConvertRateBack(value);
            }
        }

        /// <summary>
        /// Only the setter calls this, and it has already returned for Off, so the Off case is not
        /// reached from there. Custom falls through to 0, the same as Sidereal, and reads back as
        /// Sidereal.
        /// </summary>
        private static double GetRARate(TrackingRate value)
        {
            switch (value)
            {
                case TrackingRate.Off:
                    return -15.041067;
                case TrackingRate.Sidereal:
                    return 0;
                case TrackingRate.Lunar:
                    return -0.5296520000000005;
                case TrackingRate.Solar:
                    return -0.041066999999999965;
            }
            return 0;
        }

        /// <summary>
        /// Matches within 0.001 of each known offset; any other offset, including one set outside
        /// this class, maps to Off even while tracking is on.
        /// </summary>
        private static TrackingRate ConvertRate(double raRate)
        {
            if (Math.Abs(raRate - -0.041066999999999965) < 0.001)
                return TrackingRate.Solar;
            if (Math.Abs(raRate - -0.5296520000000005) < 0.001)
                return TrackingRate.Lunar;
            if (Math.Abs(raRate) < 0.001)
                return TrackingRate.Sidereal;
            return TrackingRate.Off;
        }

        /// <summary>
        /// Off and unknown values throw ArgumentOutOfRangeException; Custom is sent to the mount as
        /// driveKing.
        /// </summary>
        private static DriveRates ConvertRateBack(TrackingRate value)
        {
            switch (value)
            {
                case TrackingRate.Off:
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
                case TrackingRate.Sidereal:
                    return DriveRates.driveSidereal;
                case TrackingRate.Lunar:
                    return DriveRates.driveLunar;
                case TrackingRate.Solar:
                    return DriveRates.driveSolar;
                case TrackingRate.Custom:
                    return DriveRates.driveKing;
            }
        }

        /// <summary>
        /// Used for non-EQMOD mounts; driveKing reads back as Custom, and an unlisted value throws.
        /// </summary>
        private static TrackingRate ConvertRate(DriveRates connectedMountTrackingRate)
        {
            switch (connectedMountTrackingRate)
            {
            case DriveRates.driveSidereal:
                return TrackingRate.Sidereal;

            case DriveRates.driveLunar:
                return TrackingRate.Lunar;

            case DriveRates.driveSolar:
                return TrackingRate.Solar;

            case DriveRates.driveKing:
                return TrackingRate.Custom;

            default:
                throw new ArgumentOutOfRangeException(nameof(connectedMountTrackingRate), connectedMountTrackingRate,
                    null);
            }
        }

        /// <summary>
        /// Every access runs TryConnect, so expressions that read several driver properties run it
        /// once per read; after the first connection each run is just a flag check.
        /// </summary>
        ITelescopeV3 ConnectedMount
        {
            get
            {
                TryConnect();
                return _mount;
            }
        }

        public bool CanConfigure => true;
        public bool CanReportPointing => true;

        public bool CanMoveAxis
        {
            get
            {
                try
                {
                    // Only the primary axis is checked, and any exception reports false.
                    return ConnectedMount.CanMoveAxis(TelescopeAxes.axisPrimary);
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Error from asking the mount if it can MoveAxis");
                    return false;
                }
            }
        }

        /// <summary>
        /// These wrap the driver's values without checks, so they are never null; driver exceptions
        /// propagate.
        /// </summary>
        public double? Longitude => ConnectedMount.SiteLongitude;
        public double? Latitude => ConnectedMount.SiteLatitude;

        public bool CanReportLocation
        {
            get
            {
                try
                {
                    // A NaN in either coordinate makes the sum NaN, so one unknown value is enough
                    // to report false.
                    return !double.IsNaN(ConnectedMount.SiteLatitude + ConnectedMount.SiteLongitude);
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Error from asking the mount for its site");
                    return false;
                }
            }
        }

        public double SiderealTime => ConnectedMount.SiderealTime;

        /// <summary>
        /// ASCOM gives the focal length in metres; null when the mount does not know it.
        /// </summary>
        public double? FocalLengthMM
        {
            get
            {
                try
                {
                    var metres = ConnectedMount.FocalLength;
                    // A focal length of 0.8 m gives 800 mm; zero or negative gives null.
                    return metres > 0 ? metres * 1000 : (double?)null;
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Error from asking the mount for its focal length");
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the field directly without connecting, so it may be a MeadeProxy after the first
        /// connection and is null after Dispose.
        /// </summary>
        public object AscomMount => _mount;

        public bool IsJNow
        {
            get
            {
                // Topocentric and local topocentric coordinates count as JNow; every other
                // equatorial system reports false.
                var equatorialSystem = ConnectedMount.EquatorialSystem;
                return equatorialSystem == EquatorialCoordinateType.equTopocentric ||
                       equatorialSystem == EquatorialCoordinateType.equLocalTopocentric;
            }
        }

        public void SyncTo(double actualPositionRightAscension, double actualPositionDeclination)
        {
            // An alt-az mount that supports alt-az sync gets a sync in alt-az: apparent RA/Dec are
            // converted with an ASCOM Transform set up from the mount's site elevation, latitude
            // and longitude.
            if (IsAltAz && ConnectedMount.CanSyncAltAz)
            {
                var t = new Transform()
                {
                    SiteElevation = ConnectedMount.SiteElevation,
                    SiteLatitude = ConnectedMount.SiteLatitude,
                    SiteLongitude = ConnectedMount.SiteLongitude
                };

                Logger.Info($"Performing Alt/Az Sync to {actualPositionRightAscension}, {actualPositionDeclination}");
                Logger.Info($"Site Info: {t.SiteElevation}m, {t.SiteLatitude} (N/S), {t.SiteLongitude} (E/W) ");
                t.SetApparent(actualPositionRightAscension, actualPositionDeclination);
                Logger.Info(
                    $"Resolved to Alt/Az : {t.ElevationTopocentric}, {t.AzimuthTopocentric}");
                try
                {
                    Logger.Info(
                        $"Mount position before SyncToAltAz : {ConnectedMount.Altitude}, {ConnectedMount.Azimuth}");

                    // ASCOM takes azimuth before altitude. The position logged afterwards is read
                    // one second after the sync call.
                    ConnectedMount.SyncToAltAz(t.AzimuthTopocentric, t.ElevationTopocentric);
                    Thread.Sleep(1000);
                    Logger.Info(
                        $"Mount position after SyncToAltAz : {ConnectedMount.Altitude}, {ConnectedMount.Azimuth}");

                    return;
                }
                catch (Exception e)
                {
                    // A failed alt-az sync falls through to the equatorial sync below instead of
                    // propagating.
                    Logger.Warn(e,
                        "Mount claimed it could SyncAltAz, but command failed... Reverting to attempting to Sync to equatorial coordinates. ");
                }
            }
            ConnectedMount.SyncToCoordinates(actualPositionRightAscension, actualPositionDeclination);
        }

        public void SlewTo(double targetPositionRightAscension, double targetPositionDeclination)
        {
            // Returns at once; Slewing reports when the move is finished.
            ConnectedMount.SlewToCoordinatesAsync(targetPositionRightAscension, targetPositionDeclination);
        }

        public void SlewToAltAz(double alt, double az)
        {
            // Returns straight away, like SlewTo; ASCOM takes azimuth first.
            ConnectedMount.SlewToAltAzAsync(az, alt);
        }

        public (double ra, double dec) J2000ToJNow(double ra, double dec)
        {
            // A fresh Transform is used per call with no site set, so no state is shared between
            // conversions and the mount is not queried.
            var transform = new Transform();
            transform.SetJ2000(ra, dec);
            return (transform.RAApparent, transform.DECApparent);
        }

        public (double ra, double dec) JNowToJ2000(double ra, double dec)
        {
            // The reverse of J2000ToJNow: apparent coordinates back to J2000.
            var transform = new Transform();
            transform.SetApparent(ra, dec);
            return (transform.RAJ2000, transform.DecJ2000);
        }

        public bool CanPulseGuide => ConnectedMount.CanPulseGuide;
        public void PulseGuide(GuideDirection direction, int durationMs)
        {
            // The duration is passed through unchanged; an unknown direction throws in
            // ConvertDirection before the mount is called.
            ConnectedMount.PulseGuide(ConvertDirection(direction), durationMs);
        }

        public System.Drawing.PointF PulseGuideRate
        {
            get
            {
                try
                {
                    // X holds the RA guide rate and Y the Dec guide rate, as the driver reports
                    // them; if either read throws, both fall back to 1.
                    return new System.Drawing.PointF((float)ConnectedMount.GuideRateRightAscension,
                        (float)ConnectedMount.GuideRateDeclination);
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Couldn't get guide rates from mount, assuming 1x");
                    return new System.Drawing.PointF(1, 1);
                }
            }
        }

        /// <summary>
        /// Maps each of the four directions to its ASCOM value; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static GuideDirections ConvertDirection(GuideDirection direction)
        {
            switch (direction)
            {
                case GuideDirection.North:
                    return GuideDirections.guideNorth;
                case GuideDirection.South:
                    return GuideDirections.guideSouth;
                case GuideDirection.East:
                    return GuideDirections.guideEast;
                case GuideDirection.West:
                    return GuideDirections.guideWest;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }
    }
}
