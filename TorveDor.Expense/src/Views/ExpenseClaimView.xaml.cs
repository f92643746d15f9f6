/*
 * Code-behind for a Xamarin.Forms content view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace TorveDor.Expense.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpenseClaimView : Xamarin.Forms.ContentView
    {
        public ExpenseClaimView()
        {
            // Builds the XAML-declared children; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
