using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// The product's check box, drawn by its own renderer.
    /// </summary>
    public class CheckBox : Xamarin.Forms.CheckBox
    {

    }
}
