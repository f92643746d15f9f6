/*
 * Code-behind for a XAML view that, on iOS only, scrolls a newly focused element into view inside
 * editorScroller.
 */
using System;
using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
    public partial class RemarksView : ContentView
    {
        public RemarksView()
        {
            InitializeComponent();
        }

        private async void MyServiceRemarks_Focused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The 500 ms await lets the focus event return before the scroll runs.
                await System.Threading.Tasks.Task.Delay(500);
                // MakeVisible scrolls only as far as needed; false turns off animation.
                await editorScroller.ScrollToAsync(e.VisualElement, ScrollToPosition.MakeVisible, false);
            }
        }
    }
}
