/*
 * Exposes a linker-preserved method that runs the Community Toolkit's XCT.Init when called.
 */
using Xamarin.CommunityToolkit.Attributes;

namespace Xamarin.CommunityToolkit.Initializer
{
    [Preserve (Conditional = true, AllMembers = true)]
    internal sealed class XCTInitCaller
    {
        public void CallInit () =>
            Xamarin.CommunityToolkit.Helpers.XCT.Init ();
    }
}
