/*
 * Code-behind for a compiled-XAML cell view derived from BaseViewCell, which loads its markup when
 * constructed.
 */
using System.CodeDom.Compiler;
using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace TorveDor.Account.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPersonCellView : BaseViewCell
    {
        public ContactPersonCellView()
        {
            // Builds the child controls declared in the matching XAML; without this call the cell
            // has no content.
            InitializeComponent();
        }
    }
}
