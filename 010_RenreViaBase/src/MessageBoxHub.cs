using System;
using System.Windows.Forms;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    /// <summary>
    /// Shows message boxes for code that has no window of its own, over the main window and on
    /// its thread. The program may replace Instance with a subclass that shows them its own way.
    /// A worker thread marked by UISyncLockout does not wait for the answer: the box is posted
    /// and Show returns DialogResult.None.
    /// </summary>
    public class MessageBoxHub
    {
        public static MessageBoxHub Instance { get; set; } = new MessageBoxHub();

        public DialogResult Show(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(text, "RenreVia", buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public virtual DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon,
            MessageBoxDefaultButton defaultButton)
        {
            Logger.Info($"Message box '{caption}' : {text}");
            var owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (owner == null || !owner.InvokeRequired)
            {
                UIBase.AssertDispatcherNotDisabled();
                return owner == null
                    ? MessageBox.Show(text, caption, buttons, icon, defaultButton)
                    : MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
            }

            Func<DialogResult> show = () => MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
            if (UISyncLockout.IsThreadLockedOut)
            {
                owner.BeginInvoke(show);
                return DialogResult.None;
            }
            return (DialogResult)owner.Invoke(show);
        }
    }
}
