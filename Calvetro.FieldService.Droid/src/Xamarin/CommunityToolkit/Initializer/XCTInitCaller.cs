using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// This provides a new tentative method to help Initializing the core library.
    /// </summary>
    /// <remarks>
    /// This should be put in every Platform project like Android, iOS, UWP.
    /// </remarks>
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Calls XCT.Init so the toolkit's platform code is initialized from this platform project.
        /// </summary>
        public void CallInit() => XCT.Init();
    }
}
