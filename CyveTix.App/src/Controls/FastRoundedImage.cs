using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// An image with rounded corners.
    /// </summary>
    public class FastRoundedImage : Image
    {

    }
}
