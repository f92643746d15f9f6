/*
 * Code-behind for a XAML view compiled at build time, which only loads its markup when
 * constructed.
 */
using CyveTix.App.Controls;
using CyveTix.App.ViewModels;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreView
    {
        public MoreView()
        {
            InitializeComponent();
        }
    }
}
