/*
 * Code-behind for a reusable content view whose layout comes from XAML compiled at build time.
 */
namespace CyveTix.App.Controls.Views {
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class IconLabelButtonView : Xamarin.Forms.ContentView {
        
        public IconLabelButtonView() {
            // Builds the view's child elements from its XAML; without this call the view renders
            // empty.
            this.InitializeComponent();
        }
    }
}
