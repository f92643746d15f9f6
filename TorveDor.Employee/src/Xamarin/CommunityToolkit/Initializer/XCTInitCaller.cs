/*
 * Exposes one instance method that calls the Xamarin Community Toolkit initializer.
 */
namespace Xamarin.CommunityToolkit.Initializer
{
	internal sealed class XCTInitCaller
	{
		public void CallInit()
		{
			Xamarin.CommunityToolkit.Helpers.XCT.Init();
		}
	}
}
