using Xamarin.Forms;

namespace CyveTix.App.Interfaces
{
    /// <summary>
    /// Where the web view editor page is loaded from on this platform.
    /// </summary>
    public interface IWebViewEditorSource
    {
        WebViewSource Get();
    }
}
