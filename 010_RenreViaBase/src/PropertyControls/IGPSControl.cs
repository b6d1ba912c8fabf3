using System;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// A control that lets a GPS unit trigger the camera's frames: from a start time, one frame
    /// per interval, until ExitGPSControl.
    /// </summary>
    public interface IGPSControl : IBasePropertyControl
    {
        void EnterGPSControl(DateTime startTime, TimeSpan interval);

        void ExitGPSControl();
    }
}
