/*
 * Code-behind for a control whose constructor builds it from its XAML, which is compiled ahead of
 * time.
 */
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessibilityHighlight
    {
        public AccessibilityHighlight() => InitializeComponent();
    }
}
