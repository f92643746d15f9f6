/*
 * States of a progress overlay and the contract of its view model. Completed and Initialized are
 * Tasks, so callers can await those points instead of polling the state.
 */
using System.Threading.Tasks;
using CyveTix.App.ViewModels.BaseClasses;

namespace CyveTix.App.ViewModels
{
	public enum ProgressOverlayState
	{
		Undefined,
		Opened,
		Failed,
		Completed
	}

	public interface IProgressOverlayViewModel
	{
		Task Close(bool animated = true);

		ProgressOverlayParameter Parameter { get; set; }

		/// <summary>
		/// Await this to continue once the overlay has completed.
		/// </summary>
		Task Completed { get; }

        Task Initialized { get; }
    }
}
