/*
 * Base view cell with no logic of its own; the constructor builds its content from XAML through
 * InitializeComponent.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Controls.Cells
{
    public partial class ConfigurationCell : BaseViewCell
    {
        public ConfigurationCell()
        {
            InitializeComponent();
        }
    }
}
