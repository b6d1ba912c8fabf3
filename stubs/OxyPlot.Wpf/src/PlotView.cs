// Stand-in for OxyPlot.Wpf.PlotView (OxyPlot.Wpf): holds a PlotModel and PlotController set from code or
// bindings and attaches itself to the model as its view; it draws nothing.
using System.Windows;

namespace OxyPlot.Wpf
{
    public class PlotView : PlotBase
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, ModelChanged));

        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register(
            nameof(Controller), typeof(IPlotController), typeof(PlotView), new PropertyMetadata(null));

        private readonly PlotController _defaultController = new PlotController();
        private PlotModel _attachedModel;

        public PlotModel Model
        {
            get { return (PlotModel) GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public IPlotController Controller
        {
            get { return (IPlotController) GetValue(ControllerProperty); }
            set { SetValue(ControllerProperty, value); }
        }

        public override PlotModel ActualModel => Model;

        public override IController ActualController => Controller ?? _defaultController;

        private static void ModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (PlotView) d;
            // A model serves one view at a time: the old one is let go before the new one is taken.
            if (view._attachedModel != null)
                ((IPlotModel) view._attachedModel).AttachPlotView(null);
            view._attachedModel = (PlotModel) e.NewValue;
            if (view._attachedModel != null)
            {
                ((IPlotModel) view._attachedModel).AttachPlotView(view);
                view.InvalidatePlot();
            }
        }
    }
}
