/*
 * Code-behind for a XAML-defined content view that adds no behaviour beyond loading its compiled
 * XAML.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Request.HourEntry.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.HourEntry.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HourEntryFullCardView : ContentView
    {
        public HourEntryFullCardView()
        {
            // Builds the element tree declared in XAML; without this call the view would show
            // nothing.
            InitializeComponent();
        }
    }
}
