using System;
using System.Windows.Input;

namespace RenreVia.Base
{
    /// <summary>
    /// An ICommand made from two delegates: one says whether the command can run, the other runs
    /// it. The owner calls SendCanExecuteChanged when the answer of the first may have changed.
    /// </summary>
    public class LambdaCommand : ICommand
    {
        private readonly Func<object, bool> _canExecute;
        private readonly Action<object> _execute;

        public LambdaCommand(Func<object, bool> canExecute, Action<object> execute)
        {
            _canExecute = canExecute;
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute?.Invoke(parameter);
        }

        public void SendCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
