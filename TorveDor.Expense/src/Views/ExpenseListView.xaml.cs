/*
 * Hosts a XAML-compiled view and hands its named list control to callers so they can work with it
 * directly.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;

namespace TorveDor.Expense.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpenseListView : ContentView
    {
        public ExpenseListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the XAML-named element, which InitializeComponent in the constructor assigns.
        /// </summary>
        public BaseListView GetListView()
        {
            return TheList;
        }
    }
}
