/*
 * Subclasses the Xamarin.Forms Android ViewRenderer without adding any behaviour of its own.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace TorveDor.Document.Droid
{
    public class NoteEditContentViewRenderer : ViewRenderer
    {
        /// <summary>
        /// Hands the Android context to the base renderer unchanged.
        /// </summary>
        public NoteEditContentViewRenderer(Context context) : base(context)
        {

        }
    }
}
