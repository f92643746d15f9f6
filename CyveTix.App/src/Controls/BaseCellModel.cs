/*
 * Generic cell models that set CellType from their type arguments, one form choosing by device
 * idiom.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    public class BaseCellModel<TPhoneView, TTabletView> : BaseCellModel
        where TPhoneView : BaseViewCell where TTabletView : BaseViewCell
    {
        public BaseCellModel()
        {
            // Any idiom other than Phone, such as Tablet or Desktop, takes the tablet view.
            CellType = Device.Idiom == TargetIdiom.Phone ? typeof(TPhoneView) : typeof(TTabletView);
        }
    }

    public class BaseCellModel<T> : BaseCellModel
        where T : BaseViewCell
    {
        public BaseCellModel()
        {
            CellType = typeof(T);
        }
    }
}
