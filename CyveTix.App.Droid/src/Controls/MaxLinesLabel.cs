using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A label whose text is cut with an ellipsis after Label.MaxLines lines.
    /// </summary>
    public class MaxLinesLabel : Label
    {
    }
}
