using System.Windows.Controls;

namespace RenreVia.FrameTransforms.PolarAlignment
{
    /// <summary>
    /// Polar alignment panel (DataContext: PolarAlignViewModel).
    /// </summary>
    public partial class PolarAlignControl : UserControl
    {
        public PolarAlignControl()
        {
            InitializeComponent();
        }
    }
}
