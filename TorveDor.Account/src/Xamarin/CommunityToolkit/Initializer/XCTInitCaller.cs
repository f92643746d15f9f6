using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.Initializer;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// A class for calling init from deep inside another project's full build dependency tree
    /// </summary>
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Calling this forces a reference to the toolkit so its initialization runs in projects
        /// that use it indirectly.
        /// </summary>
        public void CallInit()
        {
            XCT.Init();
        }
    }
}
