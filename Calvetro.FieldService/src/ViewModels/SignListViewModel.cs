/*
 * Loads the orders of one account into selectable rows and sends the chosen ones to the next step
 * of the sign flow. OnInitialized first sets the connection state from the local-mode setting and
 * the network, then loads the rows. A pull-to-refresh loads them again into a new collection. Each
 * row reports its check changes back, so the Next button follows the selection. HandleNext reads
 * the online flag set by HandleReachability to choose between two targets: the device preview gets
 * the row models, and the server report preview gets only job detail IDs plus the account names.
 */
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.Helpers;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// First step of the sign flow: lists the open orders for the account in Parameter and passes
    /// the selected ones to either the device preview or the server report preview.
    /// </summary>
    public class SignListViewModel : BaseFieldServiceViewModel, ISignListViewModel
    {
        #region Private Fields

        private ISettings _settings;

        private INavigationService _navigationService;

        private IWorkRepository _workRepository;

        private ISignRepository _signRepository;

        private FieldServiceApplicationInfo _applicationInfo;

        /// <summary>
        /// True unless the FieldServiceLocal setting is on. HandleReachability sets it and
        /// HandleNext reads it. A missing network only changes the title bar and leaves this flag
        /// true.
        /// </summary>
        private bool _online;

        private IconLabelButtonViewModel _nextButton;

        private bool _isNextButtonEnabled;

        private ConnectionTitlebarViewModel _titleBar;

        private ObservableCollection<SignListCellModel> _signList;

        private MainCard _parameter;
        private ICommand _nextCommand;
        private bool _isRefreshing;

        #endregion Private Fields

        #region Public Constructors

        public SignListViewModel(
            IWorkRepository workRepository,
            ISignRepository signRepository,
            INavigationService navigationService,
            ISettings settings,
            IApplicationInfo applicationInfo) : base()
        {
            // The cast with as gives null for any other IApplicationInfo implementation.
            // HandleNext reads SignProcessMode only when _online is true, because the || stops at
            // !_online.
            this._applicationInfo = applicationInfo as FieldServiceApplicationInfo;
            this._workRepository = workRepository;
            this._signRepository = signRepository;
            this._navigationService = navigationService;
            this._settings = settings;
            this.RefreshCommand = new Command(this.HandleRefresh);
            this.TitleBar = new ConnectionTitlebarViewModel(Translator.Translate("40925", "Select Orders"), string.Empty, true);
            // NextCommand must be assigned before NextButton is built, because the object
            // initializer copies the current NextCommand value into the button.
            this.NextCommand = new Command(this.HandleNext);
            this.NextButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.ChevronRight), Translator.Translate("8852", "Next"), false, true, false, false, false)
            {
                Command = this.NextCommand
            };
            // Starts enabled. GetData then sets it from the current selection.
            this.IsNextButtonEnabled = true;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Uses the same text as the title bar heading set in the constructor.
        /// </summary>
        public string Step1Description
        {
            get { return Translator.Translate("40925", "Select Orders"); }
        }

        public string Step2Description
        {
            get { return Translator.Translate("40916", "Delivery note"); }
        }

        public string Step3Description
        {
            get { return Translator.Translate("40861", "Sign"); }
        }

        public bool ExtendedLabelsVisible
        {
            // Extended labels are shown only on tablet and desktop idioms. Phones get the short
            // layout.
            get { return Device.Idiom.Equals(TargetIdiom.Tablet) || Device.Idiom.Equals(TargetIdiom.Desktop); }
        }

        public IconLabelButtonViewModel NextButton
        {
            get { return this._nextButton; }
            set
            {
                // The setters in this class skip the change notification when the new value equals
                // the old one, so assigning the same instance again causes no rebinding.
                if (object.Equals(this._nextButton, value))
                {
                    return;
                }

                this._nextButton = value;
                this.RaisePropertyChanged(nameof(NextButton));
            }
        }

        public bool IsNextButtonEnabled
        {
            get { return this._isNextButtonEnabled; }
            set
            {
                if (this._isNextButtonEnabled == value)
                {
                    return;
                }

                this._isNextButtonEnabled = value;
                this.RaisePropertyChanged(nameof(IsNextButtonEnabled));
            }
        }

        public ConnectionTitlebarViewModel TitleBar
        {
            get { return this._titleBar; }
            set
            {
                if (object.Equals(this._titleBar, value))
                {
                    return;
                }

                this._titleBar = value;
                this.RaisePropertyChanged(nameof(TitleBar));
            }
        }

        public ObservableCollection<SignListCellModel> SignList
        {
            get { return this._signList; }
            set
            {
                if (object.Equals(this._signList, value))
                {
                    return;
                }

                this._signList = value;
                this.RaisePropertyChanged(nameof(SignList));
            }
        }

        public MainCard Parameter
        {
            get { return this._parameter; }
            set
            {
                if (object.Equals(this._parameter, value))
                {
                    return;
                }

                this._parameter = value;
                this.RaisePropertyChanged(nameof(Parameter));
            }
        }

        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Sets IsRefreshing before loading. GetData clears it in its finally block, but only if no
        /// newer load has replaced SignList in the meantime.
        /// </summary>
        public void HandleRefresh()
        {
            this.IsRefreshing = true;
            this.GetData();
        }

        public ICommand NextCommand
        {
            get { return this._nextCommand; }
            set
            {
                if (object.Equals(this._nextCommand, value))
                {
                    return;
                }

                this._nextCommand = value;
                this.RaisePropertyChanged(nameof(NextCommand));
            }
        }

        public bool IsRefreshing
        {
            get { return this._isRefreshing; }
            // The setter is private, so only HandleRefresh and GetData change it and the view can
            // only read it.
            private set
            {
                if (this._isRefreshing == value)
                {
                    return;
                }

                this._isRefreshing = value;
                this.RaisePropertyChanged(nameof(IsRefreshing));
            }
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// HandleReachability runs before GetData, so _online and the title bar status are set
        /// before any row can be selected and Next pressed. GetData reads Parameter.AccountID, so
        /// Parameter must be assigned before initialization.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            this.HandleReachability();
            this.GetData();
        }

        protected override void HandleReachability()
        {
            base.HandleReachability();
            // The local-mode setting is checked first, so Offline takes priority over
            // Disconnected. With local mode on and no network, the title bar shows Offline.
            this._online = !this._settings.GetBoolValue("FieldServiceLocal");
            if (!this._online)
            {
                this.TitleBar.SetStatus(ConnectionStatus.Offline);
                return;
            }

            if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                this.TitleBar.SetStatus(ConnectionStatus.Disconnected);
                return;
            }

            this.TitleBar.SetStatus(ConnectionStatus.Connected);
        }

        #endregion Protected Methods

        #region Private Methods

        private async void HandleNext()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SignFlowNextStep");

            // Local mode and Device_Signature mode both use the on-device preview. Otherwise, when
            // online, the server report preview gets only the job detail IDs as strings.
            if ((!this._online) || (this._applicationInfo.SignProcessMode == Helpers.SignProcessMode.Device_Signature))
            {
                // The device preview receives the selected cell models themselves and the whole
                // MainCard, rather than IDs.
                await this._navigationService.NavigateTo<IDevicePreviewViewModel>(
                    new SignParameter()
                    {
                        MainCard = Parameter,
                        SelectedItems = SignList.Where(s => s.IsSelected).ToList()
                    });
            }
            else if (this._online)
            {
                var selecteditems = SignList.Where(s => s.IsSelected).ToList();
                var par = new SignDocumentParameter();
                // The array has one slot per selected order, in list order. For example, three
                // selected orders give three IDs.
                par.JobDetailIds = new string[selecteditems.Count];
                par.CustomerName = this.Parameter.AccountName;
                par.AccountContactName = Parameter.AccountContactName;
                for (int i = 0; i < selecteditems.Count; i++)
                {
                    // Each ID is converted with ToString, because the report parameter holds an
                    // array of strings.
                    par.JobDetailIds[i] = selecteditems[i].Item.JobDetailID.ToString();
                }

                await this._navigationService.NavigateTo<ISSRSPreviewViewModel>(
                    par);
            }
        }

        /// <summary>
        /// Recomputes from the whole list rather than counting changes, so the result stays right
        /// whatever order rows are checked and unchecked in. With no rows, Any gives false.
        /// </summary>
        private void Cell_ItemChecked(object sender, System.EventArgs e)
        {
            // Next is enabled while at least one order is selected.
            this.IsNextButtonEnabled = this.SignList.Any(s => s.IsSelected);
        }

        /// <summary>
        /// Builds a fresh collection on each call, so a refresh never duplicates rows. Needs
        /// Parameter to be set, since it reads AccountID.
        /// </summary>
        private async void GetData()
        {
            // The new, empty collection is published before the await, so the view clears at once.
            // Its identity also marks this call as the latest load.
            var list = new ObservableCollection<SignListCellModel>();
            this.SignList = list;
            try
            {
                var result = await this._signRepository.GetSignList(this.Parameter.AccountID);
                // Guards against overlapping loads. Example: a refresh starts load A, then a
                // second refresh starts load B and replaces SignList. When A's result arrives,
                // list is A's collection and not SignList, so A returns and leaves B's rows and
                // state alone. The same check guards the catch and finally blocks.
                if (list != this.SignList)
                {
                    return;
                }

                // An empty result shows the no-data state and leaves Next disabled.
                this.NoDataFound = result.Count == 0;
                foreach (var item in result)
                {
                    var newcell = new SignListCellModel(item, true);
                    // Each cell is subscribed so that checking or unchecking it updates the Next
                    // button.
                    newcell.ItemChecked += this.Cell_ItemChecked;
                    list.Add(newcell);
                }

                // Computed once after all rows are in, from the selection state each cell starts
                // with.
                this.IsNextButtonEnabled = this.SignList.Any(s => s.IsSelected);
            }
            catch (System.Exception e)
            {
                // A failure in a stale load is dropped silently. Only the latest load shows the
                // no-data state, disables Next and hands the exception to the shared handler.
                if (list == this.SignList)
                {
                    this.NoDataFound = true;
                    this.IsNextButtonEnabled = false;
                    await CyveTix.App.Helpers.Utilities.HandleException(e);
                }
            }
            finally
            {
                if (list == this.SignList)
                {
                    // IsLoading and IsRefreshing are cleared on success and on failure alike, so
                    // the spinner stops either way.
                    this.IsLoading = false;
                    this.IsRefreshing = false;
                }
            }
        }
        #endregion Private Methods
    }
}
