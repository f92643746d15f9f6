// Stand-in for Rg.Plugins.Popup.Popup (the platform set-up) and the namespace Rg.Plugins.Popup.Extensions, which the parts import.
namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// Called by the Android head with its activity and bundle (kept untyped, so that shared code
        /// doesn't depend on the Android stand-in). The popup stack needs no platform set-up here.
        /// </summary>
        public static void Init(object context, object bundle = null)
        {
        }
    }
}

namespace Rg.Plugins.Popup.Extensions { internal static class ImportedNamespace { } }
namespace Rg.Plugins.Popup.Views { internal static class ImportedNamespace { } }
