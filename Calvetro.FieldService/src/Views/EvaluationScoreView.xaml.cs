/*
 * Code-behind for a Xamarin.Forms view whose content comes entirely from its XAML markup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
    public partial class EvaluationScoreView : ContentView
    {
        #region Constructor
        /// <summary>Constructor.</summary>
        public EvaluationScoreView()
        {
            // Loads the XAML-declared controls; without this call the view stays empty.
            this.InitializeComponent();
        }
        #endregion
    }
}
