using System;
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    public class WebViewEditorChangeEventArgs : EventArgs
    {
        public string Html { get; set; }

        public string Text { get; set; }
    }

    /// <summary>
    /// A web view that hosts the editor page; the page's script reports its content, focus and log
    /// messages, which the platform renderer passes on to these actions.
    /// </summary>
    public class WebViewEditor : WebView
    {
        public Action<WebViewEditorChangeEventArgs> HtmlChangeAction { get; set; }

        public Action<bool> FocusChangedAction { get; set; }

        public Action<string> LogAction { get; set; }

        public void InvokeHtmlChangeAction(WebViewEditorChangeEventArgs args) => HtmlChangeAction?.Invoke(args);

        public void InvokeFocusChangedAction(bool isFocused) => FocusChangedAction?.Invoke(isFocused);

        public void InvokeLogAction(string message) => LogAction?.Invoke(message);
    }
}
