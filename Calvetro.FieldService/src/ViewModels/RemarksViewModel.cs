/*
 * Backs a remarks screen for a work card: it copies three remark texts from the MainCard in
 * Parameter, lets the user edit the service-remarks text, and writes it back through the work
 * repository on Done. OnInitialized needs Parameter set first, because HandleReachability and
 * SetData read it. IsEditable comes from the connection state and the card's ActualRealization and
 * ReadOnly flags, and it also decides whether the timestamp button shows. Three expand commands
 * show one remark section at a time by switching visibility flags and grid row heights. Leaving
 * with changed text asks for confirmation, while saving broadcasts a "RemarksSaved" message before
 * navigating back.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using ConnectionTitlebar = Calvetro.FieldService.Controls.ViewModels.ConnectionTitlebarViewModel;

namespace Calvetro.FieldService.ViewModels
{
	public class RemarksViewModel : BaseFieldServiceViewModel, IRemarksViewModel
	{
		private readonly IWorkRepository _workRepository;
		private readonly IApplicationInfo _applicationInfo;
		private readonly INavigationService _navigationService;
		private ISettings _settings;
		private Stream _serviceCallChevron;
        private ConnectionTitlebar _titleBar;
		private string _myServiceRemarks;
		private string _plannerRemarks;
		private string _serviceCallRemarks;
		private Color _onlineColor;
		private bool _isEditable;
		private MainCard _parameter;
		private bool _myServiceRemarksIsVisible;
		private bool _serviceCallRemarksIsVisible;
		private bool _plannerRemarksIsVisible;
		private bool _isTimeStampCommandVisible;
		private IconLabelButtonViewModel _saveButton;
        /// <summary>
        /// Row heights for the three sections: the expand handlers give the open section one star
        /// and the others zero absolute, so the open section takes all the free space.
        /// </summary>
        private GridLength _serviceCallRemarksHeight;
        private GridLength _plannerRemarksHeight;
        private GridLength _myServiceRemarksHeight;
        public RemarksViewModel(IWorkRepository workRepository, IApplicationInfo applicationInfo, ISettings settings, INavigationService navigationService)
        {
	        _settings = settings;
	        _applicationInfo = applicationInfo;
            _workRepository = workRepository;
            _navigationService = navigationService;
            MyServiceRemarksIsVisible = true;
            PlannerRemarksIsVisible = false;
            ServiceCallRemarksIsVisible = false;
            // IsEditable still holds its default false here, so the timestamp button starts hidden
            // until OnInitialized sets both values again.
            IsTimeStampCommandVisible = IsEditable;
            DoneCommand = new Command(DoSave);
            ExpandMyRemarksCommand = new Command(HandleExpandMyRemarks);
            ExpandServiceCallCommand = new Command(HandleExpandServiceCall);
            ExpandPlannerRemarksCommand = new Command(HandleExpandPlannerRemarks);
            TimeStampCommand = new Command(HandleTimestamp);
            ServiceCallChevron = SvgIconLoader.GetStream(CoreIcons.ChevronUp);
            Titlebar = new ConnectionTitlebar(Translator.Translate("228", "Remarks"), string.Empty,true);
            // The button's Command is DoneCommand itself, so tapping it runs DoSave just as a
            // direct binding to DoneCommand would.
            SaveButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("31381", "Done")) { Command = DoneCommand};
        }

        /// <summary>
        /// Appends a stamp line to the service remarks: a leading newline only when non-blank text
        /// is already there, then the stamp, then a trailing newline. For example, "Pump checked"
        /// becomes "Pump checked", newline, "[name date]", newline. Null or empty remarks become
        /// just the stamp and a newline, and whitespace-only text keeps its whitespace with the
        /// stamp directly after it.
        /// </summary>
        private void HandleTimestamp(object obj)
        {
	        string newLine = string.IsNullOrWhiteSpace(MyServiceRemarks)? string.Empty : Environment.NewLine;
	        newLine += GenerateTimeStamp(_applicationInfo.UserInfo?.FullName) + Environment.NewLine;
            MyServiceRemarks += newLine;
        }

        /// <summary>
        /// Builds "[" + name + " " + date + "]" from the current local time formatted by
        /// DateHelper. A null name concatenates as empty text, giving "[ date]".
        /// </summary>
        private string GenerateTimeStamp(string fullName)
        {
	        string date = DateHelper.DateTimeFromDate(DateTime.Now, true);
	        return "[" + fullName + " " + date + "]";
        }
        /// <summary>
        /// Order matters here. HandleReachability sets the colour, the title bar status and a first
        /// IsEditable, and it reads Parameter, so Parameter must be assigned beforehand or a
        /// NullReferenceException follows. SetData then loads the texts, and the timestamp
        /// visibility is copied only once IsEditable is final.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            HandleReachability();
            IsLoading = false;
            MyServiceRemarksIsVisible = true;
            SetData();
            // Assigned after HandleReachability, so here the card flags narrow the editability
            // that the connection branch set.
            IsEditable = IsEditable && !Parameter.ActualRealization && !Parameter.ReadOnly;
            PlannerRemarksIsVisible = false;
            ServiceCallRemarksIsVisible = false;
            IsTimeStampCommandVisible = IsEditable;
            _page.KeyboardPaddingOverride = true;
            // Starts with the service-remarks section expanded and the other two collapsed to zero
            // height.
            HandleExpandMyRemarks(null);
        }

        /// <summary>
        /// Compares the card's stored remarks with the edited text by string value. If they are
        /// equal it navigates back at once; otherwise the confirm dialog decides. It returns true
        /// in both cases.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
	        if (Parameter.JobDetailRemarks == MyServiceRemarks)
	        {
		        _navigationService.GoBack();
	        }
	        else
	        {
                ShowBackButtonDialog();
	        }
	        return true;
        }
        /// <summary>
        /// This method is async void, so callers do not wait for it. Navigation happens only when
        /// the user answers Yes; No leaves the page and the edited text as they are.
        /// </summary>
        public async void ShowBackButtonDialog()
        {
	        var result = await Utilities.ShowDialog(Translator.Translate("18944", "Are you sure you want to cancel?"),
		        Translator.Translate("15595", "Your changes will not be saved"), Translator.Translate("1014", "Yes"),
		        Translator.Translate("1015", "No"));
	        if (result)
	        {
		        await _navigationService.GoBack();
	        }
        }
        /// <summary>
        /// Chooses one of three states. A true "FieldServiceLocal" setting is checked first and
        /// ignores the network: gray, Offline, editable per the card flags. Otherwise, no internet
        /// access gives the red resource colour, Disconnected and no editing. Internet access gives
        /// green, Connected and editing per the card flags. The title bar receives the status only
        /// if it exists.
        /// </summary>
        protected override void HandleReachability()
        {
	        base.HandleReachability();
	        var isOnline = !_settings.GetBoolValue("FieldServiceLocal");
	        ConnectionStatus status = ConnectionStatus.Connected;
	        if (!isOnline)
	        {
		        OnlineColor = Color.Gray;
		        IsEditable = !Parameter.ActualRealization && !Parameter.ReadOnly;
		        status = ConnectionStatus.Offline;
	        }
	        else if (Connectivity.NetworkAccess != NetworkAccess.Internet)
	        {
				OnlineColor = (Color)Application.Current.Resources["RedMedium"];
		        IsEditable = false;
                status = ConnectionStatus.Disconnected;
	        }
	        else
	        {
				OnlineColor = (Color)Application.Current.Resources["GreenMedium"];
		        IsEditable = !Parameter.ActualRealization && !Parameter.ReadOnly;
	        }
	        Titlebar?.SetStatus(status);
        }
        /// <summary>
        /// Copies the card's three remark fields. DoSave writes back only JobDetailRemarks, so
        /// changes to the planner and service-call texts are never saved.
        /// </summary>
        private void SetData()
        {
	        MyServiceRemarks = Parameter.JobDetailRemarks;
	        PlannerRemarks = Parameter.ServiceRemarks;
	        ServiceCallRemarks = Parameter.RequestRemarks;
        }
        /// <summary>
        /// Each expand handler leaves exactly one section visible with a one-star height and sets
        /// the other two to zero. This one sets the shared chevron to up, the planner handler sets
        /// it to down, and the service-call handler leaves it as it was.
        /// </summary>
        private void HandleExpandMyRemarks(object obj)
        {
            MyServiceRemarksIsVisible = true;
            PlannerRemarksIsVisible = false;
            ServiceCallRemarksIsVisible = false;
            ServiceCallChevron = SvgIconLoader.GetStream(CoreIcons.ChevronUp);
            ServiceCallRemarksHeight = new GridLength(0.0, GridUnitType.Absolute);
            PlannerRemarksHeight = new GridLength(0.0, GridUnitType.Absolute);
            MyServiceRemarksHeight = new GridLength(1.0, GridUnitType.Star);
        }

        private void HandleExpandPlannerRemarks(object obj)
        {
            MyServiceRemarksIsVisible = false;
            PlannerRemarksIsVisible = true;
            ServiceCallRemarksIsVisible = false;
            ServiceCallChevron = SvgIconLoader.GetStream(CoreIcons.ChevronDown);
            ServiceCallRemarksHeight = new GridLength(0.0, GridUnitType.Absolute);
            PlannerRemarksHeight = new GridLength(1.0, GridUnitType.Star);
            MyServiceRemarksHeight = new GridLength(0.0, GridUnitType.Absolute);
        }

        private void HandleExpandServiceCall(object obj)
        {
            MyServiceRemarksIsVisible = false;
            PlannerRemarksIsVisible = false;
            ServiceCallRemarksIsVisible = true;
            ServiceCallRemarksHeight = new GridLength(1.0, GridUnitType.Star);
            PlannerRemarksHeight = new GridLength(0.0, GridUnitType.Absolute);
            MyServiceRemarksHeight = new GridLength(0.0, GridUnitType.Absolute);
        }

        /// <summary>
        /// Copies the edited text into the card before the repository call so that UpdateRemarks
        /// sends it. Once the update completes, it sends "RemarksSaved" with IRemarksViewModel as
        /// the sender type, so subscribers must register with that type and that message string,
        /// and then it navigates back.
        /// </summary>
        private async void DoSave()
		{
			IsLoading = true;
			Parameter.JobDetailRemarks = MyServiceRemarks;
			await _workRepository.UpdateRemarks(Parameter);
				MessagingCenter.Instance.Send<IRemarksViewModel>(this, "RemarksSaved");
				await _navigationService.GoBack();
		}
        public string DoneLabel => Translator.Translate("31381", "Done");
        /// <summary>
        /// Labels are upper-cased with the invariant culture, so the result does not depend on the
        /// device locale.
        /// </summary>
        public string PlannerRemarksLabel => Translator.Translate("40913","Planner's remarks").ToUpperInvariant();
        public string ServiceCallLabel => Translator.Translate("40933","Service call").ToUpperInvariant();
        public string MyServiceRemarksLabel => Translator.Translate("40914","My service remarks").ToUpperInvariant();
        public Stream ServiceCallChevron
        {
	        get => (_serviceCallChevron);
	        set => SetProperty(ref _serviceCallChevron, value);
        }
        /// <summary>
        /// These getters call GetStream on every read, so each read gets a newly loaded icon
        /// stream.
        /// </summary>
        public Stream MyRemarksChevron => SvgIconLoader.GetStream(CoreIcons.ChevronDown);
        public Stream PlannerRemarksChevron => SvgIconLoader.GetStream(CoreIcons.ChevronUp);
        public Stream StopwatchIcon => SvgIconLoader.GetStream(CoreIcons.StopWatch);
        public ConnectionTitlebar Titlebar
		{
			get => (_titleBar);
			set => SetProperty(ref _titleBar, value);
		}
        /// <summary>
        /// Text setters compare ordinally and raise PropertyChanged only on a real change, so
        /// assigning identical text raises no event.
        /// </summary>
        public string MyServiceRemarks
        {
	        get => _myServiceRemarks;
	        set
	        {
		        if (string.Equals(_myServiceRemarks, value, StringComparison.Ordinal))
		        {
			        return;
		        }
		        _myServiceRemarks = value;
		        OnPropertyChanged();
	        }
        }
        public string PlannerRemarks
        {
	        get => _plannerRemarks;
	        set
	        {
		        if (string.Equals(_plannerRemarks, value, StringComparison.Ordinal))
		        {
			        return;
		        }
		        _plannerRemarks = value;
		        OnPropertyChanged();
	        }
        }
        public string ServiceCallRemarks
        {
	        get => _serviceCallRemarks;
	        set
	        {
		        if (string.Equals(_serviceCallRemarks, value, StringComparison.Ordinal))
		        {
			        return;
		        }
		        _serviceCallRemarks = value;
		        OnPropertyChanged();
	        }
        }
        /// <summary>
        /// Private setter: HandleReachability is the only place that changes the colour.
        /// </summary>
        public Color OnlineColor
        {
	        get => _onlineColor;
	        private set
	        {
		        if (_onlineColor == value)
		        {
			        return;
		        }
		        _onlineColor = value;
		        OnPropertyChanged();
	        }
        }
        /// <summary>
        /// Set twice during initialization, first by the connection branch and then narrowed by the
        /// card flags. The equality check means the view is notified only when the value actually
        /// changes.
        /// </summary>
        public bool IsEditable
        {
	        get => _isEditable;
	        set
	        {
		        if (_isEditable == value)
		        {
			        return;
		        }
		        _isEditable = value;
		        OnPropertyChanged();
	        }
        }
        /// <summary>
        /// Must be assigned before OnInitialized. HandleReachability, SetData, OnBackButtonPressed
        /// and DoSave all read it without a null check.
        /// </summary>
        public MainCard Parameter
        {
	        get => _parameter;
	        set => SetProperty(ref _parameter, value);
        }
        public bool MyServiceRemarksIsVisible
        {
            get => _myServiceRemarksIsVisible;
            set
            {
                if (_myServiceRemarksIsVisible == value)
                {
                    return;
                }
                _myServiceRemarksIsVisible = value;
                OnPropertyChanged();
            }
        }
        public bool ServiceCallRemarksIsVisible
        {
            get => _serviceCallRemarksIsVisible;
            set
            {
                if (_serviceCallRemarksIsVisible == value)
                {
                    return;
                }

                _serviceCallRemarksIsVisible = value;
                OnPropertyChanged();
            }
        }
        public bool PlannerRemarksIsVisible
        {
            get => _plannerRemarksIsVisible;
            set
            {
                if (_plannerRemarksIsVisible == value)
                {
                    return;
                }

                _plannerRemarksIsVisible = value;
                OnPropertyChanged();
            }
        }
        public bool IsTimeStampCommandVisible
        {
            get => _isTimeStampCommandVisible;
            set
            {
                if (_isTimeStampCommandVisible == value)
                {
                    return;
                }

                _isTimeStampCommandVisible = value;
                OnPropertyChanged();
            }
        }
        public IconLabelButtonViewModel SaveButton
        {
	        get => (_saveButton);
	        set => SetProperty(ref _saveButton, value);
        }
        public GridLength ServiceCallRemarksHeight
        {
            get => _serviceCallRemarksHeight;
            set => SetProperty(ref _serviceCallRemarksHeight, value);
        }

        public GridLength PlannerRemarksHeight
        {
            get => _plannerRemarksHeight;
            set => SetProperty(ref _plannerRemarksHeight, value);
        }

        public GridLength MyServiceRemarksHeight
        {
            get => _myServiceRemarksHeight;
            set => SetProperty(ref _myServiceRemarksHeight, value);
        }
        public ICommand DoneCommand { get; }
        public ICommand ExpandPlannerRemarksCommand { get; }
        public ICommand ExpandMyRemarksCommand { get; }
        public ICommand ExpandServiceCallCommand { get; }
        public ICommand TimeStampCommand { get; }
    }
}
