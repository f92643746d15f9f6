/*
 * Shows a PDF in a Telerik PdfViewer, and after each viewer layout change switches it to
 * continuous scrolling and fits the page to its width.
 */
using Telerik.XamarinForms.PdfViewer;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SSRSPreviewView
    {
        public SSRSPreviewView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A fresh fit-to-width command is assigned on each binding context change, and
            // PdfViewer_LayoutChanged executes it.
            this.pdfViewer.FitToWidthCommand = new FitPageToWidthCommand();
        }

        private async void PdfViewer_LayoutChanged(object sender, System.EventArgs e)
        {
            this.pdfViewer.LayoutMode = LayoutMode.ContinuousScroll;

            // Fitting to width runs 400 ms after the layout mode is set.
            await System.Threading.Tasks.Task.Delay(400);

            this.pdfViewer.FitToWidthCommand.Execute(this);
        }
    }
}
