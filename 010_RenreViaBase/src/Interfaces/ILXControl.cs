/*
 * Disposable hardware control with availability check, open and close, optional shutter hold,
 * amplifier-off and long-exposure start and stop, and a configuration dialog whose settings
 * round-trip as a string through GetConfig and LoadConfig.
 */
using System;
namespace RenreVia.Base.Interfaces
{
    public interface ILXControl : IDisposable
    {
        string Description { get; }
        string TypeID { get; }
        bool IsAvailable();
        bool Open();
        void Close();
        bool CanControlShutter();
        void ControlShutter(bool holdOpen);
        bool CanTurnAmpOff();
        void TurnAmpOff(bool enable);
        bool CanTakeLongExposures();
        void StartExposure();
        void StopExposure();
        bool DoConfigControl(System.Windows.Forms.IWin32Window parentWindow);
        string GetConfig();
        void LoadConfig(string config);
    }
}
