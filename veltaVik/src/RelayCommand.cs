/*
 * Wraps an Action as an ICommand for WPF bindings: Execute calls the action, CanExecute returns
 * true for any parameter, and handlers added to CanExecuteChanged are forwarded to
 * CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;

namespace veltaVik
{
    /// <summary>
    /// A command that runs the given action; it can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;

        public RelayCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }
}
