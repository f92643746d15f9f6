// The phone's screen, read as text: stands in for what a user sees and touches. It walks the
// Xamarin.Forms pages on show (an open alert, else the top popup, else the top modal page, else the
// main page down through flyout, navigation and tabs) and numbers each visible element that a user
// reads or touches: labels, entries, buttons, switches, pickers, list rows (realised from the lists'
// templates), toolbar items, the flyout menu, tabs and tappable containers. It also plays the
// platform's alert dialogs (DisplayAlert, DisplayActionSheet, DisplayPromptAsync). Runs on the main
// thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
    sealed class Screen
    {
        /// <summary>
        /// Lists and collections are cut off at this many rows, whereas the platform's lists let a
        /// user scroll through every row; later rows are replaced by a "… more rows" label.
        /// </summary>
        const int MaxRows = 100;

        /// <summary>An element on the screen: how it reads, and what a tap or typing does to it.</summary>
        public sealed class Element
        {
            public string Text;
            public Action Tap;
            public Action<string> Type;
        }

        sealed class Dialog
        {
            public string Title;
            public string Message;
            public string Placeholder;
            public string Value;
            public bool HasEntry;
            public List<(string Text, Action Answer)> Buttons = new List<(string, Action)>();
            public Action Cancel;
        }

        readonly List<Dialog> _dialogs = new List<Dialog>();
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _rows = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        readonly object _subscriber = new object();

        /// <summary>The elements of the screen last read; null once the app has moved on.</summary>
        public List<Element> Elements { get; set; }

        public void ListenForDialogs()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(_subscriber, Page.AlertSignalName, (page, alert) =>
            {
                var dialog = new Dialog { Title = alert.Title, Message = alert.Message, Cancel = () => alert.SetResult(false) };
                if (alert.Accept != null)
                {
                    dialog.Buttons.Add((alert.Accept, () => alert.SetResult(true)));
                }

                dialog.Buttons.Add((alert.Cancel, dialog.Cancel));
                _dialogs.Add(dialog);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(_subscriber, Page.ActionSheetSignalName, (page, sheet) =>
            {
                var dialog = new Dialog { Title = sheet.Title, Cancel = () => sheet.SetResult(sheet.Cancel) };
                foreach (var button in new[] { sheet.Destruction }.Concat(sheet.Buttons ?? Enumerable.Empty<string>()).Append(sheet.Cancel).Where(b => b != null))
                {
                    dialog.Buttons.Add((button, () => sheet.SetResult(button)));
                }

                _dialogs.Add(dialog);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(_subscriber, Page.PromptSignalName, (page, prompt) =>
            {
                var dialog = new Dialog { Title = prompt.Title, Message = prompt.Message, HasEntry = true, Placeholder = prompt.Placeholder, Value = prompt.InitialValue, Cancel = () => prompt.SetResult(null) };
                dialog.Buttons.Add((prompt.Accept, () => prompt.SetResult(dialog.Value)));
                dialog.Buttons.Add((prompt.Cancel, dialog.Cancel));
                _dialogs.Add(dialog);
            });
        }

        public void StopListening()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(_subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(_subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(_subscriber, Page.PromptSignalName);
        }

        /// <summary>Back closes an open alert as its cancel button does; false when none is open.</summary>
        public bool CancelDialog()
        {
            var dialog = _dialogs.LastOrDefault();
            if (dialog == null)
            {
                return false;
            }

            _dialogs.Remove(dialog);
            dialog.Cancel();
            return true;
        }

        /// <summary>
        /// Marks the pages on show as rendered, as a platform renderer does when it attaches: only
        /// then does a page send its alerts. True if a page was new to the screen.
        /// </summary>
        public bool Attach(Application application)
        {
            var attached = false;
            var main = application?.MainPage;
            var roots = main == null ? Enumerable.Empty<Page>() : new[] { main }.Concat(main.Navigation.ModalStack).Concat(PopupNavigation.Instance.PopupStack);
            foreach (var page in roots.SelectMany(Chain))
            {
                if (!page.IsPlatformEnabled)
                {
                    page.IsPlatformEnabled = true;
                    attached = true;
                }
            }

            return attached;
        }

        /// <summary>A page and the pages shown in it, down through flyout, navigation and tabs.</summary>
        static IEnumerable<Page> Chain(Page root)
        {
            for (var page = root; page != null;)
            {
                yield return page;
                page = page is FlyoutPage flyout ? (flyout.IsPresented ? flyout.Flyout : flyout.Detail)
                    : page is Shell shell ? shell.CurrentPage
                    : (page as IPageContainer<Page>)?.CurrentPage;
            }
        }

        public string Read(Application application)
        {
            var text = new StringBuilder();
            Elements = new List<Element>();
            var dialog = _dialogs.LastOrDefault();
            if (dialog != null)
            {
                text.AppendLine("# " + (dialog.Title ?? string.Empty) + "  (alert)");
                if (!string.IsNullOrEmpty(dialog.Message))
                {
                    Add(text, "label", dialog.Message);
                }

                if (dialog.HasEntry)
                {
                    Add(text, "entry", Field(dialog.Value, dialog.Placeholder, false), type: value => dialog.Value = value);
                }

                foreach (var (buttonText, answer) in dialog.Buttons)
                {
                    Add(text, "button", buttonText, () =>
                    {
                        _dialogs.Remove(dialog);
                        answer();
                    });
                }

                return text.ToString();
            }

            var main = application?.MainPage;
            if (main == null)
            {
                return "(no screen)";
            }

            Page root = PopupNavigation.Instance.PopupStack.LastOrDefault();
            var layer = "popup";
            if (root == null)
            {
                root = main.Navigation.ModalStack.LastOrDefault();
                layer = "modal";
            }

            if (root == null)
            {
                root = main;
                layer = null;
            }

            var chain = Chain(root).ToList();

            var shown = chain.Last();
            var title = Enumerable.Reverse(chain).Select(p => p.Title).FirstOrDefault(t => !string.IsNullOrEmpty(t));
            var notes = new[] { shown.GetType().Name, layer, chain.Any(p => p.IsBusy) ? "busy" : null }.Where(n => n != null);
            text.AppendLine("# " + (title ?? string.Empty) + "  (" + string.Join(", ", notes) + ")");

            foreach (var page in chain)
            {
                if (page is FlyoutPage flyout)
                {
                    Add(text, "menu", flyout.IsPresented ? "close the menu" : "open the menu", () => flyout.IsPresented = !flyout.IsPresented);
                }
                else if (page is TabbedPage tabs)
                {
                    foreach (var tab in tabs.Children)
                    {
                        Add(text, "tab", tab.Title + (tab == tabs.CurrentPage ? " (selected)" : string.Empty), () => tabs.CurrentPage = tab);
                    }
                }
            }

            foreach (var item in chain.SelectMany(p => p.ToolbarItems))
            {
                Add(text, "toolbar", item.Text ?? Icon(item.IconImageSource), item.IsEnabled ? () => ((IMenuItemController)item).Activate() : (Action)null);
            }

            Walk(text, shown, false);
            return text.ToString();
        }

        void Add(StringBuilder text, string kind, string content, Action tap = null, Action<string> type = null, bool enabled = true)
        {
            Elements.Add(new Element { Text = content, Tap = enabled ? tap : null, Type = enabled ? type : null });
            text.Append(Elements.Count.ToString(CultureInfo.InvariantCulture).PadLeft(3)).Append(". ").Append(kind).Append(": ").Append(content);
            text.AppendLine(enabled ? string.Empty : " (disabled)");
        }

        /// <summary>Typing goes into a focused box, as on a phone: the box takes the focus first.</summary>
        static void Typed(VisualElement box, Action type)
        {
            ((IElementController)box).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            type();
        }

        /// <summary>
        /// Lists an element and what it holds. Labels inside a tappable container or a list row are
        /// read as part of it (absorb) and not listed on their own.
        /// </summary>
        void Walk(StringBuilder text, Xamarin.Forms.Element element, bool absorb)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            // A disabled container takes its children's touches, as Android's renderers do.
            var enabled = true;
            for (var e = element; e != null; e = e.Parent)
            {
                enabled &= (e as VisualElement)?.IsEnabled ?? true;
            }

            var tapGesture = TapOf(element);
            switch (element)
            {
                case Label label:
                    if (tapGesture != null)
                    {
                        Add(text, "tap", TextOf(label), tapGesture, enabled: enabled);
                    }
                    else if (!absorb && !string.IsNullOrWhiteSpace(TextOf(label)))
                    {
                        Add(text, "label", TextOf(label));
                    }

                    return;
                case Button button:
                    Add(text, "button", string.IsNullOrEmpty(button.Text) ? Unnamed(button, Icon(button.ImageSource)) : button.Text, button.SendClicked, enabled: enabled);
                    return;
                case ImageButton imageButton:
                    Add(text, "button", Unnamed(imageButton, Icon(imageButton.Source)), imageButton.SendClicked, enabled: enabled);
                    return;
                case Entry entry:
                    Add(text, "entry", Field(entry.Text, entry.Placeholder, entry.IsPassword), type: value => Typed(entry, () => entry.Text = value), enabled: enabled && !entry.IsReadOnly);
                    return;
                case Editor editor:
                    Add(text, "editor", Field(Clean(editor.Text), editor.Placeholder, false), type: value => Typed(editor, () => editor.Text = value), enabled: enabled && !editor.IsReadOnly);
                    return;
                case SearchBar search:
                    Add(text, "search", Field(search.Text, search.Placeholder, false), type: value =>
                    {
                        // Typing here sets the text and presses the search button at once, whereas
                        // on a phone the search only runs when the user presses the keyboard's
                        // search key.
                        search.Text = value;
                        ((ISearchBarController)search).OnSearchButtonPressed();
                    }, enabled: enabled);
                    return;
                case Switch toggle:
                    Add(text, "switch", toggle.IsToggled ? "on" : "off", PassesTouches(toggle) ? Beneath(toggle) : () => toggle.IsToggled = !toggle.IsToggled, enabled: enabled);
                    return;
                case CheckBox check:
                    Add(text, "check", check.IsChecked ? "on" : "off", () => check.IsChecked = !check.IsChecked, enabled: enabled);
                    return;
                case RadioButton radio:
                    Add(text, "radio", radio.Content + (radio.IsChecked ? " (on)" : string.Empty), () => radio.IsChecked = true, enabled: enabled);
                    return;
                case Picker picker:
                    // Typing a picker value chooses the item with that text, whereas the platform
                    // picker only offers items from the list; a value that is not listed gives
                    // IndexOf -1, which clears the selection.
                    Add(text, "picker", Field(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null, picker.Title, false),
                        type: value => picker.SelectedIndex = picker.Items.IndexOf(value), enabled: enabled);
                    return;
                case CyveTix.App.Controls.NullableDatePicker nullable:
                    // As its renderer: the placeholder while the date is empty; a date set is the dialog's Done.
                    Add(text, "date", nullable.NullableDate == null ? Field(null, nullable.PlaceHolder, false) : nullable.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                        type: value => nullable.NullableDate = DateTime.Parse(value, CultureInfo.InvariantCulture), enabled: enabled);
                    return;
                case DatePicker date:
                    Add(text, "date", date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), type: value => date.Date = DateTime.Parse(value, CultureInfo.InvariantCulture), enabled: enabled);
                    return;
                case TimePicker time:
                    Add(text, "time", time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture), type: value => time.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture), enabled: enabled);
                    return;
                case Slider slider:
                    Add(text, "slider", slider.Value.ToString(CultureInfo.InvariantCulture), type: value => slider.Value = double.Parse(value, CultureInfo.InvariantCulture), enabled: enabled);
                    return;
                case Stepper stepper:
                    Add(text, "stepper", stepper.Value.ToString(CultureInfo.InvariantCulture), type: value => stepper.Value = double.Parse(value, CultureInfo.InvariantCulture), enabled: enabled);
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                    {
                        Add(text, "busy", "loading");
                    }

                    return;
                case WebView web:
                    Add(text, "web", (web.Source as UrlWebViewSource)?.Url ?? "(page)");
                    return;
                case ListView list:
                    ListRows(text, list);
                    return;
                case ItemsView items:
                    ItemsRows(text, items);
                    return;
            }

            if (tapGesture != null)
            {
                Add(text, "tap", Summary(element), tapGesture, enabled: enabled);
                absorb = true;
            }

            foreach (var child in element.LogicalChildren.ToList())
            {
                Walk(text, child, absorb);
            }
        }

        void ListRows(StringBuilder text, ListView list)
        {
            WalkHeader(text, list.Header);
            var rows = 0;
            if (list.IsGroupingEnabled)
            {
                var groups = (ITemplatedItemsList<Cell>)list.TemplatedItems;
                for (var g = 0; g < list.TemplatedItems.Count && rows < MaxRows; g++)
                {
                    var group = groups.GetGroup(g);
                    if (group.HeaderContent != null)
                    {
                        Row(text, "group", group.HeaderContent, null);
                    }

                    for (var i = 0; i < group.Count && rows < MaxRows; i++, rows++)
                    {
                        int groupIndex = g, index = i;
                        var cell = group[i];
                        Row(text, "row", cell, () => list.NotifyRowTapped(groupIndex, index, cell));
                    }
                }
            }
            else
            {
                for (var i = 0; i < list.TemplatedItems.Count && rows < MaxRows; i++, rows++)
                {
                    var index = i;
                    var cell = list.TemplatedItems[i];
                    Row(text, "row", cell, () => list.NotifyRowTapped(index, cell));
                }
            }

            if (rows == MaxRows)
            {
                Add(text, "label", "… more rows");
            }

            WalkHeader(text, list.Footer);
        }

        void Row(StringBuilder text, string kind, Cell cell, Action tap)
        {
            switch (cell)
            {
                case TextCell textCell:
                    Add(text, kind, textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? string.Empty : " / " + textCell.Detail), tap, enabled: cell.IsEnabled);
                    break;
                case SwitchCell switchCell:
                    Add(text, "switch", switchCell.Text + ": " + (switchCell.On ? "on" : "off"), () => switchCell.On = !switchCell.On, enabled: cell.IsEnabled);
                    break;
                case EntryCell entryCell:
                    Add(text, "entry", entryCell.Label + ": " + Field(entryCell.Text, entryCell.Placeholder, false), type: value => entryCell.Text = value, enabled: cell.IsEnabled);
                    break;
                case ViewCell viewCell when viewCell.View != null && viewCell.View.IsVisible:
                    Add(text, kind, Summary(viewCell.View), TapOf(viewCell.View) ?? tap, enabled: cell.IsEnabled);
                    foreach (var child in viewCell.View.LogicalChildren.ToList())
                    {
                        Walk(text, child, true);
                    }

                    break;
            }

            foreach (var action in cell.ContextActions)
            {
                Add(text, "action", action.Text, () => ((IMenuItemController)action).Activate(), enabled: action.IsEnabled);
            }
        }

        void ItemsRows(StringBuilder text, ItemsView items)
        {
            var structured = items as StructuredItemsView;
            WalkHeader(text, structured?.Header);
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (source.Count == 0)
            {
                WalkHeader(text, items.EmptyView);
            }

            var grouped = (items as GroupableItemsView)?.IsGrouped == true;
            var rows = 0;
            foreach (var entry in source)
            {
                if (rows >= MaxRows)
                {
                    Add(text, "label", "… more rows");
                    break;
                }

                if (!grouped)
                {
                    ItemRow(text, items, items.ItemTemplate, entry, "row");
                    rows++;
                    continue;
                }

                ItemRow(text, items, ((GroupableItemsView)items).GroupHeaderTemplate, entry, "group");
                foreach (var member in (entry as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
                {
                    ItemRow(text, items, items.ItemTemplate, member, "row");
                    rows++;
                }
            }

            WalkHeader(text, structured?.Footer);
        }

        /// <summary>A row of a CollectionView or CarouselView, realised from its template once and kept.</summary>
        void ItemRow(StringBuilder text, ItemsView items, DataTemplate template, object item, string kind)
        {
            // A tap on a row only sets the selection here, whereas a platform CollectionView also
            // scrolls and animates; in Multiple mode a second tap on a row removes the item from
            // SelectedItems.
            Action tap = null;
            if (kind == "row" && items is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
            {
                tap = selectable.SelectionMode == SelectionMode.Single
                    ? () => selectable.SelectedItem = item
                    : () =>
                    {
                        if (!selectable.SelectedItems.Remove(item))
                        {
                            selectable.SelectedItems.Add(item);
                        }
                    };
            }

            if (template == null)
            {
                Add(text, kind, item?.ToString() ?? string.Empty, tap);
                return;
            }

            // Each item's view is built from its template once and kept for as long as the list
            // lives, whereas the platform recycles row views as the list scrolls, so bindings here
            // persist across reads.
            var realised = _rows.GetOrCreateValue(items);
            if (!realised.TryGetValue(item, out var view))
            {
                var content = template.SelectDataTemplate(item, items).CreateContent();
                view = content as View ?? (content as ViewCell)?.View;
                if (view == null)
                {
                    return;
                }

                view.BindingContext = item;
                view.Parent = items;
                realised[item] = view;
            }

            if (!view.IsVisible)
            {
                return;
            }

            Add(text, kind, Summary(view), TapOf(view) ?? tap);
            foreach (var child in view.LogicalChildren.ToList())
            {
                Walk(text, child, true);
            }
        }

        void WalkHeader(StringBuilder text, object header)
        {
            if (header is View view)
            {
                Walk(text, view, false);
            }
            else if (header is string label && !string.IsNullOrWhiteSpace(label))
            {
                Add(text, "label", label);
            }
        }

        /// <summary>What a tap on the element does through its tap gesture recognizers; null if it has none or lets touches through.</summary>
        static Action TapOf(Xamarin.Forms.Element element)
        {
            if (!(element is View view) || view.InputTransparent)
            {
                return null;
            }

            // Only single-tap recognizers fire here; a recognizer that needs two or more taps is
            // never invoked, whereas on a device a double tap triggers it.
            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1).ToList();
            return taps.Count == 0 ? (Action)null : () => taps.ForEach(t => t.SendTapped(view));
        }

        /// <summary>Whether the element lets touches through: it or a layout that cascades it to its children is input-transparent.</summary>
        static bool PassesTouches(Xamarin.Forms.Element element) =>
            element is View view && (view.InputTransparent || view.Parent is Layout layout && layout.CascadeInputTransparent && PassesTouches(layout));

        /// <summary>A tap that passes through an element lands on the nearest container under it that takes taps.</summary>
        static Action Beneath(Xamarin.Forms.Element element)
        {
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
            {
                var tap = TapOf(parent);
                if (tap != null)
                {
                    return tap;
                }
            }

            return null;
        }

        static string TextOf(Label label) => Clean(label.Text ?? label.FormattedText?.ToString());

        /// <summary>An element without text reads as its automation id, else its icon, else its type.</summary>
        static string Unnamed(Xamarin.Forms.Element element, string icon) =>
            !string.IsNullOrEmpty(element.AutomationId) ? "(" + element.AutomationId + ")" : icon ?? "(" + element.GetType().Name + ")";

        /// <summary>How a container reads: the texts of the labels in it, else as Unnamed.</summary>
        static string Summary(Xamarin.Forms.Element element)
        {
            var texts = new List<string>();
            var icons = new List<string>();
            Collect(element, texts, icons);
            var summary = string.Join(" | ", texts.Where(t => !string.IsNullOrWhiteSpace(t)));
            return summary.Length > 0 ? summary : Unnamed(element, icons.FirstOrDefault());
        }

        static void Collect(Xamarin.Forms.Element element, List<string> texts, List<string> icons)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            switch (element)
            {
                case Label label:
                    texts.Add(TextOf(label));
                    return;
                case Button button:
                case Entry _:
                case ListView _:
                case ItemsView _:
                    return;
                case Image image:
                    icons.Add(Icon(image.Source));
                    return;
            }

            foreach (var child in element.LogicalChildren)
            {
                Collect(child, texts, icons);
            }
        }

        static string Icon(ImageSource source) => source switch
        {
            FileImageSource file => "(icon " + file.File + ")",
            FontImageSource font => "(icon " + font.Glyph + ")",
            null => "(icon)",
            _ => "(image)",
        };

        static string Field(string value, string placeholder, bool password) =>
            !string.IsNullOrEmpty(value) ? "\"" + (password ? new string('*', value.Length) : value) + "\""
            : "(" + (string.IsNullOrEmpty(placeholder) ? "empty" : placeholder) + ")";

        static string Clean(string text) => text == null ? null : string.Join(" / ", text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
    }
}
