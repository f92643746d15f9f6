/*
 * Wraps one call that initializes the Xamarin Community Toolkit.
 */
namespace Xamarin.CommunityToolkit.Initializer
{
	internal sealed class XCTInitCaller
	{
		public void CallInit() { Xamarin.CommunityToolkit.Helpers.XCT.Init(); }
	}
}
