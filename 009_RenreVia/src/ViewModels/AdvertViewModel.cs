/*
 * Chooses an advert image and link each time the application reports updated devices, and exposes
 * them as WPF dependency properties for binding. Branding entries for the current devices are
 * preferred, with the full branding list as fallback and a built-in default when both are missing
 * or empty. The choice is a weighted random pick, with weights depending on the current culture.
 * Property updates run on the UI thread, because dependency properties belong to that thread.
 */
using System;
using System.Threading;
using System.Windows;
using RenreVia.Base;
using RenreVia.Models;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using Application = RenreVia.Models.Application;


namespace RenreVia.ViewModels
{
    public class AdvertViewModel : DependencyObject
    {
        private readonly Application _application;
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(AdvertViewModel),
                                        new PropertyMetadata(null));

        public string Image { get; set; }

        public static readonly DependencyProperty LinkUrlProperty =
            DependencyProperty.Register("LinkUrl", typeof(string), typeof(AdvertViewModel),
                                        new PropertyMetadata(null));

        public AdvertViewModel(Application application)
        {
            _application = application;
            // The subscription is made in the constructor, so no advert is chosen until the first
            // DevicesUpdated event.
            _application.DevicesUpdated += ApplicationOnDevicesUpdated;
        }

        private void ApplicationOnDevicesUpdated(object sender, EventArgs eventArgs)
        {
            UpdateAdvert(_application.GetBrandingInfo(), _application.GetAllBrandingInfo());
        }

        private void UpdateAdvert(System.Collections.Generic.List<BrandingInfo> brandingInfo, System.Collections.Generic.List<BrandingInfo> allBrandingInfos)
        {
            var linkUrl = "http://www.alvara.com/";
            var imageName = "ZWO_LOGO.png";
            // Chooses the source in priority order: branding for the current devices, then all
            // branding, then the defaults set above. A null list and an empty list are treated the
            // same.
            if (brandingInfo != null && brandingInfo.Any())
            {
                var info = SelectRandom(brandingInfo);
                imageName = info.ResourceUri;
                linkUrl = info.SiteUrl;
            }
            else if (allBrandingInfos != null && allBrandingInfos.Any())
            {
                var info = SelectRandom(allBrandingInfos);
                imageName = info.ResourceUri;
                linkUrl = info.SiteUrl;
            }

            // Setting dependency properties is reserved to the object's owning thread, so both
            // values are assigned inside RunInUIThread.
            this.RunInUIThread(() =>
                {
                    try
                    {
                        // LinkUrl is assigned before the bitmap is built. If the image fails to
                        // load, the exception is only traced, and the new link stays next to the
                        // old image.
                        LinkUrl = linkUrl;
                        var image = new BitmapImage(new Uri(string.Format("pack://application:,,,/RenreVia;component/Images/{0}", imageName),
                                                            UriKind.Absolute));
                        // Freezing makes the bitmap read-only, so it can be shared across threads.
                        image.Freeze();
                        ImageSource = image;
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceException("Loading advert bitmap", ex);
                    }
                });
        }

        private static BrandingInfo SelectRandom(System.Collections.Generic.List<BrandingInfo> items)
        {
            // Weights depend on the current culture name, so the same entries can be weighted
            // differently per culture.
            var cultureName = Thread.CurrentThread.CurrentCulture.Name;
            int totalWeight = items.Sum(x => x.GetWeighting(cultureName));
            // Subtracting each weight in turn picks an entry with probability weight/total. With
            // weights 1 and 3, Next(4) gives 0 to 3: a value of 0 goes below zero at the first
            // item, and 1, 2 or 3 go below zero at the second.
            int random = new Random().Next(totalWeight);
            foreach (var item in items)
            {
                random -= item.GetWeighting(cultureName);
                if (random < 0)
                {
                    return item;
                }
            }
            // Reached only when no subtraction goes below zero. For example, when every weight is
            // 0, Next(0) returns 0 and the last item is chosen.
            return items.Last();
        }

        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)GetValue(ImageSourceProperty);
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }

        public string LinkUrl
        {
            get
            {
                return (string)GetValue(LinkUrlProperty);
            }
            set
            {
                SetValue(LinkUrlProperty, value);
            }
        }
    }
}
