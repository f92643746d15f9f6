/*
 * A Xamarin.Forms page whose constructor only loads its XAML-defined content.
 */
using CyveTix.App.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.HourEntry
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
