/*
 * Content view built in code with no markup; its constructor sets no content.
 */
using Xamarin.Forms;

namespace TorveDor.Document.Views
{
    public class NoteEditContentView : ContentView
    {
        public NoteEditContentView()
        {
        }
    }
}
