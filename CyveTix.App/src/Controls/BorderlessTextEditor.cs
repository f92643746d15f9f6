/*
 * Extends Editor with one bindable flag, CenterText.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// An editor without the platform border.
    /// </summary>
    public class BorderlessTextEditor : Editor
    {
        /// <summary>
        /// Defaults to false; this class stores the flag but never reads it.
        /// </summary>
        public static readonly BindableProperty CenterTextProperty = BindableProperty.Create(nameof(CenterText), typeof(bool), typeof(BorderlessTextEditor), false);

        public bool CenterText
        {
            get => (bool)GetValue(CenterTextProperty);
            set => SetValue(CenterTextProperty, value);
        }

    }
}
