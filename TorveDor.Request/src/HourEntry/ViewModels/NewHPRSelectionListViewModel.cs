/*
 * A popup view model that lists request types in category groups and opens a new entry card for
 * the one tapped. Each time the view appears, GetData builds a staging list and publishes it as
 * RequestTypeList: first an optional project hours group holding a placeholder cell with no item,
 * then one group per category from the repository. HandleTap stores a RequestType property in
 * Parameter.PrefillData, picks an entity loader from the tapped cell and the app settings, loads a
 * new card and navigates to it in edit mode. Parameter has to be assigned before any tap, because
 * the tap handler reads and changes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Models;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;
using TorveDor.Request.Repositories;
using Xamarin.Forms;

namespace TorveDor.Request.HourEntry.ViewModels
{
    /// <summary>
    /// Request type picker shown as a popup; its state comes from the app's settings and from the
    /// request repository.
    /// </summary>
    public class NewHPRSelectionListViewModel : BasePopupViewModel, INewHPRSelectionListViewModel
    {
        #region fields

        private readonly INavigationService _navigationService;

		private readonly IRequestRepository _requestRepository;

        private readonly IApplicationInfo _app;

        /// <summary>
        /// Set to true by the constructor only when TimesheetRequestTypeWeek is missing or empty;
        /// together with IsProjectHourVisible it decides whether GetData adds the hour planning
        /// group.
        /// </summary>
        private bool _allowToRealizeOrEdit = false;

        private RequestTypeListParameter _parameter;
        private ObservableCollection<GroupingCollection<RequestTypeCellModel>> _requestTypeList;
        /// <summary>
        /// Staging list that GetData fills before publishing it; its group count is compared with
        /// RequestTypeList to decide whether to reload.
        /// </summary>
        private List<GroupingCollection<RequestTypeCellModel>> _templist = new List<GroupingCollection<RequestTypeCellModel>>();
        private bool _isProjectHourVisible;
		private ICommand _tapCommand;
		private TitlebarViewModel _titlebar;
        #endregion

        #region constructor

        /// <summary>
        /// Reads the settings once here, so later changes to ShowProjectHours or
        /// TimesheetRequestTypeWeek take effect only in a new instance.
        /// </summary>
        public NewHPRSelectionListViewModel(INavigationService navigationService, IApplicationInfo applicationInfo, IRequestRepository requestRepository)
        {
            AnalyticsScreenName = "PSARequestTypeList";
            _navigationService = navigationService;
			_requestRepository = requestRepository;

            _app = applicationInfo;

            // ShowProjectHours must parse as an integer. A value such as "yes" hides the project
            // hours group.
            bool showProject = _app.SynergySettings["ShowProjectHours"].Value != null && int.TryParse(_app.SynergySettings["ShowProjectHours"].Value.ToString(), out int showProjectHours) && showProjectHours == 1;
            IsProjectHourVisible = showProject;
            // The command parameter is the tapped cell model.
            TapCommand = new Command<RequestTypeCellModel>(HandleTap);
            SetTitle(Translator.Translate("41853", "Select type"));
            

            // Starts empty, so the Count check in GetData loads data the first time the view
            // appears.
            RequestTypeList = new ObservableCollection<GroupingCollection<RequestTypeCellModel>>();

            if (applicationInfo.SynergySettings["TimesheetRequestTypeWeek"].Value == null || applicationInfo.SynergySettings["TimesheetRequestTypeWeek"].Value.ToString().Length == 0)
                _allowToRealizeOrEdit = true;
        }

        #endregion

        #region event handlers
        /// <summary>
        /// Runs on every appearance, but GetData reloads only when its count check asks for it.
        /// </summary>
        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);

            GetData();
        }
        #endregion

        #region properties
        /// <summary>
        /// Carries PrefillData, which HandleTap adds to or changes, and BackTo, which is passed on
        /// to the next card.
        /// </summary>
        public RequestTypeListParameter Parameter
        {
            get => _parameter;
            set
            {
                if (object.Equals(_parameter, value))
                    return;
                _parameter = value;
                OnPropertyChanged ();
            }
        }
        public ObservableCollection<GroupingCollection<RequestTypeCellModel>> RequestTypeList
        {
            get => _requestTypeList;
            set
            {
                if (object.Equals(_requestTypeList, value))
                    return;
                _requestTypeList = value;
                OnPropertyChanged ();
            }
        }

        public bool IsProjectHourVisible
        {
            get => _isProjectHourVisible;
            set
            {
                if (_isProjectHourVisible == value)
                    return;
                _isProjectHourVisible = value;
                OnPropertyChanged ();
            }
        }

        public ICommand TapCommand
        {
            get => _tapCommand;
            set
            {
                if (object.Equals(_tapCommand, value))
                    return;
                _tapCommand = value;
                OnPropertyChanged ();
            }
        }

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            private set
            {
                if (object.Equals(_titlebar, value))
                    return;
                _titlebar = value;
                OnPropertyChanged ();
            }
        }
        #endregion
        #region private methods

		/// <summary>
		/// Opens a new card for the tapped cell; a null cell does nothing.
		/// </summary>
		private async void HandleTap(RequestTypeCellModel cell)
		{
			if(cell != null){
				AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

                // A null Item marks the hour planning placeholder that GetData creates.
                if(cell.Item == null)
                {
                    //Hour planning request type
                    int requestType = 0;
                    try
                    {
                        // A missing or non-numeric HourPlanningRequestType setting makes this
                        // throw, which shows an error and stops before any navigation.
                        requestType = int.Parse(_app.SynergySettings["HourPlanningRequestType"].Value.ToString());
                    }
                    catch
                    {
                        await Utilities.ShowErrorMessage(Translator.TranslateToDo("Request type not found"));
                        return;
                    }

                    RequestProperty<int?> prop = new RequestProperty<int?>() { Value = requestType, Name = "RequestType", DataType = CyveTix.Synergy.DataModels.DataType.Int };
                    if(Parameter.PrefillData == null) Parameter.PrefillData = new List<object>();
                    // Only one RequestType entry is kept in PrefillData, so repeated taps update
                    // it in place instead of appending another.
                    RequestProperty<int?> oldProp = Parameter.PrefillData.OfType<RequestProperty<int?>>().FirstOrDefault(x => x.Name.Equals("RequestType"));
                    if(oldProp == null)
                    {
                        Parameter.PrefillData.Add(prop);
                    }
                    else
                    {
                        // Item is null in this branch, so the stored value becomes requestType.
                        oldProp.Value = cell.Item?.ID ?? requestType;
                    }
                    try
                    {
                        IsLoading = true;
                        // The loader registered under the "HourEntry" key is given the same name
                        // as its entity type.
                        var result = await IoC.Container.Resolve<IEntityLoader<Guid>>("HourEntry").LoadNewEntityCard(Parameter.PrefillData, "HourEntry");
                        if (result != null)
                        {
                            // Item2 of the result becomes the card's data and Item1 is the
                            // navigation target.
                            RequestNavigationParameter requestParameter = new RequestNavigationParameter(result.Item2, CardMode.Edit);
                            requestParameter.BackTo = this.Parameter.BackTo;

                            await _navigationService.NavigateTo(result.Item1, requestParameter, null, true);
                        }

                    }
                    catch (Exception ex)
                    {
                        await Utilities.ShowErrorMessage(ex.Message);
                    }
                }
                else
                {
                    // Same RequestType handling as the hour planning branch, but using the tapped
                    // type's ID.
                    RequestProperty<int?> prop = new RequestProperty<int?>() { Value = cell.Item.ID, Name = "RequestType", DataType = CyveTix.Synergy.DataModels.DataType.Int };

					if(Parameter.PrefillData == null) Parameter.PrefillData = new List<object>();
					RequestProperty<int?> oldProp = Parameter.PrefillData.OfType<RequestProperty<int?>>().FirstOrDefault(x => x.Name.Equals("RequestType"));
					if(oldProp == null)
					{
						Parameter.PrefillData.Add(prop);
					}
					else
					{
						oldProp.Value = cell.Item.ID;
					}

					IEntityLoader<Guid> entityLoader = null;
                    string entityType = string.Empty;

                    // The vacation check comes first: if VacationRequestType is "12" and the
                    // tapped ID is 12, the TimeOff loader is used, even when SickRequestType also
                    // holds 12.
                    if (_app.SynergySettings["VacationRequestType"].Value != null
                    && !String.IsNullOrEmpty(_app.SynergySettings["VacationRequestType"].Value.ToString())
                    && int.Parse(_app.SynergySettings["VacationRequestType"].Value.ToString()) == cell.Item.ID)
                    {
                        entityLoader = IoC.Container.Resolve<IEntityLoader<Guid>>("TimeOff");
                        entityType = "TimeOff";
                    }
                    else if (_app.SynergySettings["SickRequestType"].Value != null
                        && !String.IsNullOrEmpty(_app.SynergySettings["SickRequestType"].Value.ToString())
                        && int.Parse(_app.SynergySettings["SickRequestType"].Value.ToString()) == cell.Item.ID)
                    {
                        entityLoader = IoC.Container.Resolve<IEntityLoader<Guid>>("SickLeave");
                        entityType = "SickLeave";
                    }
                    else
                    {
                        // Any type not matching the vacation or sick settings goes to the general
                        // Request loader with a null entity type.
                        entityLoader = IoC.Container.Resolve<IEntityLoader<Guid>>("Request");
                        entityType = null;
                    }

                    try
                    {
                        // Load and navigation errors are shown to the user as their message text.
                        var result = await entityLoader.LoadNewEntityCard(Parameter.PrefillData, entityType);
                        if (result != null)
                        {
                            RequestNavigationParameter requestParameter = new RequestNavigationParameter(result.Item2, CardMode.Edit);
                            requestParameter.BackTo = this.Parameter.BackTo;

                            await _navigationService.NavigateTo(result.Item1, requestParameter, null, true);
                        }

                    }
                    catch (Exception ex)
                    {
                        await Utilities.ShowErrorMessage(ex.Message);
                    }
                }
			}
		}

		/// <summary>
		/// Rebuilds the grouped list when needed and always clears IsLoading at the end.
		/// </summary>
		private async void GetData()
        {
			IsLoading = true;
            // Reload when the list is empty or when it has a different group count from the staged
            // list. The staged list is cleared first, so a reload rebuilds its groups from the
            // start.
            if(this.RequestTypeList.Count == 0 || _templist.Count != this.RequestTypeList.Count)
            {
                try
                {
                    RequestTypeList.Clear();
                    _templist.Clear();

                    // Both settings checks from the constructor must pass for the placeholder
                    // group to appear.
                    if (IsProjectHourVisible && _allowToRealizeOrEdit)
                    {
                        GroupingCollection<RequestTypeCellModel> cats = new GroupingCollection<RequestTypeCellModel>(Translator.Translate("37216", "Project hours"));
                        // A cell built with a null item is what HandleTap treats as hour planning.
                        RequestTypeCellModel fake = new RequestTypeCellModel(null);
                        var fakeDescription = Translator.Translate("38549", "Hour planning");
                        // A HourPlanningRequestTypeDescription setting, when present, replaces the
                        // translated default label.
                        if (_app.SynergySettings.Contains("HourPlanningRequestTypeDescription"))
                            fakeDescription = _app.SynergySettings["HourPlanningRequestTypeDescription"].Value.ToString();
                        fake.Description = fakeDescription;
                        cats.Add(fake);
                        _templist.Add(cats);
                    }
                    
                    // Types are asked for in PSA mode; each returned category gives one group.
                    var cache = await _requestRepository.GetRequestTypeList(RequestTypeListMode.PSA);
					// A null or empty result leaves only the placeholder group, if it was added.
					if (cache != null && cache.Any())
					{
						foreach (var c in cache)
						{
							// The category description becomes the group header, and each of its
							// request types becomes one cell.
							GroupingCollection<RequestTypeCellModel> gc = new GroupingCollection<RequestTypeCellModel>(c.CategoryDescription);

							foreach (var t in c.RequestTypes)
							{
								gc.Add(new RequestTypeCellModel(t));
							}
							_templist.Add(gc);
						}
					}
                    

                    // With the placeholder group plus three categories, this publishes four
                    // groups; on the next appearance both counts are four, so nothing reloads.
                    RequestTypeList = new ObservableCollection<GroupingCollection<RequestTypeCellModel>>(_templist);
                }
                catch (CalvetroAuthenticationException eaex)
                {
                    // Authentication failures go to the shared handler instead of being dropped.
                    await Utilities.HandleAuthenticationException(eaex);
                }
                catch (Exception)
                {
                }
            }
            // Runs whether or not a reload happened, so the loading state always ends.
            IsLoading = false;
        }
        #endregion
    }
}
