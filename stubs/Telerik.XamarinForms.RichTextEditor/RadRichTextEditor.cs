// Stand-in for Telerik UI for Xamarin's rich text editor (Telerik.XamarinForms.RichTextEditor): a
// plain editor that opens an HTML document as its text, takes the user's typing as any editor does,
// and gives the document back as HTML, the typed text a paragraph a line. Nothing draws or formats it here.
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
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

    public class RadRichTextEditor : Editor
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(RichTextSource), typeof(RadRichTextEditor),
                propertyChanged: (editor, oldSource, newSource) => ((RadRichTextEditor)editor).Open((RichTextSource)newSource));

        /// <summary>The text as the document opened, before any typing.</summary>
        string _opened;

        public RichTextSource Source
        {
            get => (RichTextSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        void Open(RichTextSource source)
        {
            var text = Regex.Replace(source?.Html ?? string.Empty, @"<\s*(br|/p|/div|/li|/h\d)\s*/?>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));
            Text = _opened = string.Join("\n", text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        }

        /// <summary>The document as it stands now: the source's while its text is as opened, else the typed text.</summary>
        public Task<string> GetHtmlAsync() => Task.FromResult(Text == _opened
            ? Source?.Html ?? string.Empty
            : string.Concat((Text ?? string.Empty).Split('\n').Where(l => l.Trim().Length > 0).Select(l => "<p>" + WebUtility.HtmlEncode(l.Trim()) + "</p>")));
    }
}

// Imported by the parts; nothing from them is used.
namespace Telerik.XamarinForms.RichTextEditor.Commands { internal static class ImportedNamespace { } }
namespace Telerik.XamarinForms.RichTextEditor.Interactivity { internal static class ImportedNamespace { } }
namespace Telerik.XamarinForms.RichTextEditorRenderer { internal static class ImportedNamespace { } }
