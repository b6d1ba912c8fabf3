/*
 * An invisible form (opacity 0, not in the taskbar) that fills itself with a WPFHostControl
 * holding an AdvancedExposureControl created with null.
 */
using System.Windows;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.UI.Controls;
using RenreVia.UI.Hardware;

namespace RenreVia.UI {
    public partial class WPFPrecacheWindow : System.Windows.Forms.Form {
        public WPFPrecacheWindow() {
            InitializeComponent();
            wpfHost.SetControl(new AdvancedExposureControl(null));
        }

    }
}
