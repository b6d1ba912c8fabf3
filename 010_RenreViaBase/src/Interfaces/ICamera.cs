using System;

namespace RenreVia.Base.Interfaces
{
    /// <summary>
    /// Args to use in the ErrorOccurred event on ICamera
    /// </summary>
    public class ErrorMsgEventArgs : EventArgs
    {
        /// <summary>
        /// Plain public fields. Either may be null.
        /// </summary>
        public string Message;
        public Exception Exception;
    }

    /// <summary>
    /// Detail and Tag are optional extras for the event.
    /// </summary>
    public class CaptureEventArgs : EventArgs
    {
        public CaptureEvents CaptureEvent;
        public string Detail { get; set; }
        public object Tag { get; set; }
    }

    /// <summary>
    /// Snapshot of capture state for display and data-rate calculation. Nullable members use null
    /// for unknown.
    /// </summary>
    public class DeviceStatus
    {
        /// <summary>
        /// Gets or sets a count of the number of frames captured. 
        /// May be lower than the sequence number of the last frame returned if frame dropping has taken place.
        /// Should be 0 if no capture is running.
        /// </summary>
        public int CapturedFrames { get; set; }

        /// <summary>
        /// Gets or sets a count of the number of frames which have been dropped during capture. 
        /// May only be available for certain cameras. Use null to indicate "don't know"
        /// </summary>
        public int? DroppedFrames { get; set; }

        /// <summary>
        /// Gets or sets the elapsed time since capture started. For live modes the elapsed capture time. 
        /// Should be 0 if no capture is running.
        /// </summary>
        public TimeSpan? Elapsed { get; set; }

        /// <summary>
        /// Gets or sets the average capture size, Used to calculate data rates.
        /// </summary>
        public int? AverageFrameSize { get; set; }

        /// <summary>
        /// Gets or sets the target capture framerate. This may or may not be achieved, depending on 
        /// capabilities of the camera, memory resources or limits on the exposure time
        /// Used along with the other inputs to calculate data rates. 
        /// Use null if the target framerate is unknown.
        /// </summary>
        public double? TargetFrameRate { get; set; }

        /// <summary>
        /// Progress of the current frame.
        /// </summary>
        public FrameProgress FrameProgress { get; set; }

        public string StatusText1 { get; set; }

        public string StatusText2 { get; set; }

        public string ThermalStatusText { get; set; }

        public string MemoryStatusText { get; set; }

        /// <summary>
        /// Any of the status members may be left null.
        /// </summary>
        public ThermalStatus ThermalStats { get; set; }

        /// <summary>
        /// Gets or sets a warning or notification message for the user. May be used to flag that a 
        /// parameter can't be changed with the current settings, or that the user should take action, 
        /// such as covering the lens during a dark frame. Defaults to empty string.
        /// </summary>
        public string NotificationText { get; set; }

        /// <summary>
        /// Gets a value indicating whether this device is in live mode or exposing mode.
        /// </summary>
        public bool LiveMode { get; set; }

        /// <summary>
        /// Gets a value indicating whether this device is exposing or not
        /// </summary>
        public bool Exposing { get; set; }

        public string AdditionalInfo { get; set; }

        /// <summary>
        /// The full status-bar line, built by the main program from the members above.
        /// </summary>
        public string StatusText { get; set; }

        /// <summary>
        /// Extra text from the provider appended to the status line, or null.
        /// </summary>
        public string Message { get; set; }
    }

    public class AdditionalStatus
    {
        public string Info { get; set; }

        public ThermalStatus ThermalStatus { get; set; }
    }

    public class ThermalStatus
    {
        /// <summary>
        /// Null when the camera does not report cooler data.
        /// </summary>
        public int? CoolerPower { get; set; }

        public bool? CoolerOn { get; set; }

        /// <summary>
        /// Not nullable, so a camera without a sensor still reports a value, 0 by default.
        /// </summary>
        public double Temperature { get; set; }

        public double TargetTemperature { get; set; }
    }

    public class DeviceInfo
    {
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public DateTime ProductionDate { get; set; }
    }

    /// <summary>
    /// The weighting is computed by the supplied delegate on every call and is never cached.
    /// </summary>
    public class BrandingInfo
    {
        public string ResourceUri { get; set; }
        public string SiteUrl { get; set; }

        private readonly Func<string, int> _getWeightingForCulture;
        public BrandingInfo(Func<string, int> getWeightingForCulture)
        {
            _getWeightingForCulture = getWeightingForCulture;
        }

        public int GetWeighting(string cultureName) => _getWeightingForCulture(cultureName);
    }

    /// <summary>
    /// Stops preview for this object's lifetime and restarts it on Dispose only if it was running
    /// at construction. When nested, only the outermost instance restarts the preview.
    /// </summary>
    public class TempPreviewDisable : IDisposable
    {
        private readonly IPreviewControl _previewControl;
        private readonly bool _wasPreviewing;
        public TempPreviewDisable(IPreviewControl previewControl, string reason)
        {
            _previewControl = previewControl;
            _wasPreviewing = _previewControl.Previewing;
            if (_wasPreviewing)
                _previewControl.StopPreview(reason);
        }

        public void Dispose()
        {
            if(_wasPreviewing)
                _previewControl.StartPreview();
        }
    }
}
