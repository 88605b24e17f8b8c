/*
 * Adapts an execute delegate and an optional can-execute predicate to ICommand for WPF command
 * bindings.
 */
using System;
using System.Windows.Input;
using System.Windows;

namespace TelvoZo
{
    public class RelayCommand : ICommand
    {
        Action<object> execute;
        Func<object, bool> canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Subscribers are attached to CommandManager.RequerySuggested, so WPF re-queries
        /// CanExecute on its own input and focus changes rather than this class raising the event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate, the command is always enabled.
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
