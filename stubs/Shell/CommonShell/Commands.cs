// Stand-in for the host shell's command helper (AspenTech.Visualisation.Controls.Support.Commands.RelayActionCommand<T>).
using System;
using System.Windows.Input;

namespace AspenTech.Visualisation.Controls.Support.Commands
{
    public class RelayActionCommand<T> : ICommand
    {
        private readonly Action<T> _Execute;

        public RelayActionCommand(Action<T> execute)
        {
            _Execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _Execute((T)parameter);
        }
    }
}
