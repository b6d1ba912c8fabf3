/*
 * Turns a camera's guide-port control into a mount proxy that can only nudge the axes. MoveAxis
 * and Stop write a shared direction field, and a background thread started in the constructor
 * turns that field into repeated guide commands about every 100 ms. PulseGuide skips the thread
 * and sends one timed pulse. Pointing, slewing, parking and location members return fixed values,
 * do nothing or throw NotImplementedException. Dispose ends the loop and clears the control, so no
 * guide member should be called after it.
 */
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace RenreVia.Base
{
    /// <summary>
    /// Exposes a camera's ST-4 style guide port interface as a mount proxy.
    /// </summary>
    public sealed class ST4MountProxy : IMountProxy
    {
        private IST4GuideControl _control;
        /// <summary>
        /// Volatile so the loop in ThreadProc sees the write from Dispose and stops at its next
        /// check.
        /// </summary>
        private volatile bool _keepRunning = true;
        private readonly Thread _st4Thread;
        private GuideDirection _guideDirection;

        public ST4MountProxy(IST4GuideControl control)
        {
            _control = control;
            _st4Thread = new Thread(ThreadProc) { Name = "ST4Thread", IsBackground = true };
            _st4Thread.Start();
        }

        /// <summary>
        /// While a direction is set, each cycle sends a fresh 100 ms pulse, so the motion stays
        /// continuous. Once the direction is None, GuideOff is sent once and then not again until
        /// motion resumes. Any exception from the control ends the loop for good, so later MoveAxis
        /// calls have no effect.
        /// </summary>
        private void ThreadProc()
        {
            var timer = new Stopwatch();
            var stopped = false;
            try
            {
                while (_keepRunning)
                {
                    timer.Restart();
                    switch (_guideDirection)
                    {
                        case GuideDirection.None:
                            if (!stopped)
                                _control.GuideOff();
                            stopped = true;
                            break;
                        case GuideDirection.North:
                        case GuideDirection.South:
                        case GuideDirection.East:
                        case GuideDirection.West:
                            _control.GuideOn(_guideDirection, 100 /*ms*/);
                            stopped = false;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    // Sleeps away the rest of the cycle: a 30 ms guide call leaves 70 ms to sleep.
                    // If 20 ms or less is left, as after an 85 ms call, the next cycle starts at
                    // once.
                    long msLeft = 100 /*ms*/- timer.ElapsedMilliseconds;
                    if (msLeft > 20)
                    {
                        Thread.Sleep((int)msLeft);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error from ST4 thread");
                MessageBoxHub.Instance.Show("An error occurred sending an ST4 command to the camera. ST4 commands have been disabled until you close and reopen the camera.",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public void Dispose()
        {
            _keepRunning = false;
            _st4Thread.Join(250 /*ms*/);
            _control = null;
        }

        /// <summary>
        /// Sends GuideOff at once rather than waiting for the next cycle. If the thread was moving,
        /// it sends GuideOff again when it next reads None.
        /// </summary>
        public void Stop()
        {
            _guideDirection = GuideDirection.None;
            _control.GuideOff();
        }

        public bool IsEQ { get; } = true;

        public double Altitude { get; }
        public double Azimuth { get; }

        public double Dec { get; }
        public TrackingRate Tracking { get; set; } = TrackingRate.Sidereal;
        public double RA { get; }
        public bool Parked { get; set; }
        public bool CanParkUnpark => false;
        public void Unpark()
        {
        }

        public void Park()
        {
        }

        public bool Slewing => false;
        public SideOfPier SideOfPier => SideOfPier.Unknown;
        public bool IsAltAz { get; }

        public System.Collections.Generic.IEnumerable<double> GetSlewRates()
        {
            return new double[] { 1.0 };
        }

        /// <summary>
        /// Only the sign of the rate counts. Axis 0 with a rate of 0.5 gives West and -2 gives
        /// East; axis 1 gives North or South. A rate of zero stops motion on any axis, and any
        /// other axis index leaves the direction unchanged.
        /// </summary>
        public void MoveAxis(int iAxis, double rate)
        {
            if (rate == 0)
            {
                _guideDirection = GuideDirection.None;
                return;
            }
            switch (iAxis)
            {
                case 0:
                    _guideDirection = rate > 0 ? GuideDirection.West : GuideDirection.East;
                    break;
                case 1:
                    _guideDirection = rate > 0 ? GuideDirection.North : GuideDirection.South;
                    break;
            }
            
        }

        public void Configure(IWin32Window parent)
        {
        }

        public bool CanConfigure => false;
        public bool CanReportPointing => false;
        public bool CanMoveAxis => true;
        public bool CanSlewToAltAz => false;
        public bool CanSlewToRaDec => false;

        public double? Longitude => null;
        public double? Latitude => null;
        public bool IsJNow => false;

        public void SyncTo(double actualPositionRightAscension, double actualPositionDeclination)
        {
            throw new NotImplementedException();
        }

        public void SlewToAltAz(double alt, double az)
        {
            throw new NotImplementedException();
        }

        public void SlewTo(double targetPositionRightAscension, double targetPositionDeclination)
        {
            throw new NotImplementedException();
        }

        public (double ra, double dec) J2000ToJNow(double ra, double dec)
        {
            throw new NotImplementedException();
        }

        public (double ra, double dec) JNowToJ2000(double ra, double dec)
        {
            throw new NotImplementedException();
        }

        public bool CanPulseGuide => true;
        /// <summary>
        /// Sends the pulse from the calling thread, outside the 100 ms loop, so it can overlap
        /// pulses the thread is sending.
        /// </summary>
        public void PulseGuide(GuideDirection direction, int durationMs)
        {
            _control.GuideOn(direction, durationMs);
        }

        public PointF PulseGuideRate => new PointF(1, 1);
        public bool CanSetTracking => false;
        public void EnsureConnected()
        {
        }

        public object AscomMount => null;

        public double SiderealTime => throw new NotImplementedException();

        public double? FocalLengthMM => null;

        public bool CanReportLocation => false;
    }
}
