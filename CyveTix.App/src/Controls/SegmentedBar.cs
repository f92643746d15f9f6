using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// Shows the segmented bar (a SegmentedBarViewModel) it is bound to.
    /// </summary>
    public class SegmentedBar : UserControlContainer
    {

    }
}
