/*
 * Adapts one ICommandControl to a bindable button: the name and button text are copied once at
 * construction, and Command forwards clicks to the control.
 */
using System;

using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using System.ComponentModel;

namespace RenreVia.ViewModels
{
    public sealed class CommandButtonViewModel : System.IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        private readonly ICommandControl _property;

        public CommandButtonViewModel(ICommandControl property)
        {
            _property = property;
            Name = _property.Name.DisplayName;
            ButtonText = _property.ButtonText;
            // CanExecute reads the control's Enabled on every query; Execute calls the control
            // with IntPtr.Zero as its argument.
            Command = new LambdaCommand((o) => _property.Enabled, (o) => _property.Execute(IntPtr.Zero) );
        }

        public LambdaCommand Command { get; private set; }

        public string ButtonText { get; set; }

        public string Name { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {

        }
    }
}
