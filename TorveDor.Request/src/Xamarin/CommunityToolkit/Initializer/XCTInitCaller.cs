/*
 * Exposes an instance method that runs the Xamarin Community Toolkit initialisation, XCT.Init.
 */
using CyveTix.App.Helpers;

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
