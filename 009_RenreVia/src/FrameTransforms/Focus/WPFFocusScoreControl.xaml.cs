using System.Windows.Controls;

namespace RenreVia.FrameTransforms.Focus
{
    /// <summary>
    /// Focus score panel: current and best score, settings, and the score history and
    /// score-by-focuser-position graphs (DataContext: FocusScoreViewModel).
    /// </summary>
    public partial class WPFFocusScoreControl : UserControl
    {
        public WPFFocusScoreControl()
        {
            InitializeComponent();
        }
    }
}
