/*
 * Wraps a delegate as a WPF ICommand so that view models can bind controls to methods.
 * Availability comes from an optional predicate and is re-read only when RaiseCanExecuteChanged is
 * called, because nothing here subscribes to CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;

namespace RevitPluginCore.Commands
{
    /// <summary>
    /// Команда, выполняющая переданное действие
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The parameterless action is wrapped in a lambda that discards the command parameter, so
        /// both constructors fill the same delegate field.
        /// </summary>
        public RelayCommand(Action execute)
            : this(_ => execute())
        {
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// With no predicate the command is always executable.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => _execute(parameter);

        /// <summary>
        /// Сообщает привязанным элементам, что доступность команды могла измениться
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
