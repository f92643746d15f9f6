/*
 * Builds the row template that ListFilterView shows for each filter item: a three-column grid with
 * an icon and active marker on the left, a caption plus a value editor in the middle, and a clear
 * button on the right, over a bottom separator line. Every visible state comes from bindings to
 * properties of the item the row is bound to, such as Caption, IsActive and the Is...Visible
 * flags. Edits flow back through two-way bindings to SelectedPickerIndex, SelectedTextValue and
 * SelectedBoolValue. Taps go to the item's shared ButtonCommand or to ClearCommand, so the row
 * holds no filter state of its own. Colors, sizes and styles are looked up by resource key at
 * runtime.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Views
{
    public partial class ListFilterView : ContentView
    {
        #region Private methods

        /// <summary>
        /// Returns a DataTemplate whose factory runs once per displayed item, so each row gets its
        /// own control tree and every binding below resolves against that row's BindingContext, not
        /// against the ListFilterView.
        /// </summary>
        private DataTemplate CreateFilterItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Columns are Auto, Star, Auto: the icon and clear columns take their content's
                // width and the middle column takes the rest. The fixed height of 80 is the row
                // the separator line is pushed to the bottom of.
                var itemGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    ColumnSpacing = 0,
                    HeightRequest = 80
                };

                // Filter icon
                var filterIcon = new CalvetroSvgIcon
                {
                    Margin = new Thickness(16, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                // Dynamic resources follow the current resource dictionaries, so replacing
                // "SmallIconSize" or "NeutralDark" at runtime updates rows that already exist
                // without rebuilding the template.
                filterIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
                filterIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralDark");
                filterIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "Icon");
                // No column is set, so the icon lands in column 0.
                itemGrid.Children.Add(filterIcon);

                // Active marker
                var activeMarker = new BorderedCircle
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(8, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    WidthRequest = 16,
                    HeightRequest = 16
                };
                // Also in column 0 and added after the icon, so the marker is drawn over the icon,
                // 8 from the left edge against the icon's 16; it shows only while the item's
                // IsActive is true.
                activeMarker.SetBinding(VisualElement.IsVisibleProperty, "IsActive");
                activeMarker.SetValue(BorderedCircle.HasBorderProperty, true);
                activeMarker.SetValue(BorderedCircle.BorderWidthProperty, 2);
                // The 2-wide border takes the page background color, so a ring of that color
                // separates the filled dot from the icon drawn under it.
                activeMarker.SetDynamicResource(BorderedCircle.BorderColorProperty, "PageBackground");
                activeMarker.SetDynamicResource(BorderedCircle.FillColorProperty, "SecundaryAccentColor");
                itemGrid.Children.Add(activeMarker);

                // Caption and value
                var contentStack = new StackLayout
                {
                    Margin = new Thickness(16, 4),
                    Spacing = 4,
                    VerticalOptions = LayoutOptions.Center
                };
                // Caption and value editor take the Star middle column.
                Grid.SetColumn(contentStack, 1);

                var captionLabel = new Label { AutomationId = "ListFilterView_lblFilterCaption" };
                captionLabel.SetBinding(Label.TextProperty, "Caption");
                // A value set by binding outranks a setter for the same property in a style, so
                // CaptionColor wins over any text color the FieldHeader style sets.
                captionLabel.SetBinding(Label.TextColorProperty, "CaptionColor");
                captionLabel.SetDynamicResource(VisualElement.StyleProperty, "FieldHeader");
                contentStack.Children.Add(captionLabel);

                // Every value editor below is added to this grid without rows or columns, so all
                // of them share one cell; which appears depends on the item's IsPickerVisible,
                // IsTextVisible, IsNumberVisible, IsCheckboxVisible, IsRangeVisible and
                // IsBrowserVisible, and if several are true they overlap with later-added ones on
                // top.
                var valueGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };

                // Margin differs per platform: 8 above and below on iOS, pulled out 4 to the left
                // and right on Android, zero elsewhere.
                var filterPicker = new Picker
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    AutomationId = "ListFilterView_pickerFilter",
                    Margin = Device.RuntimePlatform == Device.iOS
                        ? new Thickness(0, 8)
                        : Device.RuntimePlatform == Device.Android
                            ? new Thickness(-4, 0)
                            : default(Thickness)
                };
                filterPicker.SetBinding(VisualElement.IsVisibleProperty, "IsPickerVisible");
                filterPicker.SetDynamicResource(Picker.FontSizeProperty, "FontSize14");
                filterPicker.SetBinding(Picker.ItemsSourceProperty, "PickerItems");
                // TwoWay writes the user's choice back to SelectedPickerIndex as a position in
                // PickerItems; a picker with no selection reports -1.
                filterPicker.SetBinding(Picker.SelectedIndexProperty, "SelectedPickerIndex", BindingMode.TwoWay);
                valueGrid.Children.Add(filterPicker);

                var textEntry = new BorderlessEntry
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    AutomationId = "ListFilterView_txtEntry"
                };
                // Each entry the template creates subscribes this view's BorderlessEntry_Focused
                // handler, so every row's entry holds a reference to the ListFilterView through
                // the delegate.
                textEntry.Focused += BorderlessEntry_Focused;
                textEntry.SetBinding(VisualElement.IsVisibleProperty, "IsTextVisible");
                // Typed text is written back to SelectedTextValue through the TwoWay binding.
                textEntry.SetBinding(Entry.TextProperty, "SelectedTextValue", BindingMode.TwoWay);
                textEntry.SetDynamicResource(Entry.FontSizeProperty, "FontSize14");
                textEntry.SetDynamicResource(Entry.TextColorProperty, "NeutralSuperDark");
                valueGrid.Children.Add(textEntry);

                // Number
                var numberGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
                // Visibility sits on the wrapping grid, so the button and label inside hide with
                // it.
                numberGrid.SetBinding(VisualElement.IsVisibleProperty, "IsNumberVisible");

                var numberButton = new ClickableContainer
                {
                    HeightRequest = 40,
                    AutomationId = "ListFilterView_btnNumber"
                };
                // No CommandParameter is set, so ButtonCommand receives null for a number tap,
                // unlike the range buttons below.
                numberButton.SetBinding(ClickableContainer.CommandProperty, "ButtonCommand");

                var numberLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    AutomationId = "ListFilterView_lblNumber"
                };
                // Number is shown read-only; no binding in the row writes it back.
                numberLabel.SetBinding(Label.TextProperty, "Number");
                numberLabel.SetDynamicResource(VisualElement.StyleProperty, "EditableFieldLabel");
                numberButton.Children.Add(numberLabel);
                numberGrid.Children.Add(numberButton);
                valueGrid.Children.Add(numberGrid);

                // Checkbox
                var checkboxGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
                checkboxGrid.SetBinding(VisualElement.IsVisibleProperty, "IsCheckboxVisible");

                var checkSwitch = new Switch
                {
                    Margin = new Thickness(0, 4, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    AutomationId = "ListFilterView_chkButton"
                };
                // Toggling the switch writes the new state back to SelectedBoolValue.
                checkSwitch.SetBinding(Switch.IsToggledProperty, "SelectedBoolValue", BindingMode.TwoWay);
                checkboxGrid.Children.Add(checkSwitch);
                valueGrid.Children.Add(checkboxGrid);

                // Range
                var rangeGrid = new Grid
                {
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                // Range layout: min button in column 0 by default (Auto), the dash in column 1
                // (Auto), the max button in column 2 (Star), so the max end takes the remaining
                // width.
                rangeGrid.SetBinding(VisualElement.IsVisibleProperty, "IsRangeVisible");

                var rangeMinButton = new ClickableContainer { AutomationId = "ListFilterView_btnRangeMin" };
                rangeMinButton.SetBinding(ClickableContainer.CommandProperty, "ButtonCommand");
                // The literal "RangeMin" or "RangeMax" is passed as the parameter so one
                // ButtonCommand can serve both ends of the range. The command must recognize these
                // calvetro strings.
                rangeMinButton.SetValue(ClickableContainer.CommandParameterProperty, "RangeMin");

                var rangeMinLabel = new Label
                {
                    Margin = new Thickness(0, 0, 16, 0),
                    VerticalOptions = LayoutOptions.Center,
                    AutomationId = "ListFilterView_lblRangeMin"
                };
                // The label's right margin of 16 keeps the min value clear of the dash.
                rangeMinLabel.SetBinding(Label.TextProperty, "RangeMin");
                rangeMinLabel.SetDynamicResource(VisualElement.StyleProperty, "EditableFieldLabel");
                rangeMinButton.Children.Add(rangeMinLabel);
                rangeGrid.Children.Add(rangeMinButton);

                var rangeSeparatorLabel = new Label
                {
                    Text = "-",
                    VerticalOptions = LayoutOptions.Center,
                    AutomationId = "ListFilterView_txtEditableField"
                };
                // Without this the dash would share column 0 with the min button and be drawn over
                // it.
                Grid.SetColumn(rangeSeparatorLabel, 1);
                rangeSeparatorLabel.SetDynamicResource(VisualElement.StyleProperty, "EditableFieldLabel");
                rangeGrid.Children.Add(rangeSeparatorLabel);

                var rangeMaxButton = new ClickableContainer { AutomationId = "ListFilterView_btnRangeMax" };
                rangeMaxButton.SetBinding(ClickableContainer.CommandProperty, "ButtonCommand");
                rangeMaxButton.SetValue(ClickableContainer.CommandParameterProperty, "RangeMax");
                Grid.SetColumn(rangeMaxButton, 2);

                var rangeMaxLabel = new Label
                {
                    Margin = new Thickness(16, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    AutomationId = "ListFilterView_lblRangeMax"
                };
                // The max label's left margin of 16 mirrors the min label's right margin, so the
                // dash sits with equal space on both sides.
                rangeMaxLabel.SetBinding(Label.TextProperty, "RangeMax");
                rangeMaxLabel.SetDynamicResource(VisualElement.StyleProperty, "EditableFieldLabel");
                rangeMaxButton.Children.Add(rangeMaxLabel);
                rangeGrid.Children.Add(rangeMaxButton);
                valueGrid.Children.Add(rangeGrid);

                // Browser
                var browserGrid = new Grid
                {
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                browserGrid.SetBinding(VisualElement.IsVisibleProperty, "IsBrowserVisible");

                var browseButton = new ClickableContainer { AutomationId = "ListFilterView_btnBrowse" };
                // Like the number button, browse passes no parameter, so ButtonCommand gets null
                // here as well; a number tap and a browse tap cannot be told apart from the
                // parameter alone.
                browseButton.SetBinding(ClickableContainer.CommandProperty, "ButtonCommand");

                var browserLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    AutomationId = "ListFilterView_lblEditableField"
                };
                browserLabel.SetDynamicResource(VisualElement.StyleProperty, "EditableFieldLabel");
                // BrowserDisplayValue is shown read-only inside the tappable container.
                browserLabel.SetBinding(Label.TextProperty, "BrowserDisplayValue");
                browseButton.Children.Add(browserLabel);
                browserGrid.Children.Add(browseButton);
                valueGrid.Children.Add(browserGrid);

                contentStack.Children.Add(valueGrid);
                // The stack was placed in column 1 before its children were built, so it lands in
                // the Star column once added.
                itemGrid.Children.Add(contentStack);

                // Clear button
                var clearButton = new ClickableContainer
                {
                    VerticalOptions = LayoutOptions.Center,
                    AutomationId = "ListFilterView_btnClear"
                };
                // Clearing runs through its own ClearCommand, separate from ButtonCommand, so the
                // editors' command never sees a clear tap.
                clearButton.SetBinding(ClickableContainer.CommandProperty, "ClearCommand");
                clearButton.SetBinding(VisualElement.IsVisibleProperty, "IsClearButtonVisible");
                // Goes in the Auto third column, at the row's right edge.
                Grid.SetColumn(clearButton, 2);

                var clearIcon = new CalvetroSvgIcon { Margin = new Thickness(16) };
                clearIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "ClearIcon");
                clearIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralSuperDark");
                clearIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
                clearButton.Children.Add(clearIcon);
                itemGrid.Children.Add(clearButton);

                var separatorLine = new SeparatorLine { VerticalOptions = LayoutOptions.End };
                // Spanning all three columns draws the line under icon, content and clear button
                // alike; with VerticalOptions End it sits at the bottom of the 80-high row.
                Grid.SetColumnSpan(separatorLine, 3);
                itemGrid.Children.Add(separatorLine);

                // The grid is the root of one row; the template calls the factory again for each
                // further item.
                return itemGrid;
            });
        }

        #endregion
    }

}
