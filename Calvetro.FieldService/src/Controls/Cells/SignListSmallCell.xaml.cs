using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Controls.Cells
{
    /// <summary>
    /// Signments cell.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignListSmallCell : BaseViewCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SignListSmallCell"/> class.
        /// </summary>
        public SignListSmallCell()
        {
            // Builds the compiled XAML layout; without it the cell is empty. Its bindings resolve
            // against each row's binding context.
            InitializeComponent();
        }
    }
}
