/*
 * A dockable panel that puts a WPF control panel into a WinForms dock layout and exposes it
 * through IControlForm. The constructor creates WPFControlFormContent, binds it to a
 * ControlFormViewModel built from this form and the application, and places it in the host
 * control. The public members pass straight through to that view model. The second partial part
 * implements the IControlForm members explicitly, forwarding to the form's own DockContent
 * members.
 */
using System;
using System.Windows.Controls;
using WeifenLuo.WinFormsUI.Docking;
using RenreVia.ViewModels;

using RenreVia.Base.PropertyControls;
using RenreVia.UI.Controls;
using RenreVia.Models;

namespace RenreVia.UI {
    public partial class WPFControlForm : DockContent, IControlForm {
        private readonly ControlFormViewModel _viewModel;

        public WPFControlForm(Models.Application application) {
            InitializeComponent();

            // Borderless, with no close button, and able only to float or dock on the left or
            // right.
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight;
            CloseButtonVisible = false;

            var wpfContent = new WPFControlFormContent();
            _viewModel = new ControlFormViewModel(this, application);
            wpfContent.DataContext = _viewModel;
            // SetControl also sizes the host from the content's measured size.
            wpfHostControl1.SetControl(wpfContent);
        }

        public string ActiveProfileName {
            // Maps the active profile onto the selection held by the view model's CPCViewModel.
            get { return _viewModel.CPCViewModel.SelectedProfile; }
            set { _viewModel.CPCViewModel.SelectedProfile = value; }
        }

        public bool ItemsEnabled {
            get { return _viewModel.ControlsEnabled; }
            set { _viewModel.ControlsEnabled = value; }
        }

        public void WriteControlState(string filename) {
            _viewModel.WriteControlState(filename);
        }

        public void InitControls(CaptureControl captureControl, string deviceName) {
            _viewModel.InitControls(captureControl, deviceName);
        }

        public void ClearControls() {
            _viewModel.ClearControls();
        }
    }

    partial class WPFControlForm : IControlForm {

        /// <summary>
        /// Explicit members let the interface reach size, dock state and Show without adding public
        /// members to the class.
        /// </summary>
        int IControlForm.Width {
            get { return Width; }
            set { Width = value; }
        }

        double IControlForm.AutoHidePortion {
            get { return AutoHidePortion; }
            set { AutoHidePortion = value; }
        }

        event EventHandler IControlForm.DockStateChanged {
            add { DockStateChanged += value; }
            remove { DockStateChanged -= value; }
        }

        DockState IControlForm.DockState {
            get { return DockState; }
            set { DockState = value; }
        }

        void IControlForm.Show(WeifenLuo.WinFormsUI.Docking.DockPanel dockPanel1) {
            Show(dockPanel1);
        }
    }
}
