/*
 * Shows a popup of grouped actor cells handed in as the navigation parameter. Tapping an enabled
 * cell logs an analytics event, closes the popup and opens the "Resource" entity with that cell's
 * Id.
 */
using System.Collections.Generic;
using System.Windows.Input;
using CyveTix.App.Helpers;
using CyveTix.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers.Collections;
using TorveDor.Request.Controls.Cells.CellModels;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.ViewModels
{
    /// <summary>
    /// The people of a process-flow stage, grouped as remarked, persons and role; tapping one
    /// opens that employee.
    /// </summary>
    public class OtherPeopleListViewModel : BasePopupViewModel, IOtherPeopleListViewModel
    {
        private readonly INavigationService _navigationService;

        public OtherPeopleListViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            AnalyticsScreenName = "RequestOtherPeople";
            SetTitle(Translator.Translate("12", "Person"));
            TapCommand = new Xamarin.Forms.Command<ActorCellModel>(HandleTapCommand);
        }

        /// <summary>
        /// Parameter passes straight through to People, so the groups the navigation hands in are
        /// the same list the view binds to.
        /// </summary>
        public List<GroupingCollection<ActorCellModel>> Parameter
        {
            get => People;
            set => People = value;
        }

        public List<GroupingCollection<ActorCellModel>> People { get; set; }

        public ICommand TapCommand { get; }

        private async void HandleTapCommand(ActorCellModel cell)
        {
            // A null or disabled cell does nothing, so a disabled actor stays listed but cannot be
            // opened.
            if (cell == null || !cell.IsEnabled)
            {
                return;
            }

            AnalyticsCore.SendEvent(AnalyticsScreenName, "PersonTapped");
            // The popup is closed first, and only then is the entity navigation awaited.
            Close();
            await _navigationService.NavigateToEntity("Resource", cell.Id);
        }
    }
}
