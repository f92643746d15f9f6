/*
 * Wraps the static XCT.Init call in an instance method, so code holding an XCTInitCaller can
 * trigger it.
 */
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Initializer
{
    #region Hotreload Starter Code
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            XCT.Init();
        }
    }
    #endregion Hotreload Starter Code
}
