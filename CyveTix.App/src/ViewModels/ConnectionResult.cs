/*
 * Pairs a success flag with an error message; both stay settable after construction.
 */
namespace CyveTix.App.ViewModels
{
    public class ConnectionResult
    {
        public string ErrorMessage { get; set; }

        public bool Result { get; set; }

        /// <summary>
        /// Takes the flag first, then the message.
        /// </summary>
        public ConnectionResult(bool result, string errorMessage)
        {
            ErrorMessage = errorMessage;
            Result = result;
        }
    }
}
