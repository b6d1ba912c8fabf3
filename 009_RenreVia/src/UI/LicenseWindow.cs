using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using RenreVia.Base;

namespace RenreVia.UI
{
    /// <summary>
    /// Licence information (WPF): each licensed feature with whether the licence manager
    /// (LicenseProxy.Instance) lets it be used, asked without any prompt of its own, and a button
    /// that shows the manager's own licence information.
    /// </summary>
    public class LicenseWindow : Window
    {
        public LicenseWindow()
        {
            Title = LicenseProxy.ProductName + " Licence";
            Width = 520;
            Height = 480;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var features = new ListView();
            var grid = new GridView();
            grid.Columns.Add(new GridViewColumn { Header = "Feature", DisplayMemberBinding = new System.Windows.Data.Binding("Name"), Width = 330 });
            grid.Columns.Add(new GridViewColumn { Header = "Status", DisplayMemberBinding = new System.Windows.Data.Binding("Status"), Width = 140 });
            features.View = grid;
            // Every public static FeatureInfo property of FeatureInfo is listed, so a newly
            // declared feature appears here without changes. Each status is asked once, when the
            // window is built.
            features.ItemsSource = typeof(FeatureInfo).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(FeatureInfo))
                .Select(p => (FeatureInfo)p.GetValue(null))
                .Select(f => new
                {
                    Name = f.FeatureName,
                    Status = LicenseProxy.Instance.CanUseFeatureNoDemoNoUI(f) ? "Licensed" : "Not licensed"
                })
                .ToList();

            var details = new Button { Content = "Licence details...", HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(8, 2, 8, 2) };
            details.Click += (s, e) => LicenseProxy.Instance.ShowLicenseInfo();
            // IsCancel lets Escape close the window too.
            var close = new Button { Content = "Close", IsCancel = true, MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right };
            close.Click += (s, e) => Close();

            // Without this the last button would stretch over the free width.
            var buttons = new DockPanel { Margin = new Thickness(0, 8, 0, 0), LastChildFill = false };
            DockPanel.SetDock(details, Dock.Left);
            DockPanel.SetDock(close, Dock.Right);
            buttons.Children.Add(details);
            buttons.Children.Add(close);

            var root = new DockPanel { Margin = new Thickness(8) };
            // Buttons are docked to the bottom first, so the list, as the last child, fills the
            // rest.
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(features);
            Content = root;
        }
    }
}
