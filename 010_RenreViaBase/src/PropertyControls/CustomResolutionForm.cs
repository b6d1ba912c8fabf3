/*
 * Reads a capture width and height from two spin boxes that start at the maximum, and returns a
 * size only when OK is pressed. The OK handler rounds each value down to a multiple of the step
 * and clamps it. It then lets the verifier, if present, replace the size or reject it. A rejection
 * keeps the dialog open and shows the reason in the hint label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Small dialog asking for a custom capture width and height. The size typed in is rounded
    /// down to the step, kept between 32x32 and the maximum, and then passed through the
    /// camera's size verifier (when there is one); <see cref="ActualSize"/> holds the result.
    /// </summary>
    public class CustomResolutionForm : Form
    {
        private static readonly Size MinimumFrameSize = new Size(32, 32);
        private readonly Size _maxSize;
        private readonly Size _step;
        private readonly ISizeVerification _verifier;
        private readonly NumericUpDown _width;
        private readonly NumericUpDown _height;
        private readonly Label _hint;

        public Size ActualSize { get; private set; }

        public CustomResolutionForm(Size maxSize, Size step, ISizeVerification verifier)
        {
            _maxSize = maxSize;
            // Steps below 1 become 1, so the integer division in OkOnClick never divides by zero.
            _step = new Size(Math.Max(1, step.Width), Math.Max(1, step.Height));
            _verifier = verifier;

            Text = "Custom Resolution";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(260, 150);

            _width = MakeUpDown(maxSize.Width, 40);
            _height = MakeUpDown(maxSize.Height, 70);
            Controls.Add(new Label { Text = "Width", Location = new Point(12, 42), AutoSize = true });
            Controls.Add(new Label { Text = "Height", Location = new Point(12, 72), AutoSize = true });
            _hint = new Label
            {
                Location = new Point(12, 8),
                Size = new Size(236, 28),
                Text = $"Maximum {maxSize.Width}x{maxSize.Height}; width a multiple of {_step.Width}, height a multiple of {_step.Height}"
            };
            Controls.Add(_hint);
            Controls.Add(_width);
            Controls.Add(_height);

            var ok = new Button { Text = "OK", Location = new Point(92, 112), Size = new Size(75, 25) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(173, 112), Size = new Size(75, 25) };
            ok.Click += OkOnClick;
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            // Until OK succeeds, ActualSize holds the starting values, so a cancelled dialog still
            // reports the maximum, or 32 where the maximum is smaller.
            ActualSize = new Size((int)_width.Value, (int)_height.Value);
        }

        private NumericUpDown MakeUpDown(int maximum, int top)
        {
            // Raising the maximum to at least 32 keeps the range from Minimum to Maximum
            // non-empty. Both boxes use the width minimum, which is the same as the height minimum
            // here.
            var max = Math.Max(MinimumFrameSize.Width, maximum);
            return new NumericUpDown
            {
                Minimum = MinimumFrameSize.Width,
                Maximum = max,
                Value = max,
                Location = new Point(80, top - 2),
                Size = new Size(100, 20)
            };
        }

        private void OkOnClick(object sender, EventArgs e)
        {
            // Integer division rounds down to the step, for example 1000 / 16 * 16 = 992, and
            // Clamp then keeps the result between 32 and the maximum.
            var size = new Size(
                Clamp((int)_width.Value / _step.Width * _step.Width, MinimumFrameSize.Width, _maxSize.Width),
                Clamp((int)_height.Value / _step.Height * _step.Height, MinimumFrameSize.Height, _maxSize.Height));

            if (_verifier != null)
            {
                var verified = _verifier.Verify(size, MinimumFrameSize, _maxSize);
                // A null result means the camera rejects the size, so the method returns before
                // closing the dialog.
                if (verified == null)
                {
                    _hint.Text = "This camera cannot use that size";
                    return;
                }
                // The verified size is taken from Item2 of the returned tuple.
                size = verified.Item2;
            }

            ActualSize = size;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Math.Max(min, max) makes a maximum below min return min instead of the smaller maximum.
        /// </summary>
        private static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(value, Math.Max(min, max)));
    }
}
