namespace CyveTix.App.Interfaces
{
	/// <summary>
	/// Unregisters push for the given platform identifier.
	/// </summary>
	public interface IPushUnregistrator
	{
		void Unregister(object pushIdentifier);
	}
}
