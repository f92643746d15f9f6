// Stand-in for Xamarin.CommunityToolkit.ObjectModel.AsyncCommand.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    /// <summary>
    /// An ICommand that runs an async delegate. Unless multiple executions are allowed, the command
    /// can't execute while a run is still going.
    /// </summary>
    public class AsyncCommand : ICommand
    {
        readonly Func<Task> _execute;
        readonly Func<object, bool> _canExecute;
        readonly bool _allowsMultipleExecutions;
        int _executionCount;

        public AsyncCommand(Func<Task> execute, Func<object, bool> canExecute = null, bool allowsMultipleExecutions = true)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute ?? (_ => true);
            _allowsMultipleExecutions = allowsMultipleExecutions;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            if (!_allowsMultipleExecutions && _executionCount > 0)
            {
                return false;
            }
            return _canExecute(parameter);
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>Fire and forget, as a command from the UI is; an exception is rethrown.</summary>
        public async void Execute(object parameter)
        {
            _executionCount++;
            if (!_allowsMultipleExecutions)
            {
                RaiseCanExecuteChanged();
            }
            try
            {
                await _execute();
            }
            finally
            {
                _executionCount--;
                if (!_allowsMultipleExecutions)
                {
                    RaiseCanExecuteChanged();
                }
            }
        }
    }
}
