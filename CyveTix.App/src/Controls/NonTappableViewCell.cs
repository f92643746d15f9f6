/*
 * A view cell whose tap handler has an empty body.
 */
namespace CyveTix.App.Controls
{
    public class NonTappableViewCell : BaseViewCell
    {
        /// <summary>
        /// Does not call the base, so BaseViewCell's tap logic is skipped.
        /// </summary>
        protected override void OnTapped()
        {
        }
    }
}
