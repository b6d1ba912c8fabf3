using System;
using RenreVia.Base.PropertyControls;
using WeifenLuo.WinFormsUI.Docking;

namespace RenreVia.UI
{
    /// <summary>
    /// The camera settings panel as the main form and the camera model see it: the docking
    /// members of the panel itself, and the controls of the open camera shown in it.
    /// </summary>
    public interface IControlForm
    {
        int Width { get; set; }

        double AutoHidePortion { get; set; }

        event EventHandler DockStateChanged;

        DockState DockState { get; set; }

        void Show(DockPanel dockPanel1);

        /// <summary>
        /// Name of the capture profile selected in the panel.
        /// </summary>
        string ActiveProfileName { get; set; }

        bool ItemsEnabled { get; set; }

        /// <summary>
        /// Writes the current value of every control to a text file beside a capture.
        /// </summary>
        void WriteControlState(string filename);

        void InitControls(CaptureControl captureControl, string deviceName);

        void ClearControls();
    }
}
