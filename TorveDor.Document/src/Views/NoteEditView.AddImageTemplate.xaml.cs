/*
 * Defines a data template for a fixed-size tappable tile with a centred SVG icon; the icon stream
 * and tap command bind by property name against the generated view's binding context.
 */
using CyveTix.App.Views;
using CyveTix.App.Controls;
using TorveDor.Document.ViewModels;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    public partial class NoteEditView : NoteEditContentView
    {
        private static DataTemplate CreateAddImageTemplate()
        {
            // The factory runs on each content creation, so every item gets fresh views instead of
            // shared instances.
            return new DataTemplate(() =>
            {
                var addIcon = new CalvetroSvgIcon
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                addIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, nameof(NoteEditViewModel.AddImageSource));
                addIcon.SetValue(CalvetroSvgIcon.SizeProperty, 32);
                // Dynamic resources make this colour and the tile background follow their keys if
                // the resource dictionary changes at run time.
                addIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "IconColor");

                // Start alignment keeps the 80 by 120 size instead of stretching to the parent.
                var addButton = new ClickableContainer
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 120d,
                    WidthRequest = 80d,
                    AutomationId = "NoteEditView_btnAdd"
                };
                addButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "NeutralSuperLight");
                addButton.SetBinding(ClickableContainer.CommandProperty, nameof(NoteEditViewModel.AddImageCommand));
                addButton.Children.Add(addIcon);

                var container = new Grid();
                container.Children.Add(addButton);
                return container;
            });
        }
    }
}
