// Stand-in for Telerik UI for Xamarin's toolbar base (Telerik.XamarinForms.Primitives): a view that
// holds its items.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    public class ToolbarItemBase : Element
    {
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ToolbarItemBase), Color.Default);

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }
    }

    public class ToolbarItem : ToolbarItemBase
    {
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(ToolbarItem), Color.Default);

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }
    }

    /// <summary>
    /// A row of toolbar items. An added item becomes the toolbar's child, so that it takes its
    /// resources from the page.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class RadToolbarBase<T> : View where T : ToolbarItemBase
    {
        public RadToolbarBase()
        {
            Items = new ObservableCollection<T>();
            Items.CollectionChanged += (sender, e) =>
            {
                if (e.OldItems != null)
                {
                    foreach (T item in e.OldItems)
                    {
                        item.Parent = null;
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (T item in e.NewItems)
                    {
                        item.Parent = this;
                    }
                }
            };
        }

        public ObservableCollection<T> Items { get; }
    }
}
