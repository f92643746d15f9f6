/*
 * Code-behind for a Xamarin.Forms resource dictionary; its constructor loads the entries declared
 * in the paired XAML file.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Themes
{
    public partial class SynergyDarkTheme : ResourceDictionary
    {
        public SynergyDarkTheme()
        {
#pragma warning disable EX0007 // Do not call InitializeComponent in constructors
            InitializeComponent();
#pragma warning restore EX0007 // Do not call InitializeComponent in constructors
        }
    }
}
