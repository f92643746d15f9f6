/*
 * A list cell built on BaseViewCell, with its whole layout taken from the paired compiled XAML.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPostEntityCellView : BaseViewCell
    {
        public NewPostEntityCellView()
        {
            // Builds the controls declared in the XAML; named elements stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
