/*
 * A maps app option that can open navigation to an address, with default flags and an icon.
 */
namespace CyveTix.App.Interfaces
{
	public interface IMapsHandler
	{
		string Caption { get; }

		void NavigateToAddress(string address);

		bool IsCurrentDefault { get; set; }

		bool IsDefault { get; }

		bool CanNavigate { get;  }

		string IconLocation { get; }
	}
}
