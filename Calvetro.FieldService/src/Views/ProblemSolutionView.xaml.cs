/*
 * Code-behind for a XAML content view that only loads its markup.
 */
using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
    public partial class ProblemSolutionView : ContentView
    {
        public ProblemSolutionView()
        {
            InitializeComponent();
        }
    }
}
