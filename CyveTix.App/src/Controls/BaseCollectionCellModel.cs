/*
 * Collection cell models that record which ContentView type renders them, either fixed or picked
 * by device idiom.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    public class BaseCollectionCellModel<TPhoneView, TTabletView> : BaseCollectionCellModel
        where TPhoneView : ContentView where TTabletView : ContentView
    {
        public BaseCollectionCellModel()
        {
            // Only TargetIdiom.Phone selects TPhoneView; every other idiom gets TTabletView.
            CellType = Device.Idiom == TargetIdiom.Phone ? typeof(TPhoneView) : typeof(TTabletView);
        }
    }

    public class BaseCollectionCellModel<T> : BaseCollectionCellModel
        where T : ContentView
    {
        public BaseCollectionCellModel()
        {
            CellType = typeof(T);
        }
    }
}
