// Stand-in for the Composite (Prism) DelegateCommand<T> that the host shell ships. CanExecuteChanged
// is raised on the thread that made the command, as the user interface needs.
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _Execute;
        private readonly Func<T, bool> _CanExecute;
        private readonly Dispatcher _Dispatcher = Dispatcher.CurrentDispatcher;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _CanExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _Execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
            {
                return;
            }
            if (_Dispatcher.CheckAccess())
            {
                handler(this, EventArgs.Empty);
            }
            else
            {
                _Dispatcher.BeginInvoke(handler, this, EventArgs.Empty);
            }
        }
    }
}
