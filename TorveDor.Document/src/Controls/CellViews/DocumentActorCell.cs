/*
 * A list cell view that takes its layout from its paired XAML, compiled at build time.
 */
using System.Diagnostics.CodeAnalysis;

using CyveTix.App.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentActorCell : BaseViewCell
    {
        /// <summary>
        /// Builds the child views declared in the XAML.
        /// </summary>
        public DocumentActorCell() => InitializeComponent();
    }
}
