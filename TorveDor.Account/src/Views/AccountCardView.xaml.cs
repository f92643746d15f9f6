/*
 * Shrinks a logo as the card's scroll view scrolls down, hiding it near the bottom of its range,
 * and restores it when scrolled back to the top.
 */
using CyveTix.App.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountCardView : ContentView
    {
        public AccountCardView()
        {
            InitializeComponent();
        }

        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            double pos = Math.Round(e.ScrollY, 1);
            if (pos > 0)
            {
                // Example: at 100 the logo becomes 108 by 108; beyond 160 the height would fall
                // under 48, so only the height is zeroed.
                if (208 - pos >= 48)
                {
                    logimg.HeightRequest = 208 - pos;
                    logimg.WidthRequest = logimg.HeightRequest;
                }
                else
                    logimg.HeightRequest = 0;
            }
            else if (pos <= 0)
            {
                // Reset logo size to default
                logimg.HeightRequest = 208;
                // Width follows height to keep the logo square.
                logimg.WidthRequest = logimg.HeightRequest;
            }
        }
    }
}
