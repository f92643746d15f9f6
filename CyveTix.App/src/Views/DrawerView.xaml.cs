/*
 * Shows a popup whose framed area hosts a replaceable content view over a translucent backdrop.
 * The backdrop color comes from the "TransparentMedium" application resource and is applied at
 * construction and again on each "ThemeChanged" message until the page disappears. CenterSize
 * sizes the frame and centers it.
 */
#pragma warning restore CS0105

using System;
using System.Runtime.CompilerServices;
using CyveTix.App.ViewModels.BaseClasses;
using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace CyveTix.App.Views {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class DrawerView : PopupPage {
        public DrawerView() {
            InitializeComponent();
            SetBackgroundColor();
            
            // Re-reads the backdrop resource when an IThemeChanged sender posts "ThemeChanged", so
            // the overlay follows the active theme.
            MessagingCenter.Subscribe<Interfaces.IThemeChanged>(this, "ThemeChanged", (sender) => {
                SetBackgroundColor();
            });
        }
        
        protected override void OnDisappearing() {
            base.OnDisappearing();
            
            // Removes the constructor's subscription, so theme changes stop recoloring this page
            // once it disappears.
            MessagingCenter.Unsubscribe<Interfaces.IThemeChanged>(this, "ThemeChanged");
        }
        
        public void SetBackgroundColor() {
            // The cast throws if the key is missing or holds a non-Color value.
            Color backdropColor = (Color)Xamarin.Forms.Application.Current.Resources["TransparentMedium"];
            ThePage.BackgroundColor = backdropColor;
        }

        public ContentView CurrentView {
            get {
                // Yields null when the hosted content is not a ContentView.
                return TheView.Content as ContentView;
            }

            set {
                if(Equals(TheView, value)) {
                    return;
                }
                
                TheView.Content = value;
                OnPropertyChanged("CurrentView");
            }
        }
        
        public void CenterSize(double width, double height, bool ignoreVertical = false) {
            // A value of -1 leaves that dimension unchanged; for example, CenterSize(300, -1) sets
            // the width to 300 and keeps the existing height requests.
            if(width != -1) {
                TheFrame.WidthRequest = TheFrame.MinimumWidthRequest = width;
            }
            
            if(height != -1 && !ignoreVertical) {
                TheFrame.HeightRequest = TheFrame.MinimumHeightRequest = height;
            }

            TheFrame.Margin = new Thickness(0);
            TheStack.Margin = new Thickness(0);
            
            TheFrame.HorizontalOptions = LayoutOptions.Center;
            if(!ignoreVertical) {
                TheFrame.VerticalOptions = LayoutOptions.Center;
            }
        }
    }
}
