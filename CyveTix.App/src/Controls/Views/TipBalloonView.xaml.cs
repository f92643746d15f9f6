/*
 * Limits the balloon's Border to 400 units wide the first time the view is laid out wider than
 * that.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TipBalloonView : ContentView
    {
        /// <summary>
        /// Once set, it stops the width cap from being applied again; nothing clears it.
        /// </summary>
        private bool _widthCorrected;

        public TipBalloonView()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // For example, a width of 520 sets the Border to 400, while 400 or less leaves it
            // alone.
            if (width > 400 && !_widthCorrected)
            {
                Border.WidthRequest = 400;
                _widthCorrected = true;
            }
            
            base.OnSizeAllocated(width, height);
        }

        private void Border_OnSizeChanged(object sender, EventArgs e)
        {
        }
    }
}
