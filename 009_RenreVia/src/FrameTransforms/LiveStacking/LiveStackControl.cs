/*
 * Panel for LiveStackTransform with a Reset button, three checkboxes bound to the transform's
 * shared Parameters, and a status label. A 500 ms timer polls the stacked and dropped counts,
 * since the transform raises no event when they change.
 */
using System;
using System.Windows.Forms;

namespace RenreVia.FrameTransforms.LiveStacking
{
    /// <summary>
    /// Live stack panel: the frame counts, the alignment options and a Reset button.
    /// </summary>
    public class LiveStackControl : UserControl
    {
        private readonly LiveStackTransform _transform;
        private readonly Label _status = new Label { AutoSize = true, Dock = DockStyle.Fill };
        /// <summary>
        /// A WinForms timer ticks on the UI thread, so the label can be set directly in Tick.
        /// </summary>
        private readonly Timer _timer = new Timer { Interval = 500 };

        public LiveStackControl(LiveStackTransform transform)
        {
            _transform = transform;
            Text = LiveStackTransform.TransformName;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true };
            var reset = new Button { Text = "Reset", AutoSize = true };
            // Reset empties the stack and raises the transform's ImageUpdateRequest.
            reset.Click += (s, e) => _transform.Reset();
            panel.Controls.Add(reset);
            // Each box writes straight into the Parameters object that ProcessFrame reads, so a
            // change applies from the next frame.
            panel.Controls.Add(MakeCheckBox("Align stars", _transform.Parameters.Align, v => _transform.Parameters.Align = v));
            panel.Controls.Add(MakeCheckBox("Smooth before finding stars", _transform.Parameters.Blur, v => _transform.Parameters.Blur = v));
            panel.Controls.Add(MakeCheckBox("Drop unaligned frames", _transform.Parameters.Filter, v => _transform.Parameters.Filter = v));
            panel.Controls.Add(_status);
            Controls.Add(panel);
            Height = 40;
            _timer.Tick += (s, e) => _status.Text = $"Stacked {_transform.StackedFrames} frames, dropped {_transform.RejectedFrames}";
            _timer.Start();
        }

        private static CheckBox MakeCheckBox(string text, bool value, Action<bool> set)
        {
            var box = new CheckBox { Text = text, Checked = value, AutoSize = true };
            // The lambda captures box to read its new state when the event fires.
            box.CheckedChanged += (s, e) => set(box.Checked);
            return box;
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is stopped and freed with the panel, so it no longer reads the transform.
            if (disposing)
                _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
