using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using RenreVia.ViewModels;

namespace RenreVia.UI.Adverts
{
    /// <summary>
    /// The advert at the foot of the camera control panel: the AdvertViewModel's image of the
    /// panel's ControlFormViewModel, shown while AdvertVisibility is true; a click opens its link.
    /// </summary>
    public class WPFAdvertControl : UserControl
    {
        public WPFAdvertControl()
        {
            var image = new Image { Stretch = System.Windows.Media.Stretch.Uniform, MaxHeight = 80, Cursor = Cursors.Hand };
            image.SetBinding(Image.SourceProperty, new Binding("AdvertViewModel.ImageSource"));
            image.MouseLeftButtonUp += ImageOnMouseLeftButtonUp;
            Content = image;
            SetBinding(VisibilityProperty, new Binding("AdvertVisibility") { Converter = new BooleanToVisibilityConverter() });
        }

        private void ImageOnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var url = (DataContext as ControlFormViewModel)?.AdvertViewModel?.LinkUrl;
            if (!string.IsNullOrEmpty(url))
                Process.Start(url);
        }
    }
}
