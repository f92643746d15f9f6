using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// Shows the title bar (a TitlebarViewModel) it is bound to.
    /// </summary>
    public class Titlebar : UserControlContainer
    {

    }
}
