/*
 * Connects a Forms editor web view to its JavaScript page on Android. When an element attaches,
 * the renderer installs a page client that, after each page load, defines global functions that
 * forward html, focus and log events to a Java object registered as jsBridge. Android calls those
 * bridge methods off the UI thread, so each one moves its work onto the activity's UI thread
 * before calling the Forms element's actions. Focus changes also switch the activity's soft input
 * mode, and losing focus restores the mode captured in the constructor.
 */
using Android.Content;
using Android.Webkit;
using CyveTix.App.Droid.ControlRenderers;
using CyveTix.App.Controls;
using Java.Interop;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xamarin.Forms.Platform.Android;
using XFWebView = Xamarin.Forms.WebView;
using Android.Views;
using static Android.Provider.Settings;

[assembly: Xamarin.Forms.ExportRenderer(typeof(WebViewEditor), typeof(CyveTix.App.Droid.ControlRenderers.WebViewEditorRenderer))]
namespace CyveTix.App.Droid.ControlRenderers
{
    public class WebViewEditorRenderer : WebViewRenderer
    {
        /// <summary>
        /// Each entry declares a global function the page can call; they are joined with spaces and
        /// prefixed with javascript: to form one script that runs after every page load.
        /// </summary>
        private readonly string[] JavaScriptFunctions = new string[] {
            "function onHtmlChanged(data){jsBridge.htmlChanged(data);}",
            "function onFocusChanged(focus){jsBridge.focusChanged(focus);}",
            "function onLog(message){jsBridge.log(message);}"
        };

        private Context context;     
        /// <summary>
        /// The soft input mode the activity had when this renderer was created; the editor returns
        /// to it when it loses focus.
        /// </summary>
        private SoftInput originalSoftInput;

        public WebViewEditorRenderer(Context context) : base(context)
        {
            this.context = context;

            // Get original SoftInput value from Activity.
            originalSoftInput = context.GetActivity().Window.Attributes.SoftInputMode;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<XFWebView> e)
        {
            base.OnElementChanged(e);

            // Unregisters the jsBridge name when the element is detached or replaced.
            if (e.OldElement != null)
            {
                Control.RemoveJavascriptInterface("jsBridge");
            }

            if (e.NewElement != null)
            {
                // The interface name passed here must match the jsBridge name used inside the
                // injected functions, or the page's calls will not reach this object.
                Control.SetWebViewClient(new JavascriptWebViewClient(this, "javascript: " + string.Join(' ', JavaScriptFunctions)));
                Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
            }
        }

        public class JavascriptWebViewClient : FormsWebViewClient
        {
            string _javascript;

            public JavascriptWebViewClient(WebViewRenderer renderer, string javascript) : base(renderer)
            {
                _javascript = javascript;
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                // Defines the forwarding functions on every finished load, including reloads; the
                // null callback discards the script's result.
                view.EvaluateJavascript(_javascript, null);
                base.OnPageFinished(view, url);
            }
        }

        public class JSBridge : Java.Lang.Object
        {
            /// <summary>
            /// A weak reference, so the bridge object held by the WebView does not keep the
            /// renderer alive; each method does nothing once the renderer is gone.
            /// </summary>
            readonly WeakReference<WebViewEditorRenderer> webViewRenderer;

            public JSBridge(WebViewEditorRenderer renderer)
            {
                webViewRenderer = new WeakReference<WebViewEditorRenderer>(renderer);
            }

            [JavascriptInterface]
            [Export("htmlChanged")]
            public void HtmlChanged(string data)
            {
                if (webViewRenderer != null && webViewRenderer.TryGetTarget(out WebViewEditorRenderer renderer))
                {
                    // The data is a JSON string with html and text properties, e.g.
                    // {"html":"<p>a</p>","text":"a"}; if a property is missing, the indexer
                    // returns null and ToString throws.
                    JObject jObject = JObject.Parse(data);

                    WebViewEditorChangeEventArgs args = new WebViewEditorChangeEventArgs
                    {
                        Html = jObject["html"].ToString(),
                        Text = jObject["text"].ToString()
                    };

                    // The element is touched only inside RunOnUiThread; the as-cast skips any
                    // element that is not a WebViewEditor.
                    renderer.context.GetActivity().RunOnUiThread(() =>
                    {
                        (renderer.Element as WebViewEditor)?.InvokeHtmlChangeAction(args);
                    });
                }
            }

            [JavascriptInterface]
            [Export("focusChanged")]
            public void FocusChanged(bool data)
            {
                if (webViewRenderer != null && webViewRenderer.TryGetTarget(out WebViewEditorRenderer renderer))
                {
                    bool isFocused = data;

                    // True selects AdjustResize; false puts back the mode saved in the
                    // constructor, so a page that started with AdjustPan gets AdjustPan again when
                    // the editor blurs.
                    renderer.context.GetActivity().RunOnUiThread(() =>
                    {
                        // Change SoftInput configuration to AdjustResize to avoid BottomBar hidden issue.
                        renderer.context.GetActivity().Window.SetSoftInputMode(isFocused ? SoftInput.AdjustResize : renderer.originalSoftInput);
                        (renderer.Element as WebViewEditor)?.InvokeFocusChangedAction(isFocused);
                    });
                }
            }

            [JavascriptInterface]
            [Export("log")]
            public void Log(string message)
            {
                if (webViewRenderer != null && webViewRenderer.TryGetTarget(out WebViewEditorRenderer renderer))
                {
                    // Log messages from the page take the same UI-thread path as the other events.
                    renderer.context.GetActivity().RunOnUiThread(() =>
                    {
                        (renderer.Element as WebViewEditor)?.InvokeLogAction(message);
                    });
                }
            }
        }
    }
}
