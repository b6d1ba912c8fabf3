/*
 * A WinForms user control that embeds one WPF UserControl through an ElementHost. It sizes itself
 * from the content's pixel size and minimum size, and when TrackHeight is set it follows the
 * content's height. Both constructors route the content through SetControl, which also hooks
 * disposal so that a disposable DataContext is disposed along with the host. GetElementPixelSize
 * converts WPF device-independent units to pixels using the element's presentation source, or a
 * temporary one while the element is not yet shown.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Forms.Integration;
using System.Windows.Controls;

namespace RenreVia.UI {
    public sealed partial class WPFHostControl : System.Windows.Forms.UserControl {
        /// <summary>
        /// Checked at each WPF size change. The three-argument constructor sets it before
        /// SetControl so that the first sizing honours it.
        /// </summary>
        public bool TrackHeight { get; set; }

        private UserControl _wpfControl;

        public WPFHostControl(UserControl wpfControl, string name, bool trackHeight = false) {
            TrackHeight = trackHeight;
            InitializeComponent();
            SetControl(wpfControl);
            Text = name;
            MinimumSize = new System.Drawing.Size(0, (int) wpfControl.MinHeight);
        }

        private void WpfControlOnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs) {
            if (TrackHeight) {
                PresentationSource source = PresentationSource.FromVisual(_wpfControl);
                // The scale is 1 when the content is not yet in a window. At 144 DPI the scale is
                // 1.5, so a height of 200 becomes 300 pixels.
                double scaleY = source?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;
                int NewHeight = (int) (sizeChangedEventArgs.NewSize.Height * scaleY);
                Height = NewHeight;
                elementHost1.Height = Height;
            }
        }

        public WPFHostControl() {
            InitializeComponent();
        }

        public void SetControl(UserControl wpfControl) {
            _wpfControl = wpfControl;
            elementHost1.Child = wpfControl;
            _wpfControl = wpfControl;
            // size control to element size
            Size elementSize = GetElementPixelSize(wpfControl);
            // The height comes from the measured pixel size, while the minimum size comes from the
            // content's unscaled MinWidth and MinHeight.
            Height = (int) elementSize.Height;
            Disposed += OnDisposed;
            _wpfControl.SizeChanged += WpfControlOnSizeChanged;
            MinimumSize = new System.Drawing.Size((int) wpfControl.MinWidth, (int) wpfControl.MinHeight);

            if (TrackHeight) {
                // The content's declared WPF Height is used here without DPI scaling.
                int NewHeight = (int) _wpfControl.Height;
                Height = NewHeight;
                elementHost1.Height = Height;
            }
        }

        private void OnDisposed(object sender, EventArgs eventArgs) {
            (_wpfControl?.DataContext as IDisposable)?.Dispose();
        }

        public static System.Windows.Size GetElementPixelSize(UIElement element) {
            Matrix transformToDevice;
            PresentationSource source = PresentationSource.FromVisual(element);
            if (source != null) {
                transformToDevice = source.CompositionTarget.TransformToDevice;
            } else {
                // A temporary source supplies a device transform for an element not yet shown, and
                // it is disposed once the transform has been read.
                using (var source2 = new HwndSource(new HwndSourceParameters())) {
                    transformToDevice = source2.CompositionTarget.TransformToDevice;
                }
            }
            // Measures with unlimited space only while DesiredSize is still empty, which yields
            // the element's natural size.
            if (element.DesiredSize == new System.Windows.Size()) {
                element.Measure(new System.Windows.Size(Double.PositiveInfinity,
                                                        Double.PositiveInfinity));
            }
            // Transforming a vector applies the scale alone: 100×50 at a scale of 1.25 gives
            // 125×62.5.
            return (System.Windows.Size) transformToDevice.Transform((Vector) element.DesiredSize);
        }

        private void WPFHostControl_Load(object sender,
                                         EventArgs e) {
        }

        private void WPFHostControl_Resize(object sender,
                                           EventArgs e) {
        }
    }
}
