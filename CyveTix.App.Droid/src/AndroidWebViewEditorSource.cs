/*
 * Points the web view at the editor page bundled in the app's assets, with platform=android in the
 * query string.
 */
using CyveTix.App.Interfaces;
using System;
using Xamarin.Forms;

namespace CyveTix.App.Droid
{
    public class AndroidWebViewEditorSource : IWebViewEditorSource
    {
        string Url => $"file:///android_asset/editor/editor.html?platform={nameof(Android).ToLower()}";

        public WebViewSource Get()
        {
            return new UrlWebViewSource()
            {
                Url = Url
            };
        }
    }
}
