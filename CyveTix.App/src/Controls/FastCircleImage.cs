using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// An image clipped to a circle.
    /// </summary>
    public class FastCircleImage : Image
    {

    }
}
