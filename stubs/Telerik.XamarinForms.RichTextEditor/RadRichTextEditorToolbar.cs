// Stand-in for Telerik UI for Xamarin's rich text editor toolbar and its items: plain views that
// hold the editor they act on. Nothing draws them here.
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;

namespace Telerik.XamarinForms.RichTextEditor
{
    public class RadRichTextEditorToolbar : RadToolbarBase<RichTextEditorToolbarItem>
    {
        public static readonly BindableProperty RichTextEditorProperty =
            BindableProperty.Create(nameof(RichTextEditor), typeof(RadRichTextEditor), typeof(RadRichTextEditorToolbar));

        public static readonly BindableProperty AutoGenerateItemsProperty =
            BindableProperty.Create(nameof(AutoGenerateItems), typeof(bool), typeof(RadRichTextEditorToolbar), true);

        public RadRichTextEditor RichTextEditor
        {
            get => (RadRichTextEditor)GetValue(RichTextEditorProperty);
            set => SetValue(RichTextEditorProperty, value);
        }

        /// <summary>Whether the toolbar makes its own items; the parts add theirs and turn it off.</summary>
        public bool AutoGenerateItems
        {
            get => (bool)GetValue(AutoGenerateItemsProperty);
            set => SetValue(AutoGenerateItemsProperty, value);
        }
    }

    public class RichTextEditorToolbarItem : Primitives.ToolbarItem
    {
    }

    public class BoldToolbarItem : RichTextEditorToolbarItem { }
    public class ItalicToolbarItem : RichTextEditorToolbarItem { }
    public class UnderlineToolbarItem : RichTextEditorToolbarItem { }
    public class StrikethroughToolbarItem : RichTextEditorToolbarItem { }
    public class AlignLeftToolbarItem : RichTextEditorToolbarItem { }
    public class BulletingToolbarItem : RichTextEditorToolbarItem { }
    public class NumberingToolbarItem : RichTextEditorToolbarItem { }
    public class IndentToolbarItem : RichTextEditorToolbarItem { }
    public class OutdentToolbarItem : RichTextEditorToolbarItem { }
    public class UndoToolbarItem : RichTextEditorToolbarItem { }
    public class RedoToolbarItem : RichTextEditorToolbarItem { }
}
