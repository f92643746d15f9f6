/*
 * Code-behind for a compiled-XAML content view that lets callers jump its list straight to a given
 * survey cell.
 */
using TorveDor.Survey.Controls.Cells.CellModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyQAView : ContentView
    {
        public SurveyQAView()
        {
            InitializeComponent();
        }
        
        public void ScrollToTop(BaseSurveyCellModel cell)
        {
            // Start puts the cell at the list's top edge, and false makes the jump instant rather
            // than animated.
            List.ScrollTo(cell, ScrollToPosition.Start, false);
        }
    }
}
