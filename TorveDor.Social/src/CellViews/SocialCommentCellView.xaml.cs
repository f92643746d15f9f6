/*
 * Code-behind for a list cell, built from compiled XAML, that derives from NonTappableViewCell.
 */
using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SocialCommentCellView : NonTappableViewCell
    {
        public SocialCommentCellView()
        {
            // Builds the views declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
