/*
 * Wraps the adapter of an Android ListView that backs a Xamarin.Forms ListView to add
 * drag-and-drop reordering of rows. Every adapter member is forwarded to the wrapped adapter,
 * while GetView makes this object the drag listener of each row it returns. A long click hides the
 * row and starts a drag carrying a DragItem as local state. As the drag enters other rows,
 * InsertOntoView shifts them by one row height and the target position is recorded. On drop or
 * drag end the shifts are undone, the row is shown again and, if ItemsSource implements
 * IOrderable, ChangeOrdinal moves the item.
 */
using System.Collections;
using System.Collections.Generic;

using Android.Content;
using Android.Database;
using Android.OS;
using Android.Views;
using Android.Widget;

using Java.Lang;

using Xamarin.Essentials;

namespace CyveTix.App.Droid.Effect
{
    public class DragListAdapter : BaseAdapter, IWrapperListAdapter, Android.Views.View.IOnDragListener, AdapterView.IOnItemLongClickListener
    {
        private IListAdapter _listAdapter;
        private Android.Widget.ListView _listView;
        private Xamarin.Forms.ListView _element;
        private DataSetObserver _observer;
        private DragItem _dragItem;
        private bool isDroppingOutSide;

        /// <summary>
        /// Rows whose TranslationY was changed during the current drag, reset to zero when the drag
        /// drops or ends.
        /// </summary>
        private List<Android.Views.View> _translatedItems = new List<Android.Views.View>();

        public DragListAdapter(Android.Widget.ListView listView, Xamarin.Forms.ListView element)
        {
            _listView = listView;
            // An adapter that is already a wrapper is unwrapped so this adapter forwards to the
            // inner one.
            if (_listView.Adapter is IWrapperListAdapter wrapper)
            {
                _listAdapter = wrapper.WrappedAdapter;
            }
            else if (_listView.Adapter is IListAdapter adapter)
            {
                _listAdapter = adapter;
            }
            _element = element;
        }

        public bool DragDropEnabled { get; set; }
        public IListAdapter WrappedAdapter => _listAdapter;

        public override int Count => WrappedAdapter.Count;

        public override bool HasStableIds => WrappedAdapter.HasStableIds;

        public override bool IsEmpty => WrappedAdapter.IsEmpty;

        public override int ViewTypeCount => WrappedAdapter.ViewTypeCount;

        public override bool AreAllItemsEnabled()
        {
            return WrappedAdapter.AreAllItemsEnabled();
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return WrappedAdapter.GetItem(position);
        }

        public override long GetItemId(int position)
        {
            return WrappedAdapter.GetItemId(position);
        }

        public override int GetItemViewType(int position)
        {
            return WrappedAdapter.GetItemViewType(position);
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            var view = WrappedAdapter.GetView(position, convertView, parent);
            view.SetOnDragListener(this);
            return view;
        }

        public override bool IsEnabled(int position)
        {
            return WrappedAdapter.IsEnabled(position);
        }

        /// <summary>
        /// Registering on both this adapter and the wrapped one lets change notifications raised by
        /// the wrapped adapter reach the ListView.
        /// </summary>
        public override void RegisterDataSetObserver(DataSetObserver observer)
        {
            _observer = observer;
            base.RegisterDataSetObserver(observer);
            WrappedAdapter.RegisterDataSetObserver(observer);
        }

        public override void UnregisterDataSetObserver(DataSetObserver observer)
        {
            base.UnregisterDataSetObserver(observer);
            WrappedAdapter.UnregisterDataSetObserver(observer);
        }

        public bool OnDrag(Android.Views.View v, DragEvent e)
        {
            // Returning true for every action keeps each row subscribed to the remaining events of
            // the drag.
            switch (e.Action)
            {
                case DragAction.Started:
                    Vibration.Vibrate(20);
                    break;

                case DragAction.Entered:
                    // Events on the ListView itself are ignored here; only entering a row moves
                    // rows and scrolls.
                    if (!(v is Android.Widget.ListView))
                    {
                        _dragItem = (DragItem)e.LocalState;
                        var index = InsertOntoView(v, _dragItem);

                        // Both checks scroll the target row to the top over 2000 ms: one when it
                        // lies above the first visible row, the other when it is at or past the
                        // second-last visible row.
                        if (index < _listView.FirstVisiblePosition)
                        {
                            _listView.SmoothScrollToPositionFromTop(index, 0, 2000);
                        }

                        if (index >= _listView.LastVisiblePosition - 1)
                        {
                            _listView.SmoothScrollToPositionFromTop(index, 0, 2000);
                        }

                        _dragItem.Position = index;
                        _translatedItems.Add(v);
                        _listView.Invalidate();
                    }
                    break;

                case DragAction.Drop:
                    {
                        DragItem item = (DragItem)e.LocalState;
                        // The drop may land on a row or on the ListView. For a row, the tracked
                        // _dragItem, whose Position was set while entering rows, is preferred over
                        // the event's local state.
                        if (!(v is Android.Widget.ListView) && _dragItem != null)
                        {
                            item = _dragItem;
                        }

                        item.View.Visibility = ViewStates.Visible;

                        foreach (var translatedItem in _translatedItems)
                        {
                            translatedItem.TranslationY = 0;
                        }

                        _translatedItems.Clear();

                        if (_element.ItemsSource is IOrderable orderable)
                        {
                            item.View.Post(new RunnableAnonymousInnerClassHelper(item.View));

                            orderable.ChangeOrdinal(item.OriginalIndex, item.Position);
                        }
                        // Clearing _dragItem here makes the Ended handling skip, so the move is
                        // applied once.
                        _dragItem = null;
                    }

                    break;

                case DragAction.Ended:
                    // Ended reaches every view that took part in the drag. The null check and the
                    // reset below let only the first of them restore views and apply the move, and
                    // only when no row handled a drop.
                    if (_dragItem != null)
                    {
                        _dragItem.View.Post(new RunnableAnonymousInnerClassHelper(_dragItem.View));

                        foreach (var translatedItem in _translatedItems)
                        {
                            translatedItem.TranslationY = 0;
                        }

                        _translatedItems.Clear();

                        if (_element.ItemsSource is IOrderable orderable)
                        {
                            int newPosition = _dragItem.Index - 1;

                            // When the event arrives on a row rather than the list, the item goes
                            // to the last position if its Index is past its OriginalIndex and to
                            // the first position otherwise.
                            if (!(v is Android.Widget.ListView))
                            {
                                if (_dragItem.Index > _dragItem.OriginalIndex)
                                {
                                    newPosition = _listAdapter.Count - 1;
                                }
                                else
                                {
                                    newPosition = 0;
                                }
                            }

                            orderable.ChangeOrdinal(_dragItem.OriginalIndex, newPosition);
                        }

                        _dragItem = null;

                    }

                    break;

                case DragAction.Exited:
                    break;
            }

            return true;
        }

        public bool OnItemLongClick(AdapterView parent, Android.Views.View view, int position, long id)
        {
            // The row id, cast to int, serves as the index into ItemsSource, which is cast to
            // IList.
            var item = ((IList)_element.ItemsSource)[(int)id];
            var dragItem = new DragItem((int)id, view, item, position);
            // The clip data is empty because the dragged item travels as the local state, which
            // OnDrag reads back from each event.
            var dragData = ClipData.NewPlainText(string.Empty, string.Empty);
            var shadowBuilder = new Android.Views.View.DragShadowBuilder(view);
            view.Visibility = ViewStates.Invisible;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                view.StartDragAndDrop(dragData, shadowBuilder, dragItem, 0);
            }
            else
            {
                view.StartDrag(dragData, shadowBuilder, dragItem, 0);
            }

            return true;
        }

        private int InsertOntoView(Android.Views.View view, DragItem item)
        {
            var index = _listView.GetPositionForView(view);

            // A row already shifted down stands for the next position and one shifted up for the
            // previous one. Example: a row at position 5 with TranslationY 0 and a dragged item at
            // Position 2 gives index 5 and moveOffset -1, so the row moves up one row height. Had
            // it already been shifted down, index would be 6 and it would return to TranslationY
            // 0.
            if (view.TranslationY > 0)
            {
                index++;
            }
            else if (view.TranslationY < 0)
            {
                index--;
            }

            var moveOffset = item.Position > index ? 1 : -1;
            var newPosition = view.TranslationY + moveOffset * item.View.Height;

            var translateYUpAnimator = Android.Animation.ObjectAnimator.OfFloat(view, "TranslationY", view.TranslationY, newPosition);
            translateYUpAnimator.SetDuration(100);
            translateYUpAnimator.Start();
            // Calling End right after Start jumps the property to its final value, so the shift
            // takes effect at once.
            translateYUpAnimator.End();

            return index;
        }

        /// <summary>
        /// Posted to a view's message queue to make the dropped row visible again on a later pass
        /// of the UI loop.
        /// </summary>
        private class RunnableAnonymousInnerClassHelper : Java.Lang.Object, Java.Lang.IRunnable
        {
            private readonly Android.Views.View _droppedView;

            public RunnableAnonymousInnerClassHelper(Android.Views.View droppedView)
            {
                _droppedView = droppedView;
            }

            public void Run()
            {
                _droppedView.Visibility = ViewStates.Visible;
            }
        }
    }
}
