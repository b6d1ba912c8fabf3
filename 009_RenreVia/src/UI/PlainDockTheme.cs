using WeifenLuo.WinFormsUI.Docking;

namespace RenreVia.UI
{
    /// <summary>
    /// DockPanelSuite 3.x wants DockPanel.Theme set to a theme of the program's own (its built-in
    /// default theme is refused when content is shown) with every factory of Extender filled in.
    /// No theme package is served here, so this theme takes the package's own default factories
    /// (those of a new DockPanel's theme) and carries the form's designer skin.
    /// </summary>
    public class PlainDockTheme : ThemeBase
    {
        public PlainDockTheme(DockPanelSkin skin = null)
        {
            Skin = skin ?? new DockPanelSkin();
            using (var panel = new DockPanel())
            {
                var defaults = panel.Theme.Extender;
                Extender.AutoHideStripFactory = defaults.AutoHideStripFactory;
                Extender.AutoHideWindowFactory = defaults.AutoHideWindowFactory;
                Extender.DockIndicatorFactory = defaults.DockIndicatorFactory;
                Extender.DockOutlineFactory = defaults.DockOutlineFactory;
                Extender.DockPaneCaptionFactory = defaults.DockPaneCaptionFactory;
                Extender.DockPaneFactory = defaults.DockPaneFactory;
                Extender.DockPaneSplitterControlFactory = defaults.DockPaneSplitterControlFactory;
                Extender.DockPaneStripFactory = defaults.DockPaneStripFactory;
                Extender.DockWindowFactory = defaults.DockWindowFactory;
                Extender.FloatWindowFactory = defaults.FloatWindowFactory;
                Extender.PaneIndicatorFactory = defaults.PaneIndicatorFactory;
                Extender.PanelIndicatorFactory = defaults.PanelIndicatorFactory;
                Extender.WindowSplitterControlFactory = defaults.WindowSplitterControlFactory;
            }
        }
    }
}
