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
        readonly Action<Exception> _onException;
        readonly bool _continueOnCapturedContext;
        readonly bool _allowsMultipleExecutions;
        int _executionCount;

        public AsyncCommand(Func<Task> execute,
                            Func<object, bool> canExecute = null,
                            Action<Exception> onException = null,
                            bool continueOnCapturedContext = false,
                            bool allowsMultipleExecutions = true)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute ?? (_ => true);
            _onException = onException;
            _continueOnCapturedContext = continueOnCapturedContext;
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

        public async Task ExecuteAsync()
        {
            _executionCount++;
            if (_executionCount == 1 && !_allowsMultipleExecutions)
            {
                RaiseCanExecuteChanged();
            }
            try
            {
                await _execute().ConfigureAwait(_continueOnCapturedContext);
            }
            finally
            {
                _executionCount--;
                if (_executionCount == 0 && !_allowsMultipleExecutions)
                {
                    RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Fire and forget, as a command from the UI is: an exception goes to onException when given,
        /// otherwise it is rethrown.
        /// </summary>
        async void ICommand.Execute(object parameter)
        {
            try
            {
                await ExecuteAsync();
            }
            catch (Exception e) when (_onException != null)
            {
                _onException(e);
            }
        }
    }
}
