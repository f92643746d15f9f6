/*
 * Customizes the Android EditText behind BorderlessEntry. Numeric keyboards get a decimal number
 * input type. The entry's flags can drop the underline background, select all text on focus, or
 * make the text read-only while still copyable. Read-only mode uses two action mode callbacks: one
 * cuts the selection menu down to Copy, the other refuses the insertion menu, and the soft
 * keyboard is suppressed. When the entry's IsFocusing property changes, the renderer walks up to
 * the nearest enclosing ListView and, if that is a BaseListView, locks or unlocks its scrolling.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Xamarin.Forms.View;

[assembly: ExportRenderer(typeof(BorderlessEntry), typeof(CyveTix.App.Droid.ControlRenderers.BorderlessEntryRenderer))]
namespace CyveTix.App.Droid.ControlRenderers
{
    public class BorderlessEntryRenderer : EntryRenderer
    {
        public BorderlessEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Control exists only after the base call has created the native view, and NewElement
            // is null when the renderer is being detached.
            if (Control != null && e.NewElement != null)
            {
                if (e.NewElement.Keyboard == Keyboard.Numeric)
                {
                    // Without the signed flag the numeric input accepts digits and a decimal point
                    // but no minus sign.
                    Control.InputType = (global::Android.Text.InputTypes)(InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
                }

                if (e.NewElement is BorderlessEntry borderlessEntry)
                {
                    if (!borderlessEntry.FocusLine)
                    {
                        // A null background removes the default underline drawn beneath the
                        // EditText.
                        Control.SetBackground(null);
                    }

                    if (borderlessEntry.SelectAllOnFocus)
                    {
                        Control?.SetSelectAllOnFocus(true);
                    }

                    if (borderlessEntry.TextNotEditable)
                    {
                        Control.CustomSelectionActionModeCallback = new CustomSelectionActionModeCallback { IsReadOnly = true };
                        Control.CustomInsertionActionModeCallback = new CustomInsertionActionModeCallback();
                        // Keeps the soft keyboard from opening when the field gains focus, so no
                        // typing is offered.
                        Control.ShowSoftInputOnFocus = false;
                    }
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var entry = sender as BorderlessEntry;

            // Both branches walk the same parent chain. The first Xamarin.Forms ListView found
            // ends the search, and only a BaseListView gets its LockScroll set, holding the list
            // still while the entry is focused.
            if (e.PropertyName.Equals("IsFocusing"))
            {
                if (entry.IsFocusing)
                {
                    Element parrent = entry.Parent;
                    while (parrent != null && !(parrent is global::Xamarin.Forms.ListView))
                    {
                        parrent = parrent.Parent;
                    }

                    BaseListView baseListView = parrent as BaseListView;
                    if (baseListView != null)
                    {
                        baseListView.LockScroll = true;
                    }
                }
                else
                {
                    Element parrent = entry.Parent;
                    while (parrent != null && !(parrent is global::Xamarin.Forms.ListView))
                    {
                        parrent = parrent.Parent;
                    }

                    BaseListView baseListView = parrent as BaseListView;
                    if (baseListView != null)
                    {
                        baseListView.LockScroll = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returning false from OnCreateActionMode stops the insertion action mode from starting,
        /// so no Paste popup appears on the cursor handle.
        /// </summary>
        class CustomInsertionActionModeCallback : Java.Lang.Object, global::Android.Views.ActionMode.ICallback
        {
            public bool OnCreateActionMode(global::Android.Views.ActionMode mode, IMenu menu)
            {
                return false;
            }

            public bool OnActionItemClicked(global::Android.Views.ActionMode m, IMenuItem i) { return false; }

            public bool OnPrepareActionMode(global::Android.Views.ActionMode mode, IMenu menu)
            {
                return true;
            }

            public void OnDestroyActionMode(global::Android.Views.ActionMode mode) { }
        }

        class CustomSelectionActionModeCallback : Java.Lang.Object, global::Android.Views.ActionMode.ICallback
        {
            const int CopyId = 16908321; // This id is hidden but is also public -> android.R.id.copy

            public bool IsReadOnly { get; set; }

            public bool OnActionItemClicked(global::Android.Views.ActionMode m, IMenuItem i)
            {
                return false;
            }

            public bool OnCreateActionMode(global::Android.Views.ActionMode mode, IMenu menu)
            {
                return true;
            }

            public void OnDestroyActionMode(global::Android.Views.ActionMode mode)
            {
            }

            /// <summary>
            /// Reads the Copy item's title before clearing the menu, then re-adds only that item
            /// under the same id. Because OnActionItemClicked returns false, tapping it falls
            /// through to the TextView's own handling of that id.
            /// </summary>
            public bool OnPrepareActionMode(global::Android.Views.ActionMode mode, IMenu menu)
            {
                if (IsReadOnly)
                {
                    try
                    {
                        var copyTitle = menu.FindItem(CopyId).TitleFormatted;
                        menu.Clear();
                        menu.Add(0, CopyId, 0, copyTitle);
                    }
                    catch
                    {
                        // default back to standard action mode
                    }
                }
                return true;
            }
        }
    }
}
