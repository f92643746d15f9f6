/*
 * Request type picker. GetData loads the recently used types and the categorised types for the
 * current mode into one full grouped list. The search handler filters a copy of that list as the
 * user types. A tap resolves the entity loader for the mode, loads a new request with the prefill
 * data plus the chosen type, and navigates to its edit card. The mode, prefill data and BackTo all
 * come from the RequestTypeListParameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers.Collections;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.ViewModels
{
    /// <summary>
    /// Lists the request types the user may create, the recently used ones first, and opens a
    /// new request of the tapped type in the edit card, filled with the parameter's prefill data.
    /// </summary>
    public class RequestTypeListViewModel : BaseViewModel, IRequestTypeListViewModel
    {
        /// <summary>
        /// These are protected because subclasses can override OnRequestTypeChosen and need the
        /// same services.
        /// </summary>
        protected readonly INavigationService NavigationService;
        protected readonly IRequestRepository RequestRepository;
        /// <summary>
        /// The unfiltered groups, kept so that clearing a search can restore them. They start
        /// empty, so a search before loading finds nothing.
        /// </summary>
        private List<GroupingCollection<RequestTypeCellModel>> _fullList = new List<GroupingCollection<RequestTypeCellModel>>();
        /// <summary>
        /// Blocks a second tap while a chosen type is still being loaded and opened.
        /// </summary>
        private bool _itemTapped;

        public RequestTypeListViewModel(INavigationService navigationService, IRequestRepository requestRepository)
        {
            NavigationService = navigationService;
            RequestRepository = requestRepository;
            AnalyticsScreenName = "RequestTypeList";

            Titlebar = new TitlebarViewModel(Translator.Translate("43802", "Create a request"));
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), false, AnalyticsScreenName, true);
            // Searching runs on every keystroke, not only on submit.
            SearchOverlay.SearchWhileTypeing = true;
            SearchOverlay.SearchStarted += HandleSearchStarted;
            Titlebar.AddRightButton(SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.Search), Translator.Translate("8788", "Search"), new Command(() => SearchOverlay.ShowHide()));
            TapCommand = new Xamarin.Forms.Command<RequestTypeCellModel>(async cell => await HandleTapped(cell));
        }

        public RequestTypeListParameter Parameter { get; set; }

        public TitlebarViewModel Titlebar { get; }

        public SearchOverlayViewModel SearchOverlay { get; }

        public List<GroupingCollection<RequestTypeCellModel>> RequestTypeList { get; set; }

        public ICommand TapCommand { get; }

        /// <summary>
        /// Without a parameter the list works in Normal mode.
        /// </summary>
        protected RequestTypeListMode Mode => Parameter?.Mode ?? RequestTypeListMode.Normal;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            GetData();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            RequestRepository.Cancel();
        }

        protected async void GetData()
        {
            IsLoading = true;
            try
            {
                var groups = new List<GroupingCollection<RequestTypeCellModel>>();
                var recent = await RequestRepository.GetRecentRequestTypeList(Mode);
                // The recent categories are flattened into one "Recent" group. A null result or no
                // types adds no group.
                var recentTypes = recent?.SelectMany(c => c.RequestTypes).ToList() ?? new List<RequestType>();
                if (recentTypes.Count > 0)
                {
                    groups.Add(CreateGroup(Translator.Translate("1516", "Recent"), recentTypes));
                }

                var categories = await RequestRepository.GetRequestTypeList(Mode) ?? new List<RequestTypeCategory>();
                // Categories without types are left out. Every group added is therefore non-empty,
                // so a group count of zero means no types at all.
                groups.AddRange(categories.Where(c => c.RequestTypes.Count > 0).Select(c => CreateGroup(c.CategoryDescription, c.RequestTypes)));

                _fullList = groups;
                // RequestTypeList gets its own list of the same groups, so a search can replace it
                // without touching _fullList.
                RequestTypeList = new List<GroupingCollection<RequestTypeCellModel>>(_fullList);
                CheckNoDataFound(_fullList.Count, false);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            IsLoading = false;
        }

        private GroupingCollection<RequestTypeCellModel> CreateGroup(string header, IEnumerable<RequestType> types)
        {
            var group = new GroupingCollection<RequestTypeCellModel>(header);
            foreach (var type in types)
            {
                group.Add(new RequestTypeCellModel(type));
            }
            return group;
        }

        private void HandleSearchStarted(object sender, SearchParameter e)
        {
            // A null or empty term restores the full grouped list.
            if (string.IsNullOrEmpty(e?.SearchTerm))
            {
                RequestTypeList = new List<GroupingCollection<RequestTypeCellModel>>(_fullList);
            }
            else
            {
                var term = e.SearchTerm.ToLowerInvariant();
                var found = CreateGroup(Translator.Translate("8788", "Search"), _fullList.SelectMany(g => g)
                    .Where(c => (c.Description ?? string.Empty).ToLowerInvariant().Contains(term) || c.RequestType.Contains(term))
                    .GroupBy(c => c.Item.ID).Select(g => g.First().Item));
                RequestTypeList = new List<GroupingCollection<RequestTypeCellModel>> { found };
            }

            CheckNoDataFound(RequestTypeList.Sum(g => g.Count), false);
            // The overlay's busy state is cleared after each search.
            SearchOverlay.SetBusy(false);
        }

        private async Task HandleTapped(RequestTypeCellModel cell)
        {
            // A null cell or a tap during another pending choice is ignored.
            if (cell == null || _itemTapped)
            {
                return;
            }

            _itemTapped = true;
            cell.IsDoingAction = true;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
            try
            {
                await OnRequestTypeChosen(cell.Item);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // The cell's busy state and the tap flag are reset even after a failure, since the
            // exception is caught above.
            cell.IsDoingAction = false;
            _itemTapped = false;
        }

        /// <summary>
        /// Loads a new request of the chosen type and opens it in its edit card.
        /// </summary>
        protected virtual async Task OnRequestTypeChosen(RequestType requestType)
        {
            // The prefill list is copied, so the parameter's own list is never changed.
            var prefillData = new List<object>(Parameter?.PrefillData ?? new List<object>());
            // Any earlier RequestType property is removed before the chosen one is added, so
            // exactly one remains.
            prefillData.RemoveAll(p => p is IRequestProperty property && "RequestType".Equals(property.Name));
            prefillData.Add(new RequestProperty<int?> { Name = "RequestType", Value = requestType.ID });

            // Calendar mode resolves the appointment loader. Every other mode uses the request
            // loader. The same key is passed on to the load call.
            var loaderKey = Mode == RequestTypeListMode.Calendar ? RequestIdentifier.Appointment : RequestIdentifier.Request;
            var loader = IoC.Container.Resolve<IEntityLoader<Guid>>(loaderKey);
            var result = await loader.LoadNewEntityCard(prefillData, loaderKey);
            // A null result leaves the user on this list.
            if (result != null)
            {
                // The card opens in Edit mode. BackTo is taken from this list's parameter, for
                // example the request list that started the creation.
                var parameter = new RequestNavigationParameter(result.Item2, CardMode.Edit) { BackTo = Parameter?.BackTo };
                await NavigationService.NavigateTo(result.Item1, parameter);
            }
        }
    }
}
