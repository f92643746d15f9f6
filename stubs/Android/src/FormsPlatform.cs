// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, the Forms activities, the renderer base
// classes and the extension methods that the heads call. Forms.Init installs the headless platform
// services (FormsPlatformServices.cs) and registers the exported renderers, effects and
// dependencies as on a phone. LoadApplication hands the app to the device, which reads it from
// Forms.CurrentApplication, and sends it its start. Renderers keep their element and native
// control; nothing draws them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using AActivity = Android.App.Activity;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        static readonly object s_lock = new object();

        /// <summary>The activity given to Init.</summary>
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>The application that an activity loaded last; the device shows its pages.</summary>
        public static Application CurrentApplication { get; private set; }

        /// <summary>Raised on the main thread when an activity loads its application.</summary>
        public static event Action<AActivity, Application> ApplicationLoaded;

        public static void Init(Context activity, Bundle bundle)
        {
            lock (s_lock)
            {
                Context = activity;
                Platform.Android.ResourceManager.Init(activity.GetType().Assembly);
                if (IsInitialized)
                {
                    return;
                }

                Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
                Device.Info = new Platform.Android.AndroidDeviceInfo();
                // Always Phone here, whereas on a device Forms.Init picks Tablet when the screen's
                // smallest width is at least 600dp.
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
                DependencyService.Register<IDeserializer, Platform.Android.PropertiesDeserializer>();
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportFontAttribute) });
                IsInitialized = true;
            }
        }

        internal static void Load(AActivity activity, Application application)
        {
            CurrentApplication = application;
            Application.SetCurrentApplication(application);
            ApplicationLoaded?.Invoke(activity, application);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The Android activity that hosts a Xamarin.Forms application.</summary>
    public class FormsAppCompatActivity : AActivity
    {
        Application _application;
        bool _stopped;

        /// <summary>
        /// These ids are stored only; nothing inflates a toolbar or tab layout from them.
        /// </summary>
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>Hands the app to the device, shows its main page and sends it its start.</summary>
        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Forms.Load(this, application);
            PageLifecycle.Track(application);
            application.SendStart();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_stopped)
            {
                _stopped = false;
                _application?.SendResume();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            _stopped = true;
            _application?.SendSleep();
        }

        /// <summary>
        /// The app's pages handle back first: the top modal page, which closes unless it handles it,
        /// else the main page (a navigation page pops). Else the activity closes.
        /// </summary>
        public override void OnBackPressed()
        {
            var navigation = _application?.MainPage?.Navigation;
            var modal = navigation?.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    navigation.PopModalAsync();
                }

                return;
            }

            if (_application?.MainPage?.SendBackButtonPressed() == true)
            {
                return;
            }

            base.OnBackPressed();
        }
    }

    /// <summary>
    /// Sends Appearing and Disappearing as the renderers do on a phone: whenever the main thread is
    /// idle or a navigation page pushes or pops, the pages on screen (the top modal page or the main page, down through navigation, tabs
    /// and flyout detail) are compared with those before.
    /// </summary>
    static class PageLifecycle
    {
        static Application s_application;
        static List<Page> s_shown = new List<Page>();
        static readonly HashSet<NavigationPage> s_navigations = new HashSet<NavigationPage>();

        public static void Track(Application application)
        {
            if (s_application == null)
            {
                Looper.MainLooper.Idle += Update;
            }

            s_application = application;
            Update();
        }

        static void Update()
        {
            var shown = new List<Page>();
            var page = s_application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? s_application?.MainPage;
            while (page != null)
            {
                shown.Add(page);
                // A push or pop swaps the pages before the app's await of it goes on, as the
                // renderers' transaction does on a phone.
                if (page is NavigationPage navigation && s_navigations.Add(navigation))
                {
                    navigation.Pushed += (sender, e) => Update();
                    navigation.Popped += (sender, e) => Update();
                }

                page = page is FlyoutPage flyout ? flyout.Detail
                    : page is Shell shell ? shell.CurrentPage
                    : (page as IPageContainer<Page>)?.CurrentPage;
            }

            if (shown.SequenceEqual(s_shown))
            {
                return;
            }

            foreach (var gone in Enumerable.Reverse(s_shown).Where(p => !shown.Contains(p)))
            {
                gone.SendDisappearing();
            }

            foreach (var added in shown.Where(p => !s_shown.Contains(p)))
            {
                added.SendAppearing();
            }

            s_shown = shown;
        }
    }

    public class FormsApplicationActivity : FormsAppCompatActivity
    {
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; }

        public TElement OldElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public class VisualElementRenderer<TElement> : global::Android.Widget.FrameLayout, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        /// <summary>
        /// A null element is accepted and passed on as the new element, and one of the wrong type
        /// throws InvalidCastException from the cast, whereas the Forms renderer throws
        /// ArgumentException for an element that is not a TElement.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            }

            Element = (TElement)element;
            if (Element != null)
            {
                Element.PropertyChanged += OnElementPropertyChanged;
            }

            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }

        /// <summary>The native control a built-in renderer makes when its element is set.</summary>
        protected virtual TNativeView CreateNativeControl() => null;

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                var control = CreateNativeControl();
                if (control != null)
                {
                    SetNativeControl(control);
                }
            }
        }
    }

    public class ViewRenderer : ViewRenderer<View, AView>
    {
        public ViewRenderer(Context context) : base(context)
        {
        }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>
    {
        public PickerRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, global::Android.Widget.EditText>
    {
        public DatePickerRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
    }

    public class TimePickerRenderer : ViewRenderer<TimePicker, global::Android.Widget.EditText>
    {
        public TimePickerRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
    }

    public class SliderRenderer : ViewRenderer<Slider, global::Android.Widget.SeekBar>
    {
        public SliderRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.SeekBar CreateNativeControl() => new global::Android.Widget.SeekBar(Context) { Max = 1000 };
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.TextView CreateNativeControl() => new global::Android.Widget.TextView(Context);
    }

    public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
    {
        public ImageRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.ImageView CreateNativeControl() => new global::Android.Widget.ImageView(Context);
    }

    public class ActivityIndicatorRenderer : ViewRenderer<ActivityIndicator, global::Android.Widget.ProgressBar>
    {
        public ActivityIndicatorRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.ProgressBar CreateNativeControl() => new global::Android.Widget.ProgressBar(Context);
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.ListView CreateNativeControl() => new global::Android.Widget.ListView(Context);
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);
    }

    public class FormsWebViewClient : global::Android.Webkit.WebViewClient
    {
        public FormsWebViewClient(WebViewRenderer renderer)
        {
            Renderer = renderer;
        }

        protected WebViewRenderer Renderer { get; }
    }

    public class CellRenderer : IRegisterable
    {
        /// <summary>
        /// Gives the recycled view or an empty new view; no view is built from the cell's content.
        /// </summary>
        protected virtual AView GetCellCore(Cell item, AView convertView, global::Android.Views.ViewGroup parent, Context context) => convertView ?? new AView(context);

        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public class ViewCellRenderer : CellRenderer
    {
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, AView>
    {
    }

    /// <summary>A native view shown inside a Xamarin.Forms layout.</summary>
    public class NativeViewWrapper : View
    {
        public NativeViewWrapper(AView nativeView)
        {
            NativeView = nativeView;
        }

        public AView NativeView { get; }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            self.IsDefault ? AColor.Transparent : new AColor((byte)(byte.MaxValue * self.R), (byte)(byte.MaxValue * self.G), (byte)(byte.MaxValue * self.B), (byte)(byte.MaxValue * self.A));
    }

    public static class ContextExtensions
    {
        /// <summary>
        /// Only a context that is itself an activity is found; Forms also unwraps ContextWrapper
        /// base contexts to reach the activity.
        /// </summary>
        public static AActivity GetActivity(this Context context) => context as AActivity;
    }

    public static class LayoutExtensions
    {
        public static View ToView(this AView view) => new NativeViewWrapper(view);
    }

    /// <summary>Looks up resource ids by name in the app's generated Resource class.</summary>
    public static class ResourceManager
    {
        static System.Reflection.Assembly s_assembly;

        internal static void Init(System.Reflection.Assembly assembly) => s_assembly = assembly;

        public static int GetStyleByName(string name)
        {
            var styleType = s_assembly?.GetTypes().FirstOrDefault(t => t.Name == "Style" && t.DeclaringType?.Name == "Resource");
            var field = styleType?.GetField(name.Replace('.', '_'));
            return field == null ? 0 : (int)field.GetValue(null);
        }
    }
}
