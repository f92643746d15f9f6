/*
 * Defines a view cell with no logic of its own; its constructor loads the paired XAML layout.
 */
namespace TorveDor.Request.HourEntry.Controls.CellViews
{
    #region

    using CyveTix.App.Controls;
    using Xamarin.Forms;

    #endregion

    public partial class PublicHolidayCell : BaseViewCell
    {
        public PublicHolidayCell()
        {
            this.InitializeComponent();
        }
    }
}
