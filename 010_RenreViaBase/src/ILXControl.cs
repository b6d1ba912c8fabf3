using System;
using System.Windows.Forms;

namespace RenreVia.Base
{
    /// <summary>
    /// Contract for shutter and amplifier control plugins used during long exposures.
    /// </summary>
    public interface ILXControl : IDisposable
    {
        /// <summary>Short, static description of the function of the component</summary>
        string Description { get; }
        /// <summary>
        /// Identifies the plugin type, which is useful alongside GetConfig when persisting a chosen
        /// configuration.
        /// </summary>
        string TypeID { get; }
        bool IsAvailable();
        /// <summary>
        /// Opens the device
        /// </summary>
        bool Open();
        void Close();
        /// <summary>
        /// Callers should check this before calling ControlShutter, because not every mechanism can
        /// drive a shutter.
        /// </summary>
        bool CanControlShutter();
        /// <summary>
        /// Cause the shutter to open or close. Presumably it will stay
        /// this way until told otherwise..
        /// </summary>
        void ControlShutter(bool holdOpen);
        /// <summary>
        /// Pairs with TurnAmpOff; callers should check it first.
        /// </summary>
        bool CanTurnAmpOff();
        void TurnAmpOff(bool enable);
        /// <summary>
        /// Reports whether this control can be used for exposures longer than the camera manages
        /// alone.
        /// </summary>
        bool CanTakeLongExposures();
        /// <summary>
        /// Some shutter control mechanisms may want to be notified of the exposure beginning
        /// so that they can enter a mode where they do not need to issue repeated
        /// updates.
        /// </summary>
        void StartExposure();
        /// <summary>
        /// Lets the shutter control mechanism restore default mode of operation
        /// </summary>
        void StopExposure();
        /// <summary>
        /// Show a UI to permit the user to select the configuration of this LX
        /// </summary>
        bool DoConfigControl(IWin32Window parentWindow);
        /// <summary>
        /// Some plugins will generate their full configuration information through user interaction - such as
        /// selecting a COM port or ASCOM driver. However, once this has been done, it may be useful to query
        /// that configuration information in order to persist it to the registry for use in a later session
        /// </summary>
        string GetConfig();
        /// <summary>
        /// Accepts a string previously returned by GetConfig, so both methods must agree on one
        /// format.
        /// </summary>
        void LoadConfig(string config);
    }
}
