namespace CyveTix.App.Controls.Views
{
    using CyveTix.App.Constants;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Represents a custom view to show a list of filters per field.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListFilterView : ContentView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListFilterView"/> class.
        /// </summary>
        public ListFilterView()
        {
            // Builds the compiled XAML tree. This view never sets BindingContext, so its bindings
            // only resolve once a parent supplies one.
            this.InitializeComponent();
        }
    }
}
