/*
 * Keeps a row of segments and selects them by identifier. SegmentItem carries the look of one
 * segment and derives its colours from IsSelected. The bar gives every item its own
 * SegmentCommand, so a tap on any segment comes back to SelectSegment with that segment's
 * identifier. The first segment added is selected without an event, as is any segment added with
 * selected set to true. SelectionChanged fires only from SelectSegment.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Controls.Views;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// A segment of a segmented bar: a caption and/or icon, with an unread counter.
    /// </summary>
    public class SegmentItem : BaseUserControl
    {
        public SegmentItem(int identifier, string caption, Stream icon, Color selectedColor, Color selectedTextColor, ICommand tapCommand)
        {
            Identifier = identifier;
            Caption = caption;
            Icon = icon;
            SelectedColor = selectedColor;
            SelectedTextColor = selectedTextColor;
            TapCommand = tapCommand;
        }

        public int Identifier { get; }

        public string Caption { get; set; }

        public Stream Icon { get; }

        public bool IsIconVisible => Icon != null;

        /// <summary>
        /// Set by the bar: a segment without an icon always shows its caption, so it is never
        /// blank.
        /// </summary>
        public bool ShowCaption { get; set; } = true;

        public bool IsCaptionVisible => ShowCaption && !string.IsNullOrEmpty(Caption);

        public bool IsSelected { get; set; }

        public Color SelectedColor { get; }

        public Color SelectedTextColor { get; }

        /// <summary>
        /// An unselected segment is transparent and uses the default text colour.
        /// </summary>
        public Color BackgroundColor => IsSelected ? SelectedColor : Color.Transparent;

        public Color TextColor => IsSelected ? SelectedTextColor : Color.Default;

        public int UnreadCount { get; set; }

        /// <summary>
        /// Whether the segment shows its UnreadCount as a badge.
        /// </summary>
        public bool HasCounter { get; set; } = true;

        /// <summary>
        /// A count of zero hides the badge even when HasCounter is true.
        /// </summary>
        public bool HasUnread => HasCounter && UnreadCount > 0;

        public ICommand TapCommand { get; }
    }

    /// <summary>
    /// A row of segments of which one is selected; selecting one raises SelectionChanged with its
    /// identifier.
    /// </summary>
    public class SegmentedBarViewModel : BaseUserControl<SegmentedBarView>
    {
        /// <summary>
        /// Applies only to segments with an icon; captions of segments without an icon stay
        /// visible.
        /// </summary>
        private readonly bool _showCaptions;

        public event EventHandler<int> SelectionChanged;

        public SegmentedBarViewModel(bool showCaptions = true, bool showSeparator = true, bool stretch = false)
        {
            _showCaptions = showCaptions;
            ShowSeparator = showSeparator;
            Stretch = stretch;
            // The command receives the whole segment and selects it by its identifier, which also
            // raises SelectionChanged.
            SegmentCommand = new Command<SegmentItem>(segment => SelectSegment(segment.Identifier));
        }

        public ObservableCollection<SegmentItem> Segments { get; } = new ObservableCollection<SegmentItem>();

        public bool ShowSeparator { get; }

        public bool Stretch { get; }

        public ICommand SegmentCommand { get; }

        public void AddSegment(int identifier, string caption, Stream icon = null)
        {
            // Takes the colours from the AccentColor and ButtonForeground application resources;
            // both must exist and be colours, or the lookup or the cast throws.
            AddSegment(identifier, caption, icon, (Color)Application.Current.Resources["AccentColor"], (Color)Application.Current.Resources["ButtonForeground"], false);
        }

        public void AddSegment(int identifier, string caption, Stream icon, Color selectedColor, Color selectedTextColor, bool selected)
        {
            // A segment with an icon shows its caption only when the bar shows captions.
            Segments.Add(new SegmentItem(identifier, caption, icon, selectedColor, selectedTextColor, SegmentCommand) { ShowCaption = _showCaptions || icon == null });
            // The first segment is selected, so the bar has a selection as soon as it has a
            // segment; this path raises no SelectionChanged.
            if (selected || Segments.Count == 1)
            {
                SetSelected(identifier);
            }
        }

        /// <summary>
        /// Selects the segment and reports it.
        /// </summary>
        public void SelectSegment(int identifier)
        {
            // An identifier that no segment has leaves the selection alone and raises nothing.
            // Selecting the segment that is already selected still raises the event.
            if (Segments.All(segment => segment.Identifier != identifier))
            {
                return;
            }

            SetSelected(identifier);
            SelectionChanged?.Invoke(this, identifier);
        }

        public int GetSelectedIdentifier()
        {
            // Returns -1 when no segment is selected, for example before any segment was added; a
            // segment whose identifier is -1 would read the same.
            return Segments.FirstOrDefault(segment => segment.IsSelected)?.Identifier ?? -1;
        }

        public void ShowHideCaptions(bool show)
        {
            // Segments without an icon are skipped, so their captions never hide.
            foreach (var segment in Segments.Where(segment => segment.Icon != null))
            {
                segment.ShowCaption = show;
            }
        }

        public void UpdateCaption(int identifier, string caption)
        {
            // An unknown identifier is ignored.
            var segment = Segments.FirstOrDefault(x => x.Identifier == identifier);
            if (segment != null)
            {
                segment.Caption = caption;
            }
        }

        private void SetSelected(int identifier)
        {
            // Deselects all other segments in the same pass; segments that share the identifier
            // would all end up selected.
            foreach (var segment in Segments)
            {
                segment.IsSelected = segment.Identifier == identifier;
            }
        }
    }
}
