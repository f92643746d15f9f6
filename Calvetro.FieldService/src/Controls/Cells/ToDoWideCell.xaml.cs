/*
 * A list cell that gets its whole layout from compiled XAML and adds no behavior to BaseViewCell.
 */
using CyveTix.Synergy;
using CyveTix.App.Controls;
using Newtonsoft.Json;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using TorveDor.Request;
using Xamarin.Forms;
using CyveTix.App.Models;

namespace Calvetro.FieldService.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToDoWideCell : BaseViewCell
    {
        public ToDoWideCell()
        {
            // Builds the XAML-declared child views; without this call the cell shows no content.
            InitializeComponent();
        }
    }
}
