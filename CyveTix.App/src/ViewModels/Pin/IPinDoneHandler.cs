namespace CyveTix.App.ViewModels.Pin
{
	/// <summary>
	/// Called once PIN entry has finished.
	/// </summary>
	public interface IPinDoneHandler
	{
		void PinDone();
	}
}
