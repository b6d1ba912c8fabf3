/*
 * Lets the user type a bug description and send it through NBug as an exception report, or cancel.
 * Send is enabled only while the text is longer than 30 characters.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RenreVia.UI
{
    /// <summary>
    /// Interaction logic for BugReportWindow.xaml
    /// </summary>
    public partial class BugReportWindow : Window
    {
        public BugReportWindow()
        {
            this.InitializeComponent();
        }

        private void OKOnClick(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            ButtonSend.IsEnabled = false;
            DescriptionTextBox.IsEnabled = false;
            try
            {
                // Throwing and then catching gives the ApplicationException, whose message is the
                // typed description, a stack trace before it reaches NBug.
                throw new ApplicationException(DescriptionTextBox.Text);
            }
            catch (Exception ex)
            {
                // NBug's own UI is switched off for this one report, then set to Full afterwards.
                NBug.Settings.UIMode = NBug.Enums.UIMode.None;
                NBug.Exceptions.Report(ex);
                NBug.Settings.UIMode = NBug.Enums.UIMode.Full;
            }
            this.Close();
        }

        private void CancelOnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // 30 characters leave Send disabled and 31 enable it.
            ButtonSend.IsEnabled = DescriptionTextBox.Text.Length > 30;
        }
    }
}
