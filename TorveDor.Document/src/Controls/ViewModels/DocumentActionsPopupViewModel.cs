/*
 * Holds a DocumentActionsContainerViewModel as the popup's Parameter, skipping same-reference
 * assignments, and names the analytics screen on construction.
 */
using CyveTix.App.ViewModels.BaseClasses;

namespace TorveDor.Document.Controls.ViewModels
{
    public class DocumentActionsPopupViewModel : BasePopupViewModel, IDocumentActionsPopupViewModel
    {
        private DocumentActionsContainerViewModel _parameter;
        public DocumentActionsContainerViewModel Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value)) return;

                _parameter = value;
                OnPropertyChanged();
            }
        }

        public DocumentActionsPopupViewModel()
        {
            AnalyticsScreenName = "DocumentActionsPopup";
        }
    }
}
