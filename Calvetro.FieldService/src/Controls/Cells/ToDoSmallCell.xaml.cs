/*
 * A list cell whose XAML layout is compiled at build time; it adds no behaviour beyond its base
 * cell.
 */
using System.CodeDom.Compiler;
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Controls.Cells {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToDoSmallCell : BaseViewCell
    {
        public ToDoSmallCell ()
        {
            // Builds the child views from the XAML, so it must run before any of them are used.
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }
}
