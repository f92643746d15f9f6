// Stand-in for Xamarin.CommunityToolkit (XCT.Init, the toolkit's XAML namespace and the namespaces the parts import).
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        /// <summary>
        /// Called once per assembly so that the toolkit's assembly is loaded; there is nothing to set up here.
        /// </summary>
        public static void Init()
        {
        }
    }
}

namespace Xamarin.CommunityToolkit.Attributes
{
    using System;

    /// <summary>Keeps a type through the linker; only read by the linker.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}

// Namespaces the parts import without using any of their types.
namespace Xamarin.CommunityToolkit.Extensions { internal static class ImportedNamespace { } }
namespace Xamarin.CommunityToolkit.Markup { internal static class ImportedNamespace { } }
namespace Xamarin.CommunityToolkit.Converters { internal static class ImportedNamespace { } }
namespace Xamarin.CommunityToolkit.UI.Views.Options { internal static class ImportedNamespace { } }
