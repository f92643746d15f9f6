/*
 * Shows a PdfView with the Android PDF viewer library: a single native PDFView is made with the
 * renderer, set as the element's Content, and reloaded from the element's Data bytes. Zoom limits
 * and data are applied when an element is first attached and kept in step through property
 * changes. Page spacing and fit-to-width are read each time a document loads.
 */
using System.ComponentModel;
using Android.Content;
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Com.Github.Barteksc.Pdfviewer;
using Com.Github.Barteksc.Pdfviewer.Util;
using CyveTix.App.Controls;
using CyveTix.App.Droid.Helpers;

[assembly: ExportRenderer(typeof(PdfView), typeof(CyveTix.App.Droid.ControlRenderers.PdfViewRenderer))]
namespace CyveTix.App.Droid.ControlRenderers
{
  internal sealed class PdfViewRenderer : VisualElementRenderer<PdfView>
  {

    /// <summary>
    /// Created once in the constructor with a transparent background and reused for every load.
    /// </summary>
    private PDFView pdfView;

    public PdfViewRenderer(Context context) : base(context)
    {
      pdfView = new PDFView(context, null);
      pdfView.SetBackgroundColor(Color.Transparent);
    }

    protected override void OnElementChanged(ElementChangedEventArgs<PdfView> e)
    {
      base.OnElementChanged(e);

      // Setup runs only on first attachment, when there is no old element.
      if (e.OldElement != null || Element == null) return;

      if (pdfView != null)
      {
        pdfView.MaxZoom = (float)e.NewElement.MaximumZoom;
        pdfView.MinZoom = (float)e.NewElement.MinimumZoom;
      }

      // ToView wraps the native view as a Forms view so it can be placed as the element's Content.
      e.NewElement.Content = pdfView?.ToView();

      // Light gray padding of 8 frames the pages.
      e.NewElement.Padding = new Thickness(8.0);
      e.NewElement.BackgroundColor = Xamarin.Forms.Color.LightGray;

      RenderPdf(e.NewElement);
    }

    protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.OnElementPropertyChanged(sender, e);

      if(Element != null)
      {
        if (e.PropertyName == PdfView.MinimumZoomProperty.PropertyName)
        {
          pdfView.MinZoom = (float)Element.MinimumZoom;
        }
        else if (e.PropertyName == PdfView.MaximumZoomProperty.PropertyName)
        {
          pdfView.MaxZoom = (float)Element.MaximumZoom;
        }
        else if (e.PropertyName == PdfView.DataProperty.PropertyName)
        {
          // New Data reloads the whole document; a change to PageSpacing alone does not trigger a
          // reload.
          RenderPdf(Element);
        }
      }
    }

    private void RenderPdf(PdfView pv)
    {
      // With null Data, whatever was loaded before stays on screen.
      if(pv.Data != null)
      {
        // Annotations are drawn, pages are scaled to the view width, and PageSpacing is truncated
        // to an int.
        pdfView?.FromBytes(pv.Data)
                .EnableAnnotationRendering(true)
                .Spacing((int)pv.PageSpacing)
                .PageFitPolicy(FitPolicy.Width)
                .Load();
      }
    }
  }
}
