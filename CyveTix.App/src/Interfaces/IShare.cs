/*
 * Opens sharing with a title, message and file path, plus optional commands for confirming or
 * cancelling.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyveTix.App.Interfaces
{
	public interface IShare
    {
        Task Share(string title, string message, string filePath, Command okCommand = null, Command cancelCommand = null);
    }
}
