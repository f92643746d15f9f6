/*
 * Code-behind for a view built from compiled XAML; its constructor just loads that markup.
 */
#pragma warning disable RCS1018 // Add accessibility modifiers.
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using TorveDor.Request.Controls.Cells.CellModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentCell
    {
        public AttachmentCell()
        {
            // Named XAML elements stay null until this generated call runs, so it must come first.
            InitializeComponent();
        }
    }
}
