/*
 * A WPF window that shows one startup tip at a time from an HTML page in a browser control,
 * stepping forward or back through the tip names the page reports. On load it navigates to
 * tips.html next to the assembly. When the page has loaded, its tips script returns a
 * comma-separated list of names. Each step hides the current tip and displays another through
 * script calls. The tip last shown is remembered in settings, and the close button saves the
 * show-at-startup choice.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using RenreVia.Base;
using RenreVia.Base.Utilities;
using RenreVia.Properties;

namespace RenreVia.UI {
    /// <summary>
    ///     Interaction logic for StartupTipsWindow.xaml
    /// </summary>
    public partial class StartupTipsWindow : Window {
        /// <summary>
        /// Tip names from the page, with empty entries dropped; null until loading completes.
        /// </summary>
        private string[] _tipnames;
        /// <summary>
        /// Name of the tip currently displayed, which must be hidden before another is shown.
        /// </summary>
        private string _visibleTip;

        public StartupTipsWindow() {
            InitializeComponent();
        }

        private void Browser_OnLoaded(object sender, RoutedEventArgs e) {
            var tips = new Uri(Path.Combine(AssemblyDirectory, "tips.html"));
            try {
                Browser.Navigate(tips);
            } catch (Exception ex) {
                // A failed navigation is traced rather than rethrown, so the window stays open.
                Tracer.TraceException(string.Format("Navigating startup tips window to {0}", tips),
                                      ex);
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e) {
            Settings.Default.ShowTipsAtStartup = CheckBoxShowTips.IsChecked.Value;
            // Save also persists LastTip as updated by GetNextTip.
            Settings.Default.Save();
            Close();
        }

        public static string AssemblyDirectory {
            get {
                var uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                // Percent escapes such as %20 in the code-base URI are decoded before the
                // directory is taken.
                return Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
            }
        }

        private void Browser_OnNavigated(object sender, NavigationEventArgs e) {
        }

        private void Browser_OnLoadCompleted(object sender, NavigationEventArgs e) {
            var tipsText = Browser.InvokeScript("tips") as string;
            if (!string.IsNullOrEmpty(tipsText)) {
                _tipnames = tipsText.Split(new[] { ',' },
                                           StringSplitOptions.RemoveEmptyEntries);
                ShopNextTip();
            } else {
                // A page that reports no tips closes the window.
                Close();
            }
        }

        /// <summary>
        /// The offset is 1 for next and -1 for previous, and the window closes when there is
        /// nothing to show.
        /// </summary>
        private void ShopNextTip(int offset = 1) {
            if (_tipnames == null || _tipnames.Length == 0) {
                Close();
                return;
            }

            if (!string.IsNullOrEmpty(_visibleTip)) {
                Browser.InvokeScript("hide", _visibleTip);
            }

            var newTip = GetNextTip(offset);
            Browser.InvokeScript("display", newTip);
            _visibleTip = newTip;
        }

        private string GetNextTip(int offset) {
            if (_tipnames == null || _tipnames.Length == 0) {
                Tracer.Trace(LogLevel.Error, "Ooops, no tips loaded, that's not good");
                return "";
            }
            // Steps from the remembered tip and wraps at both ends: with 3 tips and the last one
            // at index 2, +1 gives 3, which wraps to 0, and -1 from index 0 wraps to 2.
            var lindex = _tipnames.IndexOf(Settings.Default.LastTip) + offset;
            if (lindex >= _tipnames.Length) {
                lindex = 0;
            }

            if (lindex < 0) {
                lindex = _tipnames.Length - 1;
            }

            var nextTip = _tipnames[lindex];
            // Remembering the choice here makes the next step and the next opening continue from
            // it.
            Settings.Default.LastTip = nextTip;
            return nextTip;
        }

        private void nextTipClick(object sender, RoutedEventArgs e) {
            ShopNextTip();
        }

        private void previousTipClick(object sender, RoutedEventArgs e) {
            ShopNextTip(-1);
        }
    }
}
