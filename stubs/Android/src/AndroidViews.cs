// Stand-in for Mono.Android's Android.Views and Android.Widget: views that hold the state the code
// sets on them (text, colours, visibility, padding, children, listeners) and raise the events it
// listens to. Nothing is drawn or measured: there is no screen.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.OS
{
    public interface IBinder
    {
    }
}

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        AdjustResize = 0x10,
        AdjustPan = 0x20,
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LightStatusBar = 0x2000,
    }

    public enum DragAction
    {
        Started = 1,
        Location = 2,
        Drop = 3,
        Ended = 4,
        Entered = 5,
        Exited = 6,
    }

    public interface IViewParent
    {
    }

    public class DragEvent : Java.Lang.Object
    {
        public DragEvent(DragAction action, Java.Lang.Object localState)
        {
            Action = action;
            LocalState = localState;
        }

        public DragAction Action { get; }

        public Java.Lang.Object LocalState { get; }
    }

    public class View : Java.Lang.Object
    {
        sealed class WindowTokenBinder : Java.Lang.Object, IBinder
        {
        }

        IOnClickListener _clickListener;
        IOnDragListener _dragListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public IViewParent Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public ViewStates Visibility { get; set; }

        public float TranslationY { get; set; }

        public float TranslationZ { get; set; }

        public float Elevation { get; set; }

        /// <summary>
        /// Width and Height stay 0 here unless a subclass sets them, since nothing measures or lays
        /// out; on a device they are set by layout.
        /// </summary>
        public int Width { get; protected set; }

        public int Height { get; protected set; }

        public bool HasFocus { get; private set; }

        public bool VerticalScrollBarEnabled { get; set; } = true;

        /// <summary>
        /// Every view has a token from the start here; on Android, WindowToken is null until the
        /// view is attached to a window.
        /// </summary>
        public IBinder WindowToken { get; } = new WindowTokenBinder();

        public Drawable Background { get; private set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public LayerType LayerType { get; private set; }

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public event EventHandler Click;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public void SetBackground(Drawable background) => Background = background;

        public void SetBackgroundDrawable(Drawable background) => Background = background;

        public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>
        /// The paint argument is ignored; only the layer type is kept.
        /// </summary>
        public void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;

        /// <summary>
        /// Empty: nothing is drawn, whereas on a device this schedules a redraw.
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>
        /// Always goes to the main looper and returns true, whether or not the view is attached.
        /// </summary>
        public bool Post(Java.Lang.IRunnable action) => new Handler(Looper.MainLooper).Post(action.Run);

        /// <summary>
        /// The listener is only stored; no tap arrives, so nothing here calls it or raises Click.
        /// </summary>
        public void SetOnClickListener(IOnClickListener listener) => _clickListener = listener;

        public void SetOnDragListener(IOnDragListener listener) => _dragListener = listener;

        public void ClearFocus() => SetFocus(false);

        void SetFocus(bool hasFocus)
        {
            if (HasFocus != hasFocus)
            {
                HasFocus = hasFocus;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));
            }
        }

        /// <summary>There is no touch screen to drag on, so the system drag never starts.</summary>
        public bool StartDrag(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags) => false;

        /// <summary>
        /// As with StartDrag, this always gives false, which Android returns only when the drag
        /// fails to start.
        /// </summary>
        public bool StartDragAndDrop(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags) => false;

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnDragListener
        {
            bool OnDrag(View v, DragEvent e);
        }

        public class DragShadowBuilder : Java.Lang.Object
        {
            public DragShadowBuilder(View view)
            {
                View = view;
            }

            public View View { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        /// <summary>
        /// An index out of range throws from the list here, whereas Android's GetChildAt returns
        /// null.
        /// </summary>
        public View GetChildAt(int index) => _children[index];

        /// <summary>
        /// A child that already has a parent is added again and re-parented here, whereas Android
        /// throws when the child already has a parent.
        /// </summary>
        public virtual void AddView(View child)
        {
            _children.Add(child);
            child.Parent = this;
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        protected virtual bool DrawChild(Canvas canvas, View child, long drawingTime) => true;

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(-1, -1)
        {
        }

        public SoftInput SoftInputMode { get; set; }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public View DecorView { get; } = new View(Android.App.Application.Context);

        public Color StatusBarColor { get; private set; }

        public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;

        public void SetStatusBarColor(Color color) => StatusBarColor = color;
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        Java.Lang.ICharSequence TitleFormatted { get; }
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title);

        void Clear();

        IMenuItem FindItem(int id);
    }

    public abstract class ActionMode : Java.Lang.Object
    {
        public interface ICallback
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);

            bool OnCreateActionMode(ActionMode mode, IMenu menu);

            void OnDestroyActionMode(ActionMode mode);

            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    /// <summary>The soft keyboard; there is none to hide.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}

namespace Android.Views.Accessibility
{
    public class AccessibilityManager : Java.Lang.Object
    {
        internal static readonly AccessibilityManager Instance = new AccessibilityManager();
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener
    {
    }
}

namespace Android.Widget
{
    using Android.Text;
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public float TextSize { get; set; } = 14f;

        public Color CurrentTextColor { get; private set; }

        public InputTypes InputType { get; set; }

        public TextUtils.TruncateAt Ellipsize { get; set; }

        public int MaxLines { get; private set; } = int.MaxValue;

        public bool SelectAllOnFocus { get; private set; }

        public bool ShowSoftInputOnFocus { get; set; } = true;

        public Android.Text.Method.IKeyListener KeyListener { get; set; }

        public ActionMode.ICallback CustomSelectionActionModeCallback { get; set; }

        public ActionMode.ICallback CustomInsertionActionModeCallback { get; set; }

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        public void SetSelectAllOnFocus(bool selectAllOnFocus) => SelectAllOnFocus = selectAllOnFocus;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : TextView
    {
        bool _checked;

        public CompoundButton(Context context) : base(context)
        {
        }

        /// <summary>A change raises CheckedChange, whether it came from a tap or from code.</summary>
        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public int Max { get; set; } = 100;

        /// <summary>
        /// The base ProgressBar keeps any value set, unclamped, whereas Android clamps progress to
        /// the bar's range.
        /// </summary>
        public virtual int Progress { get; set; }

        public ColorStateList IndeterminateTintList { get; set; }
    }

    public class SeekBar : ProgressBar
    {
        int _progress;

        public SeekBar(Context context) : base(context)
        {
        }

        public override int Progress
        {
            get => _progress;
            set
            {
                // The value is clamped to 0..Max and ProgressChanged fires on every set, even when
                // the value is unchanged, always with FromUser false; Android notifies only when
                // the progress actually changes.
                _progress = Math.Max(0, Math.Min(Max, value));
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, _progress, false));
            }
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }

            public int Progress { get; }

            public bool FromUser { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar)
            {
                SeekBar = seekBar;
            }

            public SeekBar SeekBar { get; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context)
        {
        }

        public int Hour { get; set; }

        public int Minute { get; set; }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }

        public DateTime DateTime { get; set; }
    }

    public interface IListAdapter
    {
        int Count { get; }

        bool HasStableIds { get; }

        bool IsEmpty { get; }

        int ViewTypeCount { get; }

        bool AreAllItemsEnabled();

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        int GetItemViewType(int position);

        View GetView(int position, View convertView, ViewGroup parent);

        bool IsEnabled(int position);

        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);

        void UnregisterDataSetObserver(Android.Database.DataSetObserver observer);
    }

    public interface IWrapperListAdapter : IListAdapter
    {
        IListAdapter WrappedAdapter { get; }
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        readonly List<Android.Database.DataSetObserver> _observers = new List<Android.Database.DataSetObserver>();

        public abstract int Count { get; }

        public virtual bool HasStableIds => false;

        public virtual bool IsEmpty => Count == 0;

        public virtual int ViewTypeCount => 1;

        public virtual bool AreAllItemsEnabled() => true;

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public virtual int GetItemViewType(int position) => 0;

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual bool IsEnabled(int position) => true;

        /// <summary>
        /// A duplicate observer is added again, so it is notified twice; Android throws on a
        /// duplicate or a null observer.
        /// </summary>
        public virtual void RegisterDataSetObserver(Android.Database.DataSetObserver observer) => _observers.Add(observer);

        /// <summary>
        /// Removing an observer that was never registered does nothing here, whereas Android
        /// throws.
        /// </summary>
        public virtual void UnregisterDataSetObserver(Android.Database.DataSetObserver observer) => _observers.Remove(observer);

        public void NotifyDataSetChanged()
        {
            // Observers are notified in registration order; Android's observable notifies them in
            // reverse order.
            foreach (var observer in _observers.ToArray())
            {
                observer.OnChanged();
            }
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public interface IOnItemLongClickListener
        {
            bool OnItemLongClick(AdapterView parent, View view, int position, long id);
        }
    }

    public abstract class AbsListView : AdapterView
    {
        protected AbsListView(Context context) : base(context)
        {
        }

        public class RecyclerEventArgs : EventArgs
        {
            public RecyclerEventArgs(View view)
            {
                View = view;
            }

            public View View { get; }
        }
    }

    /// <summary>A list of rows from an adapter; with no screen, no row is visible.</summary>
    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter { get; set; }

        public Color CacheColorHint { get; set; }

        public int SelectorResId { get; private set; }

        public int FirstVisiblePosition => 0;

        public int LastVisiblePosition => -1;

        public void SetSelector(int resID) => SelectorResId = resID;

        /// <summary>
        /// Only direct children are matched, and their index is returned as is; Android also
        /// accepts a view nested inside a row and adds FirstVisiblePosition.
        /// </summary>
        public int GetPositionForView(View view)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) == view)
                {
                    return i;
                }
            }

            return -1;
        }

        public void SmoothScrollToPositionFromTop(int position, int offset, int duration)
        {
        }
    }
}
