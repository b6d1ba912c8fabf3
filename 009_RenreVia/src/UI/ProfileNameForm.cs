using System.Windows.Forms;

namespace RenreVia.UI
{
    /// <summary>
    /// Asks for the name of a new capture profile. OK is only enabled once a name has been typed.
    /// </summary>
    public class ProfileNameForm : Form
    {
        private readonly TextBox _name;

        public ProfileNameForm()
        {
            Text = "New Capture Profile";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(320, 90);

            var label = new Label { Text = "Profile name:", Left = 10, Top = 12, AutoSize = true };
            _name = new TextBox { Left = 10, Top = 30, Width = 300 };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 154, Top = 58, Width = 75, Enabled = false };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 235, Top = 58, Width = 75 };
            _name.TextChanged += (s, e) => ok.Enabled = ProfileName.Length > 0;
            Controls.AddRange(new Control[] { label, _name, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The typed name, trimmed.
        /// </summary>
        public string ProfileName => _name.Text.Trim();
    }
}
