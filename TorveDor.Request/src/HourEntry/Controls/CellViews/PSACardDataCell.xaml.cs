using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.HourEntry.Controls.CellViews
{
    /// <summary>
    /// XAML for PSACardDataCell - For viewing cell with icon on left side, caption above value, and arrow on right
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PSACardDataCell : CyveTix.App.Controls.BaseViewCell
    {
        public PSACardDataCell()
        {
            // Builds the XAML layout, whose bindings read Icon, Caption, Value, IsChevronVisible
            // and ChevronIcon from the BindingContext.
            InitializeComponent();
        }
	}
}
