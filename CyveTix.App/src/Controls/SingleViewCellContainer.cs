/*
 * Hosts a cell model's view outside a list by rebuilding Content whenever the binding context
 * changes; the kind of cell model bound decides which view is used.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// Shows the cell view of the cell model it is bound to outside a list.
    /// </summary>
    public class SingleViewCellContainer : ContentView
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            switch (BindingContext)
            {
                case BaseCellModel cellModel:
                    var viewCell = cellModel.GetViewCell();
                    var view = viewCell?.View;
                    if (viewCell != null)
                    {
                        // The view is detached from its cell first, so it can take this container
                        // as its new parent.
                        viewCell.View = null;
                    }
                    Content = view;
                    break;
                case BaseCollectionCellModel collectionCellModel:
                    Content = collectionCellModel.GetViewCell();
                    break;
                default:
                    // Any other binding context empties the container.
                    Content = null;
                    break;
            }
        }
    }
}
