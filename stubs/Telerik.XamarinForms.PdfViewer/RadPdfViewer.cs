// Stand-in for Telerik UI for Xamarin's PDF viewer (Telerik.XamarinForms.PdfViewer): a plain view
// that holds the document it shows; nothing draws it here.
using System;
using System.Windows.Input;
using Telerik.Windows.Documents.Fixed.Model;
using Xamarin.Forms;

namespace Telerik.XamarinForms.PdfViewer
{
    /// <summary>A document for the viewer.</summary>
    public class DocumentSource
    {
        DocumentSource(RadFixedDocument document)
        {
            Document = document;
        }

        public RadFixedDocument Document { get; }

        public static implicit operator DocumentSource(RadFixedDocument document) =>
            document == null ? null : new DocumentSource(document);
    }

    public enum LayoutMode
    {
        ContinuousScroll
    }

    /// <summary>Fits the page to the viewer's width; without a drawn page there is nothing to scale.</summary>
    public class FitPageToWidthCommand : ICommand
    {
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
        }
    }

    public class RadPdfViewer : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(DocumentSource), typeof(RadPdfViewer));

        public static readonly BindableProperty LayoutModeProperty =
            BindableProperty.Create(nameof(LayoutMode), typeof(LayoutMode), typeof(RadPdfViewer), LayoutMode.ContinuousScroll);

        /// <summary>The viewer got a new size.</summary>
        public event EventHandler LayoutChanged;

        public DocumentSource Source
        {
            get => (DocumentSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public LayoutMode LayoutMode
        {
            get => (LayoutMode)GetValue(LayoutModeProperty);
            set => SetValue(LayoutModeProperty, value);
        }

        public ICommand FitToWidthCommand { get; set; } = new FitPageToWidthCommand();

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
