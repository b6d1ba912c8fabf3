/*
 * Code-behind for the notification control: it sets its Height to each new rendered height and
 * opens the file or folder paths behind its hyperlinks.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace RenreVia.UI
{
    /// <summary>
    /// Interaction logic for NotificationControl.xaml
    /// </summary>
    public partial class NotificationControl : UserControl
    {
        public NotificationControl()
        {
            InitializeComponent();
        }

        private void FrameworkElement_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Height = e.NewSize.Height;
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // LocalPath turns the file URI into a plain path for Process.Start; any exception
                // is shown in a message box instead of propagating out of the click.
                Process.Start(e.Uri.LocalPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open file/folder : " + ex.Message);
            }
        }
    }
}
