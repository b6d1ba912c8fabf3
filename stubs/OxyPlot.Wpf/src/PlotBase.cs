// Stand-in for OxyPlot.Wpf.PlotBase (OxyPlot.Wpf): a plain WPF control that is a plot view of OxyPlot.Core;
// it keeps the model, controller and cursors but draws nothing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OxyPlot.Wpf
{
    public abstract class PlotBase : Control, IPlotView
    {
        protected PlotBase()
        {
            PanCursor = Cursors.Hand;
            ZoomRectangleCursor = Cursors.SizeNWSE;
            ZoomHorizontalCursor = Cursors.SizeWE;
            ZoomVerticalCursor = Cursors.SizeNS;
        }

        public Cursor PanCursor { get; set; }
        public Cursor ZoomRectangleCursor { get; set; }
        public Cursor ZoomHorizontalCursor { get; set; }
        public Cursor ZoomVerticalCursor { get; set; }

        public abstract PlotModel ActualModel { get; }

        public abstract IController ActualController { get; }

        Model IView.ActualModel => ActualModel;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        public virtual void InvalidatePlot(bool updateData = true)
        {
            var model = ActualModel as IPlotModel;
            model?.Update(updateData);
        }

        public void SetCursorType(CursorType cursorType)
        {
            switch (cursorType)
            {
                case CursorType.Pan: Cursor = PanCursor; break;
                case CursorType.ZoomRectangle: Cursor = ZoomRectangleCursor; break;
                case CursorType.ZoomHorizontal: Cursor = ZoomHorizontalCursor; break;
                case CursorType.ZoomVertical: Cursor = ZoomVerticalCursor; break;
                default: Cursor = Cursors.Arrow; break;
            }
        }

        /// <summary>
        /// The tracker and zoom-rectangle calls do nothing here, whereas OxyPlot.Wpf draws them
        /// over the plot.
        /// </summary>
        public void HideTracker()
        {
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        public void SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }
    }
}
