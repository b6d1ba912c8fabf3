/*
 * Picks, by the property-control interfaces a camera control implements, the view model the
 * control panel shows for it. Controls with their own interface are wrapped for WPF, WinForms ones
 * inside a WindowsFormsHost, and the nested provider passes messages from a WPF control's
 * interface to the application.
 */
using System.Windows.Forms.Integration;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.ViewModels
{
    public sealed partial class ControlFormViewModel
    {
        /// <summary>
        /// The view model the panel shows for one camera control, picked by what the control is;
        /// null for a control the panel has no view for.
        /// </summary>
        private object CreateViewModel(IBasePropertyControl control)
        {
            // Cases are tested top to bottom and the first match wins, so a control with its own
            // interface gets CustomControlViewModel even if it is also numeric; reordering cases
            // changes which view a control gets.
            switch (control)
            {
                case IWPFUIProvidingPropertyControl wpf:
                    // Only the WPF path hands the control a provider through which it can show a
                    // message.
                    return new CustomControlViewModel(control, wpf.GetUserControl(new MessageBoxUIProvider(_application)));
                case IUIProvidingPropertyControl winForms:
                    return new CustomControlViewModel(control, new WindowsFormsHost { Child = winForms.GetUserControl() });
                case ICommandControl command:
                    return new CommandButtonViewModel(command);
                case IDiscreteValuePropertyControl discrete:
                    return new DiscreteValueViewModel(discrete, _application);
                case IExposurePropertyControl exposure:
                    return new ExposureViewModel(exposure);
                case IIntPropertyControl intControl:
                    return new IntValueViewModel(intControl);
                case IDoublePropertyControl doubleControl:
                    return new DoubleValueViewModel(doubleControl);
                // These three share one display-only view that shows the control's ValueAsString
                // text.
                case IIntReadOnlyPropertyControl _:
                case IDoubleReadOnlyPropertyControl _:
                case IStringPropertyControl _:
                    return new ReadOnlyValueViewModel(control);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Lets a control's own user interface report a message through the program.
        /// </summary>
        private sealed class MessageBoxUIProvider : IUIProvider
        {
            private readonly Models.Application _application;

            public MessageBoxUIProvider(Models.Application application)
            {
                _application = application;
            }

            public void ShowMessageBox(string message)
            {
                _application.ShowMessageBox(message);
            }
        }
    }
}
