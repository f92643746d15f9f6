using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;

namespace Calvetro.SelfService.Cells.CellViews
{
    /// <summary>
    /// A cell to display timeOff salary.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalaryCell : BaseViewCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SalaryCell"/> class.
        /// </summary>
        public SalaryCell()
        {
            // Builds the card from the compiled XAML; Number, Subject and Date bind to the row's
            // BindingContext.
            InitializeComponent();
        }
    }
}
