/*
 * Code-behind for a list cell derived from BaseViewCell, whose layout comes from compiled XAML.
 */
using CyveTix.App.Constants;

using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentCell : CyveTix.App.Controls.BaseViewCell
    {
        /// <summary>
        /// InitializeComponent builds the XAML-declared controls; without it the cell shows
        /// nothing.
        /// </summary>
        public AttachmentCell() => InitializeComponent();
    }
}
