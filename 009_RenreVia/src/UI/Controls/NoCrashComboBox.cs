using System;
using System.Windows;
using System.Windows.Controls;

namespace RenreVia.UI.Controls
{
    /// <summary>
    /// Combobox that doesn't crash when used eg from WinForms
    /// </summary>
    public class NoCrashComboBox : ComboBox
    {
        /// <summary>
        /// Any exception from the base focus handling is swallowed, so the focus change goes on
        /// without the base behaviour finishing.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                base.OnIsKeyboardFocusWithinChanged(e);
            }
            catch (Exception)
            {
            }

        }
    }
}
