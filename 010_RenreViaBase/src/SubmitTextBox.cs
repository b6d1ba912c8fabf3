/*
 * Text box whose Text binding updates its source as soon as Return is pressed, without waiting for
 * focus loss; an unbound box ignores the key.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Key = System.Windows.Input.Key;

namespace RenreVia.Base
{
    public class SubmitTextBox : TextBox
    {
        public SubmitTextBox()
        {
            PreviewKeyDown += SubmitTextBox_PreviewKeyDown;
        }

        private void SubmitTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                GetBindingExpression(TextProperty)?.UpdateSource();
        }
    }
}
