using System.Windows.Input;

namespace CyveTix.App.Controls
{
    public static class CommandExtensions
    {
        /// <summary>
        /// Runs the command when it can run with this parameter.
        /// </summary>
        public static void ExecuteCommandIfPossible(this ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
