/*
 * Builds the poll option row of the post card in code. CreateVoteItemTemplate returns a
 * DataTemplate that calls CreateVoteItemView once per row, so each option gets its own container,
 * check box and caption. These are bound to the option's VoteItemTappedCommand, IsChecked and
 * Caption.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using CheckBox = Xamarin.Forms.CheckBox;

namespace TorveDor.Social.CellViews
{
    public partial class PostCardCell : BaseViewCell
    {
        private static DataTemplate CreateVoteItemTemplate()
        {
            return new DataTemplate(CreateVoteItemView);
        }

        private static object CreateVoteItemView()
        {
            var container = new ClickableContainer
            {
                AutomationId = "PostCardCell_btnVote"
            };
            // The whole row is the tap target. The inner layout and the check box are
            // InputTransparent, so touches fall through to this container's command.
            container.SetBinding(ClickableContainer.CommandProperty, "VoteItemTappedCommand");
            // The height comes from the DoubleCellHeight dynamic resource rather than a fixed
            // number, so it follows the app's resources.
            container.SetDynamicResource(VisualElement.HeightRequestProperty, "DoubleCellHeight");

            var layout = new StackLayout
            {
                Margin = new Thickness(0, 8),
                Spacing = 4,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                InputTransparent = true
            };

            var checkBox = new CheckBox
            {
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Start
            };
            checkBox.SetDynamicResource(CheckBox.ColorProperty, "AccentColor");
            // TwoWay, so the box shows changes the option's model makes and writes its own state
            // back.
            checkBox.SetBinding(CheckBox.IsCheckedProperty, "IsChecked", BindingMode.TwoWay);
            layout.Children.Add(checkBox);

            // Long captions wrap to at most three lines.
            var caption = new Label
            {
                MaxLines = 3,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "PostCardCell_lblPollCaption"
            };
            caption.SetBinding(Label.TextProperty, "Caption");
            caption.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
            layout.Children.Add(caption);

            container.Children.Add(layout);
            return container;
        }
    }
}
