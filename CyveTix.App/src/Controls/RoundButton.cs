using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// Shows the round button (a RoundButtonViewModel) it is bound to.
    /// </summary>
    public class RoundButton : UserControlContainer
    {

    }
}
