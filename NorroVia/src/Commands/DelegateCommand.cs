/*
 * Wraps delegates as WPF commands. The non-generic command takes a parameterless or object-taking
 * action and an optional can-execute guard. The generic command converts the command parameter to
 * T before calling its action. Both raise CanExecuteChanged through
 * CommandManager.RequerySuggested, so WPF requeries them on input, and RaiseCanExecuteChanged
 * forces a requery.
 */
using System;
using System.Windows.Input;

namespace NorroVia.Commands
{
    /// <summary>
    /// ICommand that calls a delegate, optionally guarded by a can-execute delegate.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _executeMethod;
        private readonly Func<bool> _canExecuteMethod;

        public DelegateCommand(Action executeMethod)
            : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            // The parameterless action is adapted to the object signature by ignoring the command
            // parameter.
            _executeMethod = p => executeMethod();
            _canExecuteMethod = canExecuteMethod;
        }

        /// <summary>
        /// This constructor leaves the guard null, so CanExecute returns true.
        /// </summary>
        public DelegateCommand(Action<object> executeMethod)
        {
            _executeMethod = executeMethod;
        }

        /// <summary>
        /// Requery goes through the CommandManager, so the buttons refresh on input as well.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // With no guard the command can always execute.
            return _canExecuteMethod == null || _canExecuteMethod();
        }

        public void Execute(object parameter)
        {
            _executeMethod(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// ICommand that calls a delegate with the command parameter.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod;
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
            // A null parameter becomes default(T), for example 0 for int. Otherwise ChangeType
            // converts it, so a XAML string parameter "3" becomes int 3; a value that cannot be
            // converted throws.
            _executeMethod(parameter == null ? default(T) : (T)Convert.ChangeType(parameter, typeof(T)));
        }
    }
}
