/*
 * Backs a window that shows a bundled HTML "What's new" page and a version label built from the
 * assembly version, an optional beta marker and the build time read from the executable's PE
 * header. The constructor flag records whether the window was opened at startup, which controls
 * whether the one-time message is shown. Web links clicked in the embedded browser, on hyperlinks
 * or on tagged images are opened through LaunchAsUrl rather than inside the window.
 */
using RenreVia.Base;
using RenreVia.Properties;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Resources;
using RenreVia.Models;

namespace RenreVia.UI
{
    /// <summary>
    /// This class formats and shows the "What's new" message that is displayed in a window.
    /// </summary>
    public partial class NewVersionWindow : Window
    {
        private readonly bool _fromStartup;

        public NewVersionWindow(bool fromStartup)
        {
            _fromStartup = fromStartup;
            InitializeComponent();
        }

        /// <summary>
        /// Recomputed on every read, so each binding evaluation reopens the assembly file to fetch
        /// the timestamp.
        /// </summary>
        public static string VersionText { get { return GetVersionLabel(); } }
        /// <summary>
        /// Hidden rather than Collapsed keeps the message's layout space reserved when the window
        /// is not opened from startup.
        /// </summary>
        public Visibility OnceMessageVisible { get { return _fromStartup ? Visibility.Visible : Visibility.Hidden; } }

        private static string GetVersionLabel()
        {
            string label = string.Format(Properties.Resources.AboutForm_AboutForm_Version__0_, Assembly.GetExecutingAssembly().GetName().Version);
            if (TimebombModel.IsBeta)
            {
                label += " (BETA)";
            }
            // The "d" format gives the short date pattern of the current culture, in local time.
            label += String.Format(" - {0}", RetrieveLinkerTimestamp(Assembly.GetExecutingAssembly()).ToString("d"));
            return label;
        }

        private static DateTime RetrieveLinkerTimestamp(Assembly ass)
        {
            var filePath = ass.Location;
            const int PeHeaderOffset = 60;
            const int LinkerTimestampOffset = 8;
            // Only the first 2048 bytes are read, so the PE header position and the timestamp
            // after it must both fall inside this buffer, or BitConverter throws.
            var b = new byte[2048];
            Stream s = null;

            try
            {
                s = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            // In the PE format, offset 60 holds the file position of the PE signature, and the
            // linker timestamp sits 8 bytes past it. That timestamp is seconds since the Unix
            // epoch in UTC, so it is added to the epoch and then converted to local time.
            var i = BitConverter.ToInt32(b, PeHeaderOffset);
            var secondsSince1970 = BitConverter.ToInt32(b, i + LinkerTimestampOffset);
            var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(secondsSince1970);
            dt = dt.ToLocalTime();
            return dt;
        }

        private void UIElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string tag = (sender as Image)?.Tag as string;
            if (string.IsNullOrEmpty(tag))
            {
                return;
            }

            if (tag.StartsWith("http://") || tag.StartsWith("https://"))
            {
                tag.LaunchAsUrl();
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Browser_OnLoaded(object sender, RoutedEventArgs e)
        {
            StreamResourceInfo resource = System.Windows.Application.GetResourceStream(new Uri("WhatsNew.html", UriKind.Relative));
			if (resource?.Stream != null)
            {
                Browser.NavigateToStream(resource.Stream);
            }
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            new LicenseWindow() { Owner = this }.Show();
        }

        private void WebBrowser_OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            // Navigation from NavigateToStream has no Uri, so the bundled page loads through this
            // early return.
            if (e.Uri == null)
            {
                return;
            }
            if (e.Uri.Scheme == "http" || e.Uri.Scheme == "https")
            {
                // Cancelling keeps the embedded browser on the bundled page while the link opens
                // externally; other schemes navigate normally.
                e.Cancel = true;
                e.Uri.ToString().LaunchAsUrl();
            }
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            e.Uri.AbsoluteUri.LaunchAsUrl();
        }
    }
}
