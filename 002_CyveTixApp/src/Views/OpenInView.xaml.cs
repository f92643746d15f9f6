using CyveTix.App.Services;
using CyveTix.App.Services.Factories;
using CyveTix.Models.TouchPoint;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    public partial class OpenInView : ContentView
    {
        /// <summary>
        /// Loads the layout from its markup at runtime, creating the child elements.
        /// </summary>
        public OpenInView() => InitializeComponent();
    }
}
