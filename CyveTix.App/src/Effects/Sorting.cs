using Xamarin.Forms;

namespace CyveTix.App.Effects
{
    /// <summary>
    /// Marks whether a row of a reorderable list may be dragged to another place.
    /// </summary>
    public static class Sorting
    {
        public static readonly BindableProperty IsSortableProperty =
            BindableProperty.CreateAttached("IsSortable", typeof(bool), typeof(Sorting), true);

        public static bool GetIsSortable(BindableObject view) => (bool)view.GetValue(IsSortableProperty);

        public static void SetIsSortable(BindableObject view, bool value) => view.SetValue(IsSortableProperty, value);
    }
}
