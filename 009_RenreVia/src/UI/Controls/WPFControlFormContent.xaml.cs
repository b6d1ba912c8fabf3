/*
 * Hides the view model's advert two seconds after the scroll viewer's vertical scrollbar becomes
 * visible, and stops the timer if the scrollbar goes away first. Wheel scrolling is replaced by
 * moving the vertical offset by the wheel delta.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using RenreVia.ViewModels;

namespace RenreVia.UI.Controls
{
    public partial class WPFControlFormContent
    {
        private DispatcherTimer _timer;
        public WPFControlFormContent()
        {
            InitializeComponent();
            // A computed property raises no change event, so the property descriptor supplies the
            // change notification.
            DependencyPropertyDescriptor.FromProperty(ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, typeof(ScrollViewer)).AddValueChanged(scrollViewer, ScrollViewerVerticalScrollBarVisibilityChanged);
        }

        private void ScrollViewerVerticalScrollBarVisibilityChanged(object sender, EventArgs eventArgs)
        {
            var v= (ControlFormViewModel)DataContext;
            // Skips once the advert is hidden or while the control has zero width.
            if (!v.AdvertVisibility||ActualWidth==0)
                return;
            if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                _timer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(2d)};
                _timer.Start();
                _timer.Tick+=(s,args)=>
                {
                    _timer.Stop();
                    v.AdvertVisibility = false;
                };
            }
            else
                _timer?.Stop();
        }

        private void ScrollViewer_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            // Wheel up gives a positive delta, so an offset of 300 with a delta of 120 becomes
            // 180, scrolling up.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
