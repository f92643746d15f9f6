/*
 * Exposes one settable Xamarin.Forms View.
 */
using Xamarin.Forms;

namespace CyveTix.Synergy.ViewModels.Chat
{
    public interface IChatAddPhotoViewModel
    {
        View View { get; set; }
    }
}
