using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using RenreVia.Models;

namespace RenreVia.UI.Hardware
{
    /// <summary>
    /// Mount panel (WPF): connect, a slew rate, N/S/E/W buttons that move the mount while held
    /// (axis 0 = RA/azimuth, axis 1 = Dec/altitude), stop, tracking, the driver's own setup, and
    /// the pointing position read once a second where the mount reports it.
    /// </summary>
    public class MountControl : UserControl
    {
        private readonly Mount _mount;
        private readonly CheckBox _connected;
        private readonly ComboBox _rates;
        private readonly CheckBox _tracking;
        private readonly TextBlock _position;
        private readonly Panel _controls;
        private readonly DispatcherTimer _timer;

        public MountControl(Mount mount)
        {
            _mount = mount;
            var root = new StackPanel { Margin = new Thickness(2) };

            _connected = new CheckBox { Content = "Connected", Margin = new Thickness(0, 2, 0, 2) };
            // Run re-reads the mount afterwards, so the box shows the real state even when the
            // change failed.
            _connected.Click += (s, e) => Run(() => _mount.Connected = _connected.IsChecked == true);
            root.Children.Add(_connected);

            _controls = new StackPanel();
            var rateRow = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            rateRow.Children.Add(new TextBlock { Text = "Rate ", VerticalAlignment = VerticalAlignment.Center });
            _rates = new ComboBox();
            rateRow.Children.Add(_rates);
            _controls.Children.Add(rateRow);

            var pad = new Grid { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 4) };
            for (int i = 0; i < 3; i++)
            {
                pad.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                pad.RowDefinitions.Add(new RowDefinition { Height = new GridLength(28) });
            }
            // Arguments are row, column, axis and direction on a 3 × 3 grid of 40 × 28 cells. N
            // and S drive axis 1 and sit in the middle column; E (left) and W (right) drive axis
            // 0.
            AddMoveButton(pad, "N", 0, 1, 1, +1);
            AddMoveButton(pad, "S", 2, 1, 1, -1);
            AddMoveButton(pad, "E", 1, 0, 0, +1);
            AddMoveButton(pad, "W", 1, 2, 0, -1);
            var stop = new Button { Content = "Stop" };
            stop.Click += (s, e) => Run(_mount.Stop);
            Grid.SetRow(stop, 1);
            Grid.SetColumn(stop, 1);
            pad.Children.Add(stop);
            _controls.Children.Add(pad);

            _tracking = new CheckBox { Content = "Tracking", Margin = new Thickness(0, 2, 0, 2) };
            _tracking.Click += (s, e) => Run(() => _mount.Tracking = _tracking.IsChecked == true);
            _controls.Children.Add(_tracking);

            var configure = new Button { Content = "Setup...", HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(6, 1, 6, 1) };
            configure.Click += (s, e) => Run(() => _mount.Configure(new OwnerWindow(this)));
            _controls.Children.Add(configure);

            _position = new TextBlock { Margin = new Thickness(0, 4, 0, 0) };
            _controls.Children.Add(_position);
            root.Children.Add(_controls);
            Content = root;

            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += (s, e) => UpdatePosition();
            // The position is polled only while the panel is loaded.
            Loaded += (s, e) => { UpdateState(); _timer.Start(); };
            Unloaded += (s, e) => _timer.Stop();
        }

        private void AddMoveButton(Grid pad, string text, int row, int column, int axis, int direction)
        {
            var button = new RepeatButton { Content = text };
            // Moves while the button is held, stops on release.
            button.PreviewMouseLeftButtonDown += (s, e) => Run(() => _mount.MoveAxis(axis, direction * SelectedRate));
            // A rate of 0 stops that axis.
            button.PreviewMouseLeftButtonUp += (s, e) => Run(() => _mount.MoveAxis(axis, 0));
            Grid.SetRow(button, row);
            Grid.SetColumn(button, column);
            pad.Children.Add(button);
        }

        /// <summary>
        /// Without a selected rate the move buttons send 0, so they do not move the mount.
        /// </summary>
        private double SelectedRate => _rates.SelectedItem is double rate ? rate : 0;

        private void UpdateState()
        {
            var connected = _mount.Connected;
            _connected.IsChecked = connected;
            // Everything but Connected is disabled while the mount is disconnected.
            _controls.IsEnabled = connected;
            if (!connected)
            {
                // Clearing the list makes the next connect read the rates again, because they are
                // fetched only while ItemsSource is null.
                _rates.ItemsSource = null;
                _position.Text = string.Empty;
                return;
            }
            if (_rates.ItemsSource == null)
            {
                // Non-positive rates are dropped, and the last one listed is selected.
                var rates = _mount.GetSlewRates().Where(r => r > 0).ToList();
                _rates.ItemsSource = rates;
                if (rates.Any())
                    _rates.SelectedIndex = rates.Count - 1;
            }
            _tracking.IsChecked = _mount.Tracking;
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            if (!_mount.Connected || !_mount.CanReportPointing)
                return;
            try
            {
                // RA is shown in hours with three decimals and the rest in degrees with two, in
                // the user's culture, e.g. "RA 5.500h  Dec 22.01°".
                _position.Text = _mount.IsAltAz
                    ? string.Format(CultureInfo.CurrentCulture, "Alt {0:0.00}°  Az {1:0.00}°", _mount.Altitude, _mount.Azimuth)
                    : string.Format(CultureInfo.CurrentCulture, "RA {0:0.000}h  Dec {1:0.00}°", _mount.RA, _mount.Dec);
                if (_mount.Slewing)
                    _position.Text += "  (slewing)";
            }
            catch (Exception ex)
            {
                // A read error takes the place of the position; the timer keeps polling.
                _position.Text = ex.Message;
            }
        }

        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Every failure ends in a message box, and the state is refreshed either way.
                _mount.Application.ShowMessageBox("Mount: " + ex.Message);
            }
            UpdateState();
        }

        /// <summary>
        /// The window holding this control, as a WinForms owner for the driver's setup dialog.
        /// </summary>
        private sealed class OwnerWindow : System.Windows.Forms.IWin32Window
        {
            private readonly Visual _visual;

            public OwnerWindow(Visual visual)
            {
                _visual = visual;
            }

            /// <summary>
            /// IntPtr.Zero while the control is not in a window.
            /// </summary>
            public IntPtr Handle => (PresentationSource.FromVisual(_visual) as HwndSource)?.Handle ?? IntPtr.Zero;
        }
    }
}
