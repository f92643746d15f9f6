// Stand-in for Telerik UI for Xamarin's rich text editor (Telerik.XamarinForms.RichTextEditor): a
// plain view that holds an HTML document and gives it back; nothing draws or edits it here.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telerik.XamarinForms.RichTextEditor
{
    /// <summary>The document an editor opens.</summary>
    public class RichTextSource
    {
        RichTextSource(string html)
        {
            Html = html;
        }

        public string Html { get; }

        public static RichTextSource FromString(string html) => new RichTextSource(html ?? string.Empty);
    }

    public class RadRichTextEditor : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(RichTextSource), typeof(RadRichTextEditor));

        public RichTextSource Source
        {
            get => (RichTextSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>The document as it stands now: the source's, as the editor opened it.</summary>
        public Task<string> GetHtmlAsync() => Task.FromResult(Source?.Html ?? string.Empty);
    }
}

// Imported by the parts; nothing from them is used.
namespace Telerik.XamarinForms.RichTextEditor.Commands { internal static class ImportedNamespace { } }
namespace Telerik.XamarinForms.RichTextEditor.Interactivity { internal static class ImportedNamespace { } }
namespace Telerik.XamarinForms.RichTextEditorRenderer { internal static class ImportedNamespace { } }
