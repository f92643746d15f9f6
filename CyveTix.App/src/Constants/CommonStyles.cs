/*
 * Defines shared Xamarin.Forms styles for labels, entries, pickers, buttons and a divider grid,
 * each built once as a static field that takes its colors from CalvetroColors, whose static
 * initializer runs on first access from here. A single Style instance can be applied to many
 * elements, so editing one setter changes every control that uses it. Text sizes form a scale: 12
 * for sub labels, 14 for main text and links, 16 for section headers and 18 for emphasis.
 */
using Xamarin.Forms;

namespace CyveTix.App.Constants
{
    public static class CommonStyles
    {
        public static readonly Style PageSectionHeader = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = CalvetroColors.PageTitle},
                new Setter { Property = Label.FontSizeProperty, Value = 16 }
            }
        };

        /// <summary>
        /// A two-unit dark strip: MinimumHeightRequest keeps the layout from squeezing it below 2,
        /// and VerticalOptions Start stops it from filling the rest of its cell. The -10 left and
        /// right margins push it 10 units beyond each side of its container's content area.
        /// </summary>
        public static readonly Style ShadowLine = new Style(typeof(Grid))
        {
            Setters =
            {
                new Setter { Property = Grid.BackgroundColorProperty, Value = CalvetroColors.TwentyPercentBlack},
                new Setter { Property = Grid.MinimumHeightRequestProperty, Value = 2 },
                new Setter { Property = Grid.HeightRequestProperty, Value = 2 },
                new Setter { Property = Grid.VerticalOptionsProperty, Value = LayoutOptions.Start } ,
                new Setter { Property = Grid.MarginProperty, Value = new Thickness(-10, 0, -10, 0) }
            }
        };

        /// <summary>
        /// Font size is chosen once, at type initialization, from Device.Idiom: 18 on phones and 24
        /// on every other idiom, such as tablets or desktop.
        /// </summary>
        public static readonly Style PageTitle = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = CalvetroColors.PageTitle},
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold},
                new Setter { Property = Label.FontSizeProperty, Value = Device.Idiom == TargetIdiom.Phone ? 18 : 24 },
                new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = Xamarin.Forms.TextAlignment.Start }
            }
        };

        public static readonly Style LabelMain = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = CalvetroColors.NeutralSuperDark},
                new Setter { Property = Label.FontSizeProperty, Value = 14 }
            }
        };

        public static readonly Style EntryMain = new Style(typeof(Entry))
        {
            Setters =
            {
                new Setter { Property = Entry.TextColorProperty, Value = CalvetroColors.NeutralSuperDark},
                new Setter { Property = Entry.FontSizeProperty, Value = 14 }
            }
        };

        /// <summary>
        /// Sets only the text color, leaving the font size to the platform default.
        /// </summary>
        public static readonly Style PickerMain = new Style(typeof(Picker))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = CalvetroColors.NeutralSuperDark }
            }
        };

        public static readonly Style LabelEmph = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = CalvetroColors.NeutralSuperDark },
                new Setter { Property = Label.FontSizeProperty, Value = 18 }
            }
        };

        /// <summary>
        /// Uses the lighter NeutralMedium at size 12 for secondary text, set against the
        /// NeutralSuperDark of the main and emphasized styles.
        /// </summary>
        public static readonly Style LabelSub = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = CalvetroColors.NeutralMedium },
                new Setter { Property = Label.FontSizeProperty, Value = 12 }
            }
        };

        /// <summary>
        /// Shares TextLink, which equals BlueMedium, with ButtonLink so that label links and button
        /// links match; the bold weight sets it apart from LabelMain at the same size.
        /// </summary>
        public static readonly Style LabelLink = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = CalvetroColors.TextLink},
                new Setter { Property = Label.FontSizeProperty, Value = 14 },
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
            }
        };

        /// <summary>
        /// Start makes the button only as wide as its content at the start of its layout, rather
        /// than filling the width.
        /// </summary>
        public static readonly Style ButtonLink = new Style(typeof(Button))
        {
            Setters =
            {
                new Setter { Property = Button.TextColorProperty, Value = CalvetroColors.TextLink},
                new Setter { Property = Button.FontSizeProperty, Value = 14 },
                new Setter { Property = Button.HorizontalOptionsProperty, Value = LayoutOptions.Start }
            }
        };
    }
}
