using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// An image loaded from its source.
    /// </summary>
    public class FastImage : Image
    {

    }
}
