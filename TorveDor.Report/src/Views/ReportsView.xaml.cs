/*
 * Xamarin.Forms content view whose layout comes entirely from its compiled XAML.
 */
namespace TorveDor.Report.Views {
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ReportsView : Xamarin.Forms.ContentView {
        
        public ReportsView() {
            // Builds the XAML-declared children; named elements stay null before this call.
            this.InitializeComponent();
        }
    }
}
