namespace Xamarin.CommunityToolkit.Initializer
{
	internal sealed class XCTInitCaller
	{
		/// <summary>
		/// Runs the Community Toolkit helper initialisation when it is called.
		/// </summary>
		public void CallInit() => Xamarin.CommunityToolkit.Helpers.XCT.Init();
	}
}
