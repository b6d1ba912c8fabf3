using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace RenreVia.UI
{
    /// <summary>
    /// The dockable panel that shows the selected transform's own controls, docked below the
    /// preview. Closing it only hides it, so the main form reuses one instance; its Closing event
    /// tells the main form to deselect the transform.
    /// </summary>
    public class TransformHostForm : DockContent
    {
        private UserControl _control;

        public TransformHostForm()
        {
            Text = "Transform";
            HideOnClose = true;
            DockAreas = DockAreas.DockBottom | DockAreas.DockTop | DockAreas.Float;
            AutoScroll = true;
        }

        /// <summary>
        /// Shows one transform's controls in place of the previous ones. The panel takes the
        /// control's height, which the main form turns into the bottom dock portion, and the
        /// control's Text as its caption where it has one.
        /// </summary>
        public void SetControl(UserControl control)
        {
            if (_control == control)
                return;
            if (_control != null)
                Controls.Remove(_control);
            _control = control;
            if (control == null)
                return;
            control.Dock = DockStyle.Fill;
            Controls.Add(control);
            if (!string.IsNullOrEmpty(control.Text))
                Text = control.Text;
            Height = control.Height + (Height - ClientSize.Height);
        }
    }
}
