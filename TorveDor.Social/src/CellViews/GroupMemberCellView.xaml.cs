/*
 * Code-behind for a view whose layout lives in a paired XAML file, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupMemberCellView : CyveTix.App.Controls.BaseViewCell
    {
        public GroupMemberCellView()
        {
            
            // Builds the controls declared in the XAML; without this call they are never created.
            InitializeComponent();
        }
    }
}
