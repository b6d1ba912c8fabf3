using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace RenreVia.Base
{
    /// <summary>
    /// A small diagnostics window for the preview frame limiter: the frame limiter pulses it about
    /// once per displayed frame and, while it is shown, it displays the pulse count, the UI thread
    /// load and the target and displayed frame rates.
    /// </summary>
    public class UIMonitoringForm : Form
    {
        private static readonly Lazy<UIMonitoringForm> _instance = new Lazy<UIMonitoringForm>(() => new UIMonitoringForm());
        private readonly Label _label;
        private long _pulses;
        private bool _updatePending;

        public static UIMonitoringForm Instance => _instance.Value;

        private UIMonitoringForm()
        {
            Text = "UI Monitoring";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(260, 90);
            _label = new Label { Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9f) };
            Controls.Add(_label);
        }

        /// <summary>
        /// Closing only hides the window, so that Instance stays usable.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Counts a pulse and, when the window is showing, refreshes it on its own thread (at most
        /// one refresh is queued at a time).
        /// </summary>
        public void Pulse()
        {
            System.Threading.Interlocked.Increment(ref _pulses);
            if (!IsHandleCreated || IsDisposed || !Visible || _updatePending)
                return;
            _updatePending = true;
            try
            {
                BeginInvoke(new Action(UpdateText));
            }
            catch (InvalidOperationException)
            {
                _updatePending = false;
            }
        }

        private void UpdateText()
        {
            _updatePending = false;
            var limiter = FrameLimiter.Instance;
            var inv = CultureInfo.InvariantCulture;
            _label.Text = limiter == null
                ? string.Format(inv, "Pulses : {0}\r\nNo frame limiter", _pulses)
                : string.Format(inv, "Pulses : {0}\r\nThread load : {1:F2}\r\nTarget fps : {2:F1}\r\nShown fps : {3:F1}",
                    _pulses, limiter.ThreadLoad, limiter.TargetFrameRate, limiter.DisplayedFrameRate);
        }
    }
}
