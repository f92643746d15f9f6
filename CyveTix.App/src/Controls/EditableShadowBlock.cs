/*
 * A Grid that carries only bindable values, a fill color and a mandatory flag, for a platform
 * renderer to read; it has no drawing or logic of its own.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// The background of an editable field; the platform renderer marks mandatory fields.
    /// </summary>
    public class EditableShadowBlock : Grid
    {
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(EditableShadowBlock), Color.Default);

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        /// <summary>
        /// Defaults to false, so fields count as optional unless they are marked.
        /// </summary>
        public static readonly BindableProperty IsMandatoryProperty = BindableProperty.Create(nameof(IsMandatory), typeof(bool), typeof(EditableShadowBlock), false);

        public bool IsMandatory
        {
            get => (bool)GetValue(IsMandatoryProperty);
            set => SetValue(IsMandatoryProperty, value);
        }

    }
}
