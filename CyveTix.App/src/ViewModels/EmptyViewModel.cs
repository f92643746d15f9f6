using CyveTix.App.ViewModels.BaseClasses;

namespace CyveTix.App.ViewModels
{
    /// <summary>
    /// The home screen when the menu has no screen to start on: it only says there is nothing to
    /// show.
    /// </summary>
    public class EmptyViewModel : BaseViewModel, IEmptyViewModel
    {
        public EmptyViewModel()
        {
            AnalyticsScreenName = "Empty";
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            CheckNoDataFound(0);
        }
    }
}
