// Stand-in for the Composite (Prism) DelegateCommand<T> that the host shell ships.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _Execute;
        private readonly Func<T, bool> _CanExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _CanExecute == null || _CanExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _Execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
