/*
 * Code-behind of NotificationCellView; it only loads the cell's XAML layout.
 */
using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationCellView : BaseViewCell
    {
        public NotificationCellView()
        {
            InitializeComponent();
        }
    }
}
