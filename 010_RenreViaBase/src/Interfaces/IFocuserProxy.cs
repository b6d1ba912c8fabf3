/*
 * Disposable focuser wrapper combining position control with Minimum, Maximum and MaxMove limits,
 * movement state with stop, temperature compensation, connection, and setup or properties UI,
 * raising events when moving state or position change.
 */
using System;
using RenreVia.Base.PropertyControls;
using System.Windows.Forms;

namespace RenreVia.Base.Interfaces
{
    public interface IFocuserProxy : IDisposable, IBasePropertyControl
    {
        int Position { get; set; }
        bool IsMoving { get; }
        void Stop();
        int Maximum { get; }
        int MaxMove { get; }
        string GetName();
        void ShowProperties(IWin32Window parentWindow);
        bool Connected { get; set; }
        bool IsTempCompActive { get; set; }
        bool IsTempCompAvailable { get; }
        void Move(int focusValue);
        event EventHandler<EventArgs> MovingChanged;
        event EventHandler<CameraPropertyChangedEventArgs> PositionChanged;
        void DoSetup();
        object AscomFocuser { get; }
        int Minimum { get; }
        /// <summary>
        /// A FocusTravelDirection flag set; DontCare has both the Positive and Negative bits, so
        /// test bits rather than compare values.
        /// </summary>
        FocusTravelDirection AvailableScanDirections { get; }
        bool IsBacklashCompensated { get; }
        // The focuser's panel in the camera settings, and its value there (009 FocuserUIControl)
        System.Windows.Controls.UserControl GetUserControl();
        object Value { get; set; }
    }

}
