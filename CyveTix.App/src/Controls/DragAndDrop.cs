using System.Windows.Input;
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// An area onto which something is dropped; DropCommand gets what was dropped.
    /// </summary>
    public class DragAndDrop : ContentView
    {
        public static readonly BindableProperty DropCommandProperty = BindableProperty.Create(nameof(DropCommand), typeof(ICommand), typeof(DragAndDrop), null);

        public ICommand DropCommand
        {
            get => (ICommand)GetValue(DropCommandProperty);
            set => SetValue(DropCommandProperty, value);
        }

    }
}
