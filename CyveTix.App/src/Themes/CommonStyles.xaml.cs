/*
 * Code-behind for a XAML-declared resource dictionary, compiled at build time instead of parsed at
 * runtime.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommonStyles : ResourceDictionary    
    {
        public CommonStyles()
        {
            // Fills this dictionary from the paired XAML; without this call it stays empty.
            InitializeComponent();
        }
    }
}
