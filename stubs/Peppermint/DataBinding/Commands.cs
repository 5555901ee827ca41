// Stand-in for Peppermint DataBinding's ICommand and DelegateCommand (data-binding stand-in).
using System;

namespace Peppermint.DataBinding
{
    /// <summary>
    /// What a button binder runs when tapped; a button stays disabled while CanExecute is false.
    /// </summary>
    public interface ICommand
    {
        bool CanExecute();

        void Execute();
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// With no canExecute the command can always run.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute()
        {
            return _canExecute == null || _canExecute();
        }

        /// <summary>
        /// Runs the action. Checking CanExecute is the caller's part, as a button does.
        /// </summary>
        public void Execute()
        {
            _execute();
        }
    }
}
