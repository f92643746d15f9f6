/*
 * Passes the cell's appearing event on to its binding context, so a bound view model that
 * implements the lifecycle interface can react when the cell appears.
 */
using System.Diagnostics.CodeAnalysis;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Project.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemberListCell : BaseViewCell
    {
        public MemberListCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A null binding context or one of another type fails this check, so nothing is
            // called.
            if (BindingContext is IPageLifeCylceEvents viewModel)
            {
                viewModel.OnAppearing();
            }
        }
    }
}
