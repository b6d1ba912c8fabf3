/*
 * Drives the camera's GPS slave mode for frame triggering. EnterGPSControl converts a start time
 * and a frame interval into whole seconds plus a fraction scaled by 10,000,000, reads the current
 * exposure control, and passes all five values to the camera; ExitGPSControl leaves the mode. The
 * property-control members are fixed values or no-ops, so this control stores no setting of its
 * own.
 */
using System;
using System.IO;
using static RenreVia.Cameras.QHY.QHYSDK;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.QHY
{
    /// <summary>
    /// Enables the use of an attached QHY GPS unit for frame trigger.
    /// </summary>
    internal class GPSSlaveControl : IGPSControl
    {
        /// <summary>
        /// The two day constants are only used as a pair: the start time's OLE Automation date is
        /// shifted by their difference before conversion to seconds.
        /// </summary>
        private const double NovJ2400BasedOn30DecJ2398_Days = 2415018.5;
        private const double Jan1J2000BasedOn30DecJ2398_Days = 2450000.5;
        private const double SecondsPerDay = 3600d * 24d;

        private readonly Camera _camera;

        public GPSSlaveControl(Camera camera)
        {
            _camera = camera;
            Name = ControlNames.GPSFrameControl;
        }

        public PropertyName Name { get; }
        public CommonPropertyIDs Id => CommonPropertyIDs.GPSFrameControl;

        public bool Available => true;

        public event EventHandler<CameraPropertyChangedEventArgs> Changed;
        public void Initialize() { }
        public void WriteValue(TextWriter tw) { }
        public void ReadValue(string value) { }
        public void Refresh() { }
        public void ApplyValue() { }
        public bool StopPreviewWhenChanging => false;
        public string ToolTip { get; }
        public bool Enabled => true;
        public void SetEnabled(bool value) { }
        public bool DeviceIndependent => false;

        public void EnterGPSControl(DateTime startTime, TimeSpan interval)
        {
            var (utcSeconds, utc10ns) = DecodeDateTime(startTime);
            var (intSeconds, int10ns) = DecodeTimeSpan(interval);
            // The exposure control value is truncated to uint and then multiplied by ten before it
            // is handed over.
            var frameExposureTime10us = (uint)_camera.GetControl(CONTROL_ID.CONTROL_EXPOSURE) * 10;

            _camera.EnterGPSSlaveMode(utcSeconds, utc10ns, intSeconds, int10ns, frameExposureTime10us);
        }

        private static (uint seconds, uint fractional) DecodeTimeSpan(TimeSpan dt)
        {
            var totalSeconds = dt.TotalSeconds;
            var seconds = (uint)Math.Floor(totalSeconds);
            // Example: an interval of 1.5 s gives seconds 1 and fractional 5,000,000.
            var fractional = (uint)((totalSeconds - seconds) * 10_000_000);

            return (seconds, fractional);
        }

        private static (uint seconds, uint fractional) DecodeDateTime(DateTime dt)
        {
            
            // ToUniversalTime comes first so the resulting second count does not depend on the
            // local time zone.
            var utcS = (((dt.ToUniversalTime().ToOADate() + NovJ2400BasedOn30DecJ2398_Days) - Jan1J2000BasedOn30DecJ2398_Days) * SecondsPerDay);
            var seconds = (uint) Math.Floor(utcS);
            var fractional = (uint)((utcS - seconds) * 10_000_000);
            return (seconds, fractional);
        }

        private DateTime ParseTime(uint js)
        {
            // Reverses DecodeDateTime's arithmetic for whole seconds and rebuilds the result with
            // Kind set to Utc, dropping any sub-second part.
            var oa = DateTime.FromOADate(js / SecondsPerDay + Jan1J2000BasedOn30DecJ2398_Days - NovJ2400BasedOn30DecJ2398_Days);
            return new DateTime(oa.Year, oa.Month, oa.Day, oa.Hour, oa.Minute, oa.Second, DateTimeKind.Utc);
        }


        public void ExitGPSControl()
        {
            _camera.ExitGPSSlaveMode();
        }


        protected virtual void OnChanged(CameraPropertyChangedEventArgs e)
        {
            Changed?.Invoke(this, e);
        }
        public int LoadOrder => 0;
        public string ValueAsString => "N/A";
        public bool IsFromCamera { get; set; }
        public string BlocksProfileSaving() => null;
    }
}
