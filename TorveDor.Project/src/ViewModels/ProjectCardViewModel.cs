/*
 * Loads one project by the identifier held in Parameter and exposes its details as bindable
 * properties for a project card screen. OnInitialized starts GetDataAsync, which fetches the
 * project into _currentProject and then fills status, type, dates, account, manager, parent
 * project, company, remarks and title from that shared field. Every property setter returns early,
 * without change notification, when the new value equals the stored one. The four commands and the
 * monitor parameter builder read _currentProject or Parameter, so they expect the load to have
 * produced a project. If no project comes back, an error message is shown and navigation goes
 * back.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.IO;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Exceptions;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels;
using TorveDor.Project.Constants;
using TorveDor.Project.Models;
using TorveDor.Project.Repositories;
using Xamarin.Forms;
using Task=System.Threading.Tasks.Task;

namespace TorveDor.Project.ViewModels
{
    /// <summary>
    /// Card view model for a single project; it expects Parameter to hold the project identifier by
    /// the time OnInitialized runs, because GetDataAsync passes it straight to the repository.
    /// </summary>
    public class ProjectCardViewModel : BaseCardViewModel, IProjectCardViewModel
    {
        /// <summary>
        /// Used both to fetch the project and to record that it was opened.
        /// </summary>
        private readonly IProjectRepository _projectRepository;

        /// <summary>
        /// Null until GetDataAsync receives a project, and it stays null when the repository
        /// returns none; every Build and Load method and every command handler dereferences it.
        /// </summary>
        private ProjectItem _currentProject;

        /// <summary>
        /// Loaded once in the constructor so LoadAccount can reuse the same default image instead
        /// of creating a new one.
        /// </summary>
        private readonly ImageSource _defaultAccountImage;

        #region Details bindables

        private string statusLabel;

        public string StatusLabel
        {
            get => statusLabel;
            set 
            {
                // Ordinal comparison is case-sensitive, so a value that differs only in letter
                // case still counts as a change and raises a notification.
                if (string.Equals(statusLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                statusLabel = value;
                NotifyOfPropertyChange(nameof(StatusLabel));
            }
        }

        private string typeLabel;

        public string TypeLabel
        {
            get => typeLabel;
            set 
            {
                if (string.Equals(typeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                typeLabel = value;
                NotifyOfPropertyChange(nameof(TypeLabel));
            }
        }

        private Color statusColor;

        public Color StatusColor
        {
            get { return statusColor; }
            set
            {
                // Color is compared by value, so assigning an equal color raises no notification.
                if (statusColor == value)
                {
                    return;
                }

                statusColor = value;
                NotifyOfPropertyChange(nameof(StatusColor));
            }
        }

        private Stream statusIcon;

        public Stream StatusIcon
        {
            get => statusIcon;
            set
            {
                // Stream does not override Equals, so this is a reference check: two separate
                // streams for the same icon still count as a change.
                if (Equals(statusIcon, value))
                {
                    return;
                }

                statusIcon = value;
                NotifyOfPropertyChange(nameof(StatusIcon));
            }
        }

        private Stream typeIcon;

        public Stream TypeIcon
        {
            get => typeIcon;
            set
            {
                if (Equals(typeIcon, value))
                {
                    return;
                }

                typeIcon = value;
                NotifyOfPropertyChange(nameof(TypeIcon));
            }
        }

        private Stream rightDateIcon;

        public Stream RightDateIcon
        {
            get => rightDateIcon;
            set
            {
                if (Equals(rightDateIcon, value))
                {
                    return;
                }

                rightDateIcon = value;
                NotifyOfPropertyChange(nameof(RightDateIcon));
            }
        }

        private string rightDateSubLabel;

        public string RightDateSubLabel
        {
            get => rightDateSubLabel;
            // Private setter: only BuildDates in this class assigns the sub labels.
            private set 
            {
                if (string.Equals(rightDateSubLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                rightDateSubLabel = value;
                NotifyOfPropertyChange(nameof(RightDateSubLabel));
            }
        }

        private string rightDateLabel;

        public string RightDateLabel
        {
            get => rightDateLabel;
            set 
            {
                if (string.Equals(rightDateLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                rightDateLabel = value;
                NotifyOfPropertyChange(nameof(RightDateLabel));
            }
        }

        private Stream leftDateIcon;

        public Stream LeftDateIcon
        {
            get => leftDateIcon;
            set
            {
                if (Equals(leftDateIcon, value))
                {
                    return;
                }

                leftDateIcon = value;
                NotifyOfPropertyChange(nameof(LeftDateIcon));
            }
        }

        private string leftDateSubLabel;

        public string LeftDateSubLabel
        {
            get => leftDateSubLabel;
            private set 
            {
                if (string.Equals(leftDateSubLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                leftDateSubLabel = value;
                NotifyOfPropertyChange(nameof(LeftDateSubLabel));
            }
        }

        private string leftDateLabel;

        public string LeftDateLabel
        {
            get => leftDateLabel;
            set 
            {
                if (string.Equals(leftDateLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                leftDateLabel = value;
                NotifyOfPropertyChange(nameof(LeftDateLabel));
            }
        }

        #endregion

        /// <summary>
        /// Project identifier as a string; it goes to the repository and into the monitor
        /// parameters, and is compared ordinally like the other string properties.
        /// </summary>
        private string parameter;
        public string Parameter
        {
            get { return parameter; }
            set
            {
                if (string.Equals(parameter, value, StringComparison.Ordinal))
                {
                    return;
                }

                parameter = value;
                NotifyOfPropertyChange(nameof(Parameter));
            }
        }

        /// <summary>
        /// Created in the constructor; LoadTitle later changes its title and subtitle.
        /// </summary>
        private TitlebarViewModel _titlebar;

        public TitlebarViewModel Titlebar
        {
            get { return _titlebar; }
            set
            {
                if (Equals(_titlebar, value))
                {
                    return;
                }

                _titlebar = value;
                NotifyOfPropertyChange(nameof(Titlebar));
            }
        }

        private ImageSource requestImage;

        public ImageSource RequestImage
        {
            get { return requestImage; }
            set
            {
                if (Equals(requestImage, value))
                {
                    return;
                }

                requestImage = value;
                NotifyOfPropertyChange(nameof(RequestImage));
            }
        }

        private ImageSource _managerImage;
        public ImageSource ManagerImage
        {
            get { return _managerImage; }
            set
            {
                if (Equals(_managerImage, value))
                {
                    return;
                }

                _managerImage = value;
                NotifyOfPropertyChange(nameof(ManagerImage));
            }
        }

        private string managerName;
        public string ManagerName
        {
            get { return managerName; }
            set 
            {
                if (string.Equals(managerName, value, StringComparison.Ordinal))
                {
                    return;
                }

                managerName = value;
                NotifyOfPropertyChange(nameof(ManagerName));
            }
        }

        private int? customerCode;
        public int? CustomerCode
        {
            get { return customerCode; }
            set 
            {
                // Nullable.Equals treats two nulls as equal and a null against any value as
                // different, so going from null to 0 does raise a notification.
                if (Nullable.Equals(customerCode, value))
                {
                    return;
                }

                customerCode = value;
                NotifyOfPropertyChange(nameof(CustomerCode));
            }
        }

        private string managerJobTitle;
        public string ManagerJobTitle
        {
            get { return managerJobTitle; }
            set 
            {
                if (string.Equals(managerJobTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                managerJobTitle = value;
                NotifyOfPropertyChange(nameof(ManagerJobTitle));
            }
        }

        private string companyName;
        public string CompanyName
        {
            get { return companyName; }
            set 
            {
                if (string.Equals(companyName, value, StringComparison.Ordinal))
                {
                    return;
                }

                companyName = value;
                NotifyOfPropertyChange(nameof(CompanyName));
            }
        }

        private string parentProject;
        public string ParentProject
        {
            get { return parentProject; }
            set 
            {
                if (string.Equals(parentProject, value, StringComparison.Ordinal))
                {
                    return;
                }

                parentProject = value;
                NotifyOfPropertyChange(nameof(ParentProject));
            }
        }

        private string parentProjectDescription;
        public string ParentProjectDescription
        {
            get { return parentProjectDescription; }
            set 
            {
                if (string.Equals(parentProjectDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                parentProjectDescription = value;
                NotifyOfPropertyChange(nameof(ParentProjectDescription));
            }
        }

        private bool isParentProjectVisible;
        public bool IsParentProjectVisible
        {
            get { return isParentProjectVisible; }
            set 
            {
                if (isParentProjectVisible == value)
                {
                    return;
                }

                isParentProjectVisible = value;
                NotifyOfPropertyChange(nameof(IsParentProjectVisible));
            }
        }

        private string remarksBar;
        public string RemarksBar
        {
            get { return remarksBar; }
            set
            {
                if (string.Equals(remarksBar, value, StringComparison.Ordinal))
                {
                    return;
                }

                remarksBar = value;
                NotifyOfPropertyChange(nameof(RemarksBar));
            }
        }

        /// <summary>
        /// Computed on each read and never raises a change notification, so it keeps the text it
        /// has when first bound.
        /// </summary>
        public string RemarksLabel => Translator.Translate("228", "Remarks");

        public string MoreLabel => Translator.Translate("4637", "Info");

        private ImageSource accountPicture;
        public ImageSource AccountPicture
        {
            get { return accountPicture; }
            set 
            {
                if (Equals(accountPicture, value))
                {
                    return;
                }

                accountPicture = value;
                NotifyOfPropertyChange(nameof(AccountPicture));              
            }
        }

        private string accountCountry;

        public string AccountCountry
        {
            get { return accountCountry; }
            set 
            {
                if (string.Equals(accountCountry, value, StringComparison.Ordinal))
                {
                    return;
                }

                accountCountry = value;
                NotifyOfPropertyChange(nameof(AccountCountry));                  
            }
        }

        private ContentView cardDetails;

        public ContentView CardDetails
        {
            get { return cardDetails; }
            set
            {
                if (Equals(cardDetails, value))
                {
                    return;
                }

                cardDetails = value;
                NotifyOfPropertyChange(nameof(CardDetails));
            }
        }

        private bool isAccountVisible;

        public bool IsAccountVisible
        {
            get { return isAccountVisible; }
            set 
            {
                if (isAccountVisible == value)
                {
                    return;
                }

                isAccountVisible = value;
                NotifyOfPropertyChange(nameof(IsAccountVisible));                   
            }
        }

        private bool isParentEnabled;
        public bool IsParentEnabled
        {
            get { return isParentEnabled; }
            set
            {
                if (isParentEnabled == value)
                {
                    return;
                }

                isParentEnabled = value;
                NotifyOfPropertyChange(nameof(IsParentEnabled));
            }
        }

        /// <summary>
        /// Uses GetType(), the runtime type, while the constructor uses typeof(ProjectIcons); for a
        /// subclass the type passed to the icon loader therefore differs.
        /// </summary>
        public Stream ProjectIcon => SvgIconLoader.GetStream(GetType(), ProjectIcons.Project);

        private string parentDescription;
        public string ParentDescription
        {
            get { return parentDescription; }
            set 
            {
                if (string.Equals(parentDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                parentDescription = value;
                NotifyOfPropertyChange(nameof(ParentDescription));
            }
        }

        private bool _member;

        public bool Member
        {
            get { return _member; }
            set 
            {
                if (_member == value)
                {
                    return;
                }

                _member = value;
                NotifyOfPropertyChange(nameof(Member));
            }
        }

        /// <summary>
        /// Commands are created once here and never replaced, so bindings made before loading stay
        /// valid. The navigation service is handed to the base constructor and also stored in
        /// _navigationService, which the load path and handlers use.
        /// </summary>
        public ProjectCardViewModel(IProjectRepository projectRepository, INavigationService navigationService, IApplicationInfo applicationInfo) : base(navigationService, applicationInfo)
        {
            AnalyticsScreenName = "ProjectCard";

            _projectRepository = projectRepository;
            _navigationService = navigationService;

            // Starts with the translated generic title; LoadTitle replaces it with the project
            // number when the project has a description.
            Titlebar = new TitlebarViewModel(Translator.Translate("8657", "Project"));

            EmployeeCommand = new Command(HandleEmployeeCommand);
            AccountCommand = new Command(HandleAccountCommand);
            RemarksBarCommand = new Command(HandleRemarksBarCommand);
            ParentCommand = new Command(HandleParentCommand);

            _defaultAccountImage = ImageLoader.DefaultPhotoImage();

            // Status and type icons do not depend on the project data, so they are set before
            // anything is loaded; only the labels and color change later.
            StatusIcon = SvgIconLoader.GetStream(typeof(ProjectIcons), ProjectIcons.Status);
            TypeIcon = SvgIconLoader.GetStream(typeof(ProjectIcons), ProjectIcons.Project);
        }

        /// <summary>
        /// GetDataAsync is async void, so this call returns at its first await and OnInitialized
        /// does not wait for the load; errors are handled inside GetDataAsync.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            GetDataAsync();
        }

        /// <summary>
        /// Fetches the project, then either reports that nothing was found and goes back, or fills
        /// every card section in turn. Any exception from the fetch or the builders ends up in one
        /// of the two catch clauses.
        /// </summary>
        private async void GetDataAsync()
        {
            try
            {               
                _currentProject = await _projectRepository.GetProject(Parameter);

                // A null result means no project for this identifier; the user is told and the
                // page is left before any builder would dereference the null field.
                if (_currentProject == null)
                {
                    await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.Translate("6450", "No Data Found"));
                    await _navigationService.GoBack();
                }
                else
                {
                    // LoadAccount and LoadManager are async void: each runs until its first await
                    // and returns, so their images arrive after this sequence has continued,
                    // possibly after IsLoading is already false.
                    LoadAccount();
                    BuildStatus(_currentProject);
                    BuildType(_currentProject);
                    BuildCard();     
                    BuildDates();
                    
                    LoadManager();
                    LoadParentProject();
                    LoadCompanyCell();
                    LoadRemarks();
                    LoadTitle();
                    // Cleared only on the found path; on the not-found path it is left as is while
                    // navigating back.
                    IsLoading = false;
                }

                // Runs on both branches, so the open is recorded even when no project was found,
                // after the back navigation has been awaited.
                _projectRepository.RegisterProjectOpened(Parameter);
            }             
            catch (CalvetroAuthenticationException ex)
            {
                // Authentication failures get their own handler; this clause must stay before the
                // general Exception clause, which would otherwise catch them first.
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
        }

        /// <summary>
        /// Adds nothing to the base behavior and keeps the override point available.
        /// </summary>
        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
        }
    
        #region Monitor items logic

        /// <summary>
        /// Builds navigation parameters for a monitor item from its Identifier. The identifiers are
        /// distinct and compared case-sensitively, so at most one branch matches; an unknown or
        /// null identifier yields an empty dictionary. Example: "Request" on a tablet gives four
        /// entries (entity name "Project", the value and display value both set to Parameter, plus
        /// this view model), and on a phone gives three.
        /// </summary>
        protected override Dictionary<string, object> GetParametersForMonitor(MonitorItem item)
        {
            var parameters = new Dictionary<string, object>();
            // Calling Equals on a null identifier would throw, so null skips all branches.
            if(item.Identifier != null)
            {
                if (item.Identifier.Equals("Document"))
                {
                    parameters.Add(MonitorParameters.ProjectID, Parameter);
                }
                if (item.Identifier.Equals("Request"))
                {
                    parameters.Add(MonitorParameters.EntityName, "Project");
                    parameters.Add(MonitorParameters.EntityValue, Parameter);
                    parameters.Add(MonitorParameters.EntityDisplayValue, Parameter);
                    // Every idiom other than phone, such as tablet or desktop, also receives a
                    // reference to this view model under the "BackToViewModel" key.
                    if(Device.Idiom != TargetIdiom.Phone)
                    {
                        parameters.Add("BackToViewModel", this);
                    }
                }
                if(item.Identifier.Equals("Members"))
                {
                    parameters.Add(MonitorParameters.ProjectID, Parameter);
                }
                if(item.Identifier.Equals("Children"))
                {
                    parameters.Add(MonitorParameters.ProjectID, Parameter);
                }
                if (item.Identifier.Equals("Accounts"))
                {
                    parameters.Add(MonitorParameters.ProjectID, Parameter);
                }
            }                       
            return parameters;          
        }

        /// <summary>
        /// On tablets the target content is placed in CardDetails and shown inside the card,
        /// instead of navigating to a separate page.
        /// </summary>
        protected override void HandleMonitorTapCommandForTablet(MonitorItem item)
        {
            CardDetails = _navigationService.GetNavigationContent(item.ViewModelType, _page, item);
        }

        #endregion
        #region Employee region

        public ICommand EmployeeCommand { get; }

        /// <summary>
        /// Navigates to the project manager as an int resource id; it needs _currentProject to be
        /// loaded, or the dereference throws.
        /// </summary>
        private void HandleEmployeeCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "EmployeeTapped");
            _navigationService.NavigateToEntity<int>("Resource", _currentProject.ProjectManager);
        }
        #endregion

        #region Account region

        public ICommand AccountCommand { get; }

        private void HandleAccountCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "AccountTapped");
            // CustomerID is passed as a nullable Guid unchanged; the account section is only made
            // visible by LoadAccount when it has a value.
            _navigationService.NavigateToEntity<Guid?>("Account", _currentProject.CustomerID);
        }

        #endregion

        #region OtherDetails region

        public ICommand RemarksBarCommand { get; }

        private void HandleRemarksBarCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "RemarksTapped");
            // Shows the remarks text, which LoadRemarks copied from the project memo, in a pop-up.
            _navigationService.ShowPopUp<IRemarksViewModel>(RemarksBar);
        }

        #endregion
        #region ParentProject region

        public ICommand ParentCommand { get; }

        private void HandleParentCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "ParentTapped");
            // Passes the parent project identifier string; LoadParentProject shows the parent row
            // only when that identifier is non-empty.
            _navigationService.NavigateToEntity<string>("Project", _currentProject.ParentProject);
        }

        #endregion

        /// <summary>
        /// Fills the two date slots from whichever dates exist. With both dates, the left slot
        /// shows the start date and the right slot the end date. With only one, that date goes in
        /// the left slot with its matching icon and caption, and the right slot keeps whatever it
        /// held. With neither, nothing is set. The "d" format is the short date pattern of the
        /// current culture.
        /// </summary>
        private void BuildDates()
        {
            if (_currentProject.StartDate.HasValue && _currentProject.EndDate.HasValue)
            {
                LeftDateLabel = _currentProject.StartDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(typeof(ProjectIcons), ProjectIcons.StartDate);
                LeftDateSubLabel = Translator.Translate("3392", "Start date");

                RightDateLabel = _currentProject.EndDate.Value.ToString("d") ?? "";
                RightDateIcon = SvgIconLoader.GetStream(typeof(ProjectIcons), ProjectIcons.EndDate);
                RightDateSubLabel = Translator.Translate("22526", "End date");
            }
            else if (_currentProject.EndDate.HasValue)
            {
                LeftDateLabel = _currentProject.EndDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(typeof(ProjectIcons), ProjectIcons.EndDate);
                LeftDateSubLabel = Translator.Translate("22526", "End date");
            }
            else if (_currentProject.StartDate.HasValue)
            {
                LeftDateLabel = _currentProject.StartDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(typeof(ProjectIcons), ProjectIcons.StartDate);
                LeftDateSubLabel = Translator.Translate("3392", "Start date");
            }
        }

        /// <summary>
        /// Maps the single-letter status code to a theme color and a label. Any other code,
        /// including null, matches no branch and leaves the previous color and label in place. Each
        /// color is read from the application resources by key, and the cast needs that resource to
        /// be a Color.
        /// </summary>
        private void BuildStatus(ProjectItem project)
        {
            // Calling Equals on the literal means a null Status simply compares false instead of
            // throwing.
            if("A".Equals(project.Status))
            {
                StatusColor = (Color)Xamarin.Forms.Application.Current.Resources["SecundaryAccentColor"];               
                StatusLabel = Translator.Translate("2212", "Active");
            }
            else if("I".Equals(project.Status))
            {
                StatusColor = (Color)Xamarin.Forms.Application.Current.Resources["NeutralMedium"];
                StatusLabel = Translator.Translate("29544", "Inactive");
            }
            else if("P".Equals(project.Status))
            {
                StatusColor = (Color)Xamarin.Forms.Application.Current.Resources["OrangeMedium"];
                StatusLabel = Translator.Translate("192", "Proposed");
            }
            else if("C".Equals(project.Status))
            {
                StatusColor = (Color)Xamarin.Forms.Application.Current.Resources["GreenMedium"];
                StatusLabel = Translator.Translate("2359", "Completed");
            }
            else if("B".Equals(project.Status))
            {
                StatusColor = (Color)Xamarin.Forms.Application.Current.Resources["RedMedium"];
                StatusLabel = Translator.Translate("1267", "Blocked");
            }
        }
        /// <summary>
        /// Maps the single-letter type code to a label the same way; an unmatched or null code
        /// leaves TypeLabel unchanged. The type icon stays the one set in the constructor.
        /// </summary>
        private void BuildType(ProjectItem project)
        {
            if("F".Equals(project.Type))
            {
                TypeLabel = Translator.Translate("18902", "Fixed price");
            }
            else if("H".Equals(project.Type))
            {
                TypeLabel = Translator.Translate("22171", "Time material");
            }
            else if("I".Equals(project.Type))
            {
                TypeLabel = Translator.Translate("6992", "Internal");        
            }
            else if("P".Equals(project.Type))
            {
                TypeLabel = Translator.Translate("22069", "Production");
            }
            else if("T".Equals(project.Type))
            {
                TypeLabel = Translator.Translate("356", "Training");
            }            
        }

        /// <summary>
        /// Loads the manager photo by the manager id. A failure is routed to the exception
        /// handlers, but the name and job title below are still assigned because they come after
        /// the try block. Being async void, the caller continues before the photo arrives.
        /// </summary>
        private async void LoadManager()
        {
            try
            {
                ManagerImage = await ImageLoader.LoadEmployeeImageAsync(_currentProject.ProjectManager);
            }
            catch (CalvetroAuthenticationException ex)
            {
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
            // These text fields are set only after the image await finishes, so they can appear
            // after the rest of the card.
            ManagerName = _currentProject.MemberName;
            ManagerJobTitle = _currentProject.MemberJobTitle;
        }

        /// <summary>
        /// Fills the account section only when the project has a customer id; otherwise nothing
        /// here runs and IsAccountVisible keeps its previous value. ParentDescription is also
        /// copied here, so it is only set for projects that have a customer.
        /// </summary>
        private async void LoadAccount()
        {
            if (_currentProject.CustomerID.HasValue)
            {
                IsAccountVisible = true;
                AccountCountry = _currentProject.CustomerCountry;
                ParentDescription = _currentProject.ParentProjectDescription;
                
                if(AccountPicture != null)
                {
                    AccountPicture = _defaultAccountImage; 
                }
                else
                {
                    // This await completes after GetDataAsync has gone on to the other builders,
                    // because LoadAccount is not awaited.
                    AccountPicture = await ImageLoader.LoadAccountImageAsync(_currentProject.CustomerID.Value);
                }
            }
        }

        /// <summary>
        /// Sets the parent row state from the membership flag and the parent identifier; a null or
        /// an empty parent identifier both hide the row.
        /// </summary>
        private void LoadParentProject()
        {
            if(!_currentProject.Member)
            {
                IsParentEnabled = false;
            }

            if (string.IsNullOrEmpty(_currentProject.ParentProject))
            {
                IsParentProjectVisible = false;
            }
            else
            {
                // When a parent exists, the row is enabled here whatever the membership check
                // above set.
                IsParentEnabled = true;
                IsParentProjectVisible = true;
                ParentProject = _currentProject.ParentProject;
                ParentProjectDescription = _currentProject.ParentProjectDescription;
            }
     
        }

        /// <summary>
        /// Copied as is; CustomerCode is nullable and stays null for projects without a code.
        /// </summary>
        private void LoadCompanyCell()
        {
            CompanyName = _currentProject.CustomerName;
            CustomerCode = _currentProject.CustomerCode;
        }

        /// <summary>
        /// The memo becomes the remarks text that HandleRemarksBarCommand shows.
        /// </summary>
        private void LoadRemarks()
        {
            RemarksBar = _currentProject.Memo;
        }

        /// <summary>
        /// The title becomes the project number only when the description is non-empty; the
        /// subtitle is set to the description in every case while Titlebar exists, even when it is
        /// null or empty. Example: with an empty description the title keeps the generic translated
        /// text and the subtitle is empty.
        /// </summary>
        private void LoadTitle()
        {
            if (Titlebar != null)
            {
                if (!string.IsNullOrEmpty(_currentProject?.Description))
                {
                    Titlebar.Title = _currentProject.ProjectNumber;
                }
            }
            // Unlike the check above, this line dereferences _currentProject without a null check
            // and so relies on the caller having loaded a project.
            Titlebar?.SetSubTitle(_currentProject.Description);
        }

    }
}
