/*
 * Wraps a delegate pair as a WPF ICommand. Execute runs the action with the binding parameter, and
 * CanExecute asks the optional predicate.
 */
using System;
using System.Windows.Input;

namespace MVVMBase
{
    public class CommandBase : ICommand
    {
        #region Fields

        const string executeCmdError = "Cannot run command!";
        private readonly Action<object> _executeCommand;
        private readonly Func<object, bool> _canExecuteCommand;

        #endregion // Fields

        #region Constructors

        public CommandBase(Action<object> executeCommand) : this(executeCommand, null)
        {
        }

        public CommandBase(Action<object> executeCommand, Func<object, bool> canExecuteCommand)
        {
            // A null action is refused at construction, so every instance has something to run.
            if (executeCommand == null)
                throw new ArgumentNullException(executeCmdError);

            _executeCommand = executeCommand;
            _canExecuteCommand = canExecuteCommand;
        }
        #endregion // Constructor
        /// <summary>
        /// Change notices are delegated to CommandManager.RequerySuggested, so WPF re-queries
        /// CanExecute on its own triggers rather than on a call from this class.
        /// </summary>
        event EventHandler ICommand.CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Implementation of ICommand member, wraps _canExecuteCommand
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled.
            return _canExecuteCommand == null ? true : _canExecuteCommand(parameter);
        }

        /// <summary>
        /// Implementation of ICommand member, wraps _executeCommand
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            if (_executeCommand != null)
                _executeCommand(parameter);
        }
    }
}
