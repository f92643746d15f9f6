/*
 * A content view class whose constructor body is empty.
 */
using Xamarin.Forms;

namespace CyveTix.Synergy.Controls.Views
{
    public partial class DocumentBrowserView : ContentView
    {
        public DocumentBrowserView()
        {
        }
    }
}
