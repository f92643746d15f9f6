/*
 * Runs an employee card screen. It loads one employee by resource id, fills the name, job title
 * and picture, and builds a row of chat, call and email buttons whose count decides their size and
 * the chat tip's width. It also builds the navigation parameters for each monitor tile. For the
 * profile picture, an action sheet offers camera or library after permission checks. The chosen
 * photo is resized at a size the user picks, shown on the card at once and uploaded, while
 * OnProgress fades the image in. OnInitialized awaits the media handler's initialization before
 * GetData runs, and leaving the view or cancelling loading cancels repository work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.Models.Chat;
using CyveTix.App.ViewModels;
using CyveTix.DataSources;
using ISettingsDataSource = CyveTix.DataSources.Interfaces.ISettingsDataSource;
using CyveTix.Helpers;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Repositories;
using CyveTix.Synergy.ViewModels;
using CyveTix.Synergy.ViewModels.Chat;
using TorveDor.Employee.Models;
using TorveDor.Employee.Repositories;
using Calvetro.Plugin.MediaHandler;
using Calvetro.Plugin.MediaHandler.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorveDor.Employee.ViewModels
{
    public class EmployeeCardViewModel : BaseCardViewModel, IEmployeeCardViewModel, IUploadProgress
    {
        /// <summary>
        /// Backing field for the tap command. The setter raises PropertyChanged only when a
        /// different command instance is assigned.
        /// </summary>
        private ICommand _imageTappedCommand;
        public ICommand ImageTappedCommand
        {
            get => _imageTappedCommand;
            set
            {
                if (Equals(_imageTappedCommand, value))
                    return;

                _imageTappedCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Loads the picture by Employee.Id and opens it in a transparent flyout at index 0. The
        /// title check repeats the null test because Employee can change while the image load is
        /// awaited.
        /// </summary>
        public async void HandleImageTappedCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ImageLargeTapped");

            // A tap before the employee data has loaded is ignored.
            if (Employee == null)
                return;
            var image = await ImageLoader.LoadEmployeeImageAsync(Employee.Id);
            _navigationService.ShowTransparentFlyout<IImageLargeViewModel>(new ImageLargeViewParameter
            {
                Image = image,
                SelectedIndex = 0,
                Title = Employee != null ? Employee.Name : string.Empty
            });
        }

        public ICommand CallCommand { get; }

        /// <summary>
        /// Only reachable from the Call button, which GetData adds only after an employee has
        /// loaded with a phone number and the device can call. An unsupported feature shows a
        /// message and is logged as handled; any other exception is only logged.
        /// </summary>
        void HandleCallCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "CallTapped");

            try
            {
                // The mobile number wins unless it is blank. For example, a mobile number of " "
                // with a phone number of "123" dials "123".
                Messaging.DoPhoneCall(string.IsNullOrWhiteSpace(this.Employee.MobilePhoneNumber) ? this.Employee.PhoneNumber : this.Employee.MobilePhoneNumber);
            }
            catch (FeatureNotSupportedException featureNotSupportedException)
            {
				Utilities.ShowMessage(Translator.TranslateToDo("Unable to make the call, check if your device supports calling."));
                AnalyticsCore.SendException(featureNotSupportedException,
                    nameof(EmployeeCardViewModel), nameof(HandleCallCommand), label: "Handled");
            }
            catch (Exception exception)
            {
                AnalyticsCore.SendException(exception,
                                                nameof(EmployeeCardViewModel), nameof(HandleCallCommand));
            }
        }

        public ICommand EditImageCommand { get; }

        public ICommand EmailCommand { get; }

        /// <summary>
        /// Does nothing when no mail client is selected. Otherwise it hands the address to the
        /// client and treats exceptions as HandleCallCommand does.
        /// </summary>
        void HandleEmailCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "EmailTapped");

            var mailClient = Utilities.GetSelectedMailClient();

            if (mailClient != null)
            {
                try
                {
                    mailClient.SendEmail(this.Employee.EmailAddress);
                }
                catch (FeatureNotSupportedException featureNotSupportedException)
                {
                    Utilities.ShowMessage(Translator.TranslateToDo("Unable to send email. Check if you have an email client configured."));
                    AnalyticsCore.SendException(featureNotSupportedException
                        , nameof(EmployeeCardViewModel), nameof(HandleEmailCommand), label: "Handled");
                }
                catch (Exception exception)
                {
                    AnalyticsCore.SendException(exception,
                        nameof(EmployeeCardViewModel), nameof(HandleEmailCommand));
                }
            }
        }

        /// <summary>
        /// Starts fully opaque. HandleImage drops it to 0, OnProgress raises it with the upload
        /// fraction, and failures reset it to 1.
        /// </summary>
        private double _imageOpacity = 1;
        public double ImageOpacity
        {
            get => _imageOpacity;
            set
            {
                if (_imageOpacity == value)
                    return;

                _imageOpacity = value;
                OnPropertyChanged();
            }
        }

        private string _uploadCaption;
        public string UploadCaption
        {
            get => _uploadCaption;
            set
            {
                if (string.Equals(_uploadCaption, value, StringComparison.Ordinal))
                    return;

                _uploadCaption = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Has a private setter: only HandleImage shows the upload overlay and hides it again once
        /// the upload ends, whether it succeeded or not.
        /// </summary>
        private bool _uploadVisible;
        public bool UploadVisible
        {
            get => _uploadVisible;
            private set
            {
                if (_uploadVisible == value)
                    return;

                _uploadVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled on tablets with the content of a tapped monitor, so the detail appears inside the
        /// card instead of on a new page.
        /// </summary>
        private ContentView _cardDetails;
        public ContentView CardDetails
        {
            get => _cardDetails;
            set
            {
                if (Equals(_cardDetails, value))
                    return;

                _cardDetails = value;
                OnPropertyChanged();
            }
        }

        private string _nameLabel;
        public string NameLabel
        {
            get => _nameLabel;
            set
            {
                if (string.Equals(_nameLabel, value, StringComparison.Ordinal))
                    return;

                _nameLabel = value;
                OnPropertyChanged();
            }
        }

        private string _jobtitleLabel;
        public string JobTitleLabel
        {
            get => _jobtitleLabel;
            set
            {
                if (string.Equals(_jobtitleLabel, value, StringComparison.Ordinal))
                    return;

                _jobtitleLabel = value;
                OnPropertyChanged();
            }
        }

        private ImageSource _image;
        public ImageSource Image
        {
            get => _image;
            set
            {
                if (Equals(_image, value))
                    return;

                _image = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each read calls SvgIconLoader.GetStream again, so every binding gets its own stream.
        /// </summary>
        public Stream EditImageButton => SvgIconLoader.GetStream(CoreIcons.Edit);

        private bool _isImageEditVisible;
        public bool IsImageEditVisible
        {
            get => _isImageEditVisible;
            set
            {
                if (_isImageEditVisible == value)
                    return;

                _isImageEditVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Resource id of the employee to show. GetData replaces a value of 0 or less with the
        /// signed-in user's id, and the monitor parameters and LoadImage read it.
        /// </summary>
        private int _parameter;
        public int Parameter
        {
            get => _parameter;
            set
            {
                if (_parameter == value)
                    return;

                _parameter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set in GetData only for the user's own card on a server version of 502 or higher.
        /// </summary>
        private bool _isEditVisible;
        public bool IsEditVisible
        {
            get => _isEditVisible;
            set
            {
                if (_isEditVisible == value)
                    return;

                _isEditVisible = value;
                OnPropertyChanged();
            }
        }

        private EmployeeItem _employee;
        public EmployeeItem Employee
        {
            get
            {
                return _employee;
            }
            set
            {
                if (Equals(_employee, value))
                    return;

                _employee = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Written by the IsUploadProgressVisible setter, which keeps it as that property's
        /// inverse.
        /// </summary>
        private bool _isNotUploading;
        public bool IsNotUploading
        {
            get => _isNotUploading;
            set
            {
                if (_isNotUploading == value)
                    return;

                _isNotUploading = value;
                OnPropertyChanged();
            }
        }

        private double _uploadProgressValue;
        public double UploadProgressValue
        {
            get => _uploadProgressValue;
            set
            {
                if (_uploadProgressValue == value)
                    return;

                _uploadProgressValue = value;
                // UploadProgressLabel is computed from this value, so its change is raised along
                // with the value's.
                OnPropertyChanged(nameof(UploadProgressLabel));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shown as a whole percentage, so a value of 0.5 is displayed as "50 %".
        /// </summary>
        public string UploadProgressLabel => $"{Math.Round(UploadProgressValue * 100, 0)} %";

        /// <summary>
        /// Setting this also flips IsNotUploading, so a view can bind either one.
        /// </summary>
        public bool IsUploadProgressVisible
        {
            get => _isUploadProgressVisible;
            set
            {
                if (_isUploadProgressVisible == value)
                    return;

                _isUploadProgressVisible = value;
                OnPropertyChanged();
                this.IsNotUploading = !value;
            }
        }

        /// <summary>
        /// Receives a percentage and stores it as a fraction that also drives the opacity. For
        /// example, 40 gives 0.4, an opacity of 0.4 and the label "40 %". The repeated caption
        /// assignment raises no event after the first call, because the setter skips equal strings.
        /// </summary>
        public void OnProgress(double progress)
        {
            UploadProgressValue = progress / 100;
            ImageOpacity = UploadProgressValue;
            UploadCaption = $"{Translator.Translate("41621", "Uploading")} ";
        }

        private readonly IEmployeeRepository _employeeRepository;
        private readonly IChatRepository _chatRepository;
        private readonly ISettingsDataSource _settings;
        private readonly IMedia _mediaHandler;
        private readonly IImageEngine _imageEngine;
        /// <summary>
        /// Options for the library picker and the media types, set once by InitMedia.
        /// </summary>
        private MediaPickerOptions _multiOptions;
        private PickMediaOptions _mediaOptions;
        /// <summary>
        /// Sheet whose "camera" and "library" identifiers are matched in Overlay_ActionCompleted.
        /// </summary>
        private readonly ActionSheet _uploadOptions;
        private MediaType[] _allowedMediaTypes;
        /// <summary>
        /// Created once in the constructor and shared by every camera and library call.
        /// </summary>
        private CancellationTokenSource _cancellationToken;
        /// <summary>
        /// Set before a photo is taken or picked, and cleared when the pick fails, returns nothing
        /// or reaches HandleImage. HandleEditImage ignores taps while it is set.
        /// </summary>
        private bool _isDoingMediaAction;
        private bool _isUploadProgressVisible;

        /// <summary>
        /// Takes the media handler from CrossMedia.Current rather than from a parameter. It wires
        /// each command to its handler, builds the upload sheet and then sets up the media options.
        /// </summary>
        public EmployeeCardViewModel(IEmployeeRepository employeeRepository,
                                     IChatRepository chatRepository,
                                     INavigationService navigationService,
                                     IApplicationInfo applicationInfo,
                                     ISettingsDataSource settings,
                                     IImageEngine imageEngine) : base(navigationService, applicationInfo)
        {
            _mediaHandler = CrossMedia.Current;
            _chatRepository = chatRepository;
            _settings = settings;
            _employeeRepository = employeeRepository;
            _navigationService = navigationService;
            _imageEngine = imageEngine;

            EmailCommand = new Command(HandleEmailCommand);
            CallCommand = new Command(HandleCallCommand);
            ChatCommand = new Command(HandleChat);
            EditImageCommand = new Command(HandleEditImage);
            ImageTappedCommand = new Command(HandleImageTappedCommand);
            _cancellationToken = new CancellationTokenSource();
            AnalyticsScreenName = "EmployeeCard";

            _uploadOptions = new ActionSheet();
            _uploadOptions.Caption = Translator.Translate("8343", "Add");
            // The sheet stays open while the camera or picker runs. HandleImage closes it once a
            // file has arrived, so a cancelled pick leaves it on screen.
            _uploadOptions.CloseOnButtonTap = false;
            _uploadOptions.Buttons.Add(new ActionSheetItem("camera", Translator.Translate("40549", "Camera"), SvgIconLoader.GetStream(CoreIcons.Camera)));
            _uploadOptions.Buttons.Add(new ActionSheetItem("library", Translator.Translate("40548", "Photo library"), SvgIconLoader.GetStream(CoreIcons.Folder)));
            // Tapping a sheet button goes through Overlay_ActionCompleted, which calls the same
            // handlers as CameraCommand and LibraryCommand.
            _uploadOptions.ButtonTapped += Overlay_ActionCompleted;

            CameraCommand = new Command(HandleCameraCommand);
            LibraryCommand = new Command(HandleLibraryCommand);
            InitMedia();
        }

        /// <summary>
        /// The library picker rotates the image and keeps its metadata.
        /// </summary>
        private void InitMedia()
        {
            _allowedMediaTypes = new MediaType[] { CrossMedia.Current.MediaType.Image };
            _multiOptions = new MediaPickerOptions { Title = Translator.Translate("32909", "Loading") };
            _mediaOptions = new PickMediaOptions { RotateImage = true, SaveMetaData = true };
        }

        /// <summary>
        /// Matches the sheet button id case-insensitively and ignores any other id and both extra
        /// arguments.
        /// </summary>
        private void Overlay_ActionCompleted(string identifier, object arg2, object arg3)
        {
            if ("camera".Equals(identifier, StringComparison.OrdinalIgnoreCase))
            {
                HandleCameraCommand();
            }
            else if ("library".Equals(identifier, StringComparison.OrdinalIgnoreCase))
            {
                HandleLibraryCommand();
            }
        }

        /// <summary>
        /// Opens the sheet only when no media action is running and both permissions are granted. A
        /// refused permission shows the message from AskPermissions and nothing else.
        /// </summary>
        private async void HandleEditImage(object obj)
        {
            if (!_isDoingMediaAction)
            {
                bool permissionsGranted = await AskPermissions();
                if (permissionsGranted)
                {
                    _uploadOptions.Show();
                }
            }
        }

        /// <summary>
        /// Always checks camera first and then storage, and needs both. If either is refused, the
        /// message is shown and false is returned.
        /// </summary>
        private async Task<bool> AskPermissions()
        {
            bool cameraStatus = await PermissionHelper.CheckPermision(PermissionType.Camera);
            bool storageStatus = await PermissionHelper.CheckPermision(PermissionType.Storage);

            if (cameraStatus && storageStatus)
            {
                return true;
            }

            await Utilities.ShowMessage(Translator.NonTranslate("To be able to upload images to Synergy Enterprise from the camera or the library, we will need camera permissions. Please provide permissions in Device->Settings->App"));
            return false;
        }

        /// <summary>
        /// Asks for an upload size through the page's action sheet and matches the answer against
        /// the same translated labels. Metadata is always kept.
        /// </summary>
        private async Task<ResizeOptions> AskSize()
        {
            ResizeOptions size = new ResizeOptions();

            size.SaveMetaData = true;

            string Original = Translator.Translate("4323", "Original");
            string Large = Translator.Translate("14719", "Large");
            string Medium = Translator.Translate("252", "Medium");
            string Small = Translator.Translate("14720", "Small");

            string resultSize = await _page.DisplayActionSheet(Translator.Translate("29555", "Photo") + " : " + Translator.Translate("5810", "Size"), null, null, Original, Large, Medium, Small);

            // A dismissed sheet returns null and still chooses Original, so the upload goes on. An
            // answer that matches none of the labels leaves PhotoSize as ResizeOptions starts it.
            if (resultSize == null)

                size.PhotoSize = PhotoSize.Original;
            else if (resultSize.Equals(Original))
                size.PhotoSize = PhotoSize.Original;
            else if (resultSize.Equals(Large))
                size.PhotoSize = PhotoSize.Large;
            else if (resultSize.Equals(Medium))
                size.PhotoSize = PhotoSize.Medium;
            else if (resultSize.Equals(Small))
                size.PhotoSize = PhotoSize.Small;

            return size;
        }

        public ICommand CameraCommand { get; }

        /// <summary>
        /// Takes a rear-camera photo without cropping or saving it to the album. Both the check and
        /// the call use the shared options and cancellation token. A thrown error clears the busy
        /// flag and is handled; a null result, such as a cancelled capture, also clears the flag.
        /// </summary>
        private async void HandleCameraCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AddPhotoTapped");

            if (_mediaHandler.IsPickPhotoSupported)
            {

                // SaveMetaData keeps the photo's metadata through the later resize.
                StoreCameraMediaOptions cameraMediaOptions = new StoreCameraMediaOptions
                {
                    AllowCropping = false,
                    DefaultCamera = CameraDevice.Rear,
                    SaveToAlbum = false,
                    SaveMetaData = true,
                };

                _isDoingMediaAction = true;
                MediaFile result;
                try
                {
                    result = await _mediaHandler.TakePhotoAsync(cameraMediaOptions, _cancellationToken.Token);
                }
                catch (Exception exception)
                {
                    _isDoingMediaAction = false;
                    await Utilities.HandleException(exception);
                    return;
                }
                if (result != null)
                {
                    await HandleImage(result);
                }
                else
                {
                    _isDoingMediaAction = false;
                }
            }
            else
            {
                await Utilities.ShowMessage("You are unable to use this feature. Please provide permissions in the Device->Settings->Apps");
            }
        }

        public ICommand LibraryCommand { get; }

        /// <summary>
        /// Picks one photo with _mediaOptions. A null result, such as a cancelled pick, clears the
        /// busy flag, and a photo goes on to HandleImage.
        /// </summary>
        public async void HandleLibraryCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "PickFromLibraryTapped");

            if (_mediaHandler.IsPickPhotoSupported)
            {
                _isDoingMediaAction = true;
                MediaFile mediaFile = await _mediaHandler.PickPhotoAsync(_mediaOptions, _cancellationToken.Token);

                if (mediaFile != null)
                {
                    await HandleImage(mediaFile);
                }
                else
                {
                    _isDoingMediaAction = false;
                }
            }
            else
            {
                await Utilities.ShowMessage("You are unable to use this feature. Please provide permissions in the Device->Settings->Apps");
            }
        }

        /// <summary>
        /// Shared by the camera and library paths. It closes the sheet, clears the busy flag and
        /// asks for a size before uploading. A size of PhotoSize.Nothing skips the whole upload.
        /// </summary>
        private async Task HandleImage(MediaFile result)
        {
            _uploadOptions?.Close();
            _isDoingMediaAction = false;
            ResizeOptions size = await AskSize();

            if (size.PhotoSize != PhotoSize.Nothing)
            {
                UploadVisible = true;
                UploadCaption = $"{Translator.Translate("41621", "Uploading")} ";
                try
                {
                    // The new picture starts invisible and becomes visible as OnProgress raises
                    // the opacity.
                    ImageOpacity = 0;
                    UploadCaption = Translator.Translate("41621", "Uploading") ?? "";
                    // Resizes and compresses the file in place, so the stream read next holds the
                    // reduced image.
                    await _mediaHandler.ResizeAndCompress(result, size);
                    Stream stream = await result.GetStreamAsync();

                    //We need a copy for the Image as the stream closes one time
                    MemoryStream copy = new MemoryStream();
                    // The card image gets its own copy so that showing it does not consume the
                    // stream being uploaded.
                    await stream.CopyToAsync(copy);
                    copy.Position = 0; //Set the position back to begining for Synergy and Image source
                    // The factory returns the same MemoryStream on every call, already rewound to
                    // 0.
                    this.Image = ImageSource.FromStream(() => { return copy; });

                    // A second copy becomes the current user's avatar if the upload is for their
                    // own card.
                    MemoryStream anothercopy = new MemoryStream();
                    // The first copy left the source at its end. Rewinding requires a seekable
                    // stream, and a non-seekable one throws into the catch below.
                    stream.Position = 0;
                    await stream.CopyToAsync(anothercopy);
                    anothercopy.Position = 0;
                    stream.Position = 0; //Stream Backto begining for Synergy Upload

                    // The file name is unescaped before sending, so "my%20photo.jpg" goes up as
                    // "my photo.jpg". This object is passed as the progress receiver, which makes
                    // OnProgress run during the upload.
                    if (await _employeeRepository.UploadProfilePicture(Uri.UnescapeDataString(result.FileName), stream, Employee.Id, this))
                    {
                        // Only the signed-in user's own picture updates the app-wide user image.
                        if (_applicationInfo.CurrentUser.ResourceId == Employee.Id)
                        {
                            _applicationInfo.CurrentUser.ChangeUserImage(ImageSource.FromStream(() => { return anothercopy; }));
                        }
                        // Clears the cached picture so later loads fetch the new one.
                        _imageEngine.ClearEmployeeImageFromDBAndMemory(Employee.Id);
                    }
                    else
                    {
                        // A false result restores full opacity and reloads the stored picture over
                        // the local preview.
                        ImageOpacity = 1;
                        LoadImage();
                    }
                }
                catch (Exception exception)
                {
                    ImageOpacity = 1;
                    LoadImage();
                    // The opacity reset and reload above run before the error is handled, so the
                    // card shows the stored picture again.
                    await Utilities.HandleException(exception);
                }

                // Reached after success, a false result or a caught error alike.
                UploadVisible = false;
            }
        }

        protected override async void OnInitialized()
        {
            base.OnInitialized();
            // The media handler is awaited first, so its checks run only after it is ready.
            await _mediaHandler.Initialize();
            GetData();
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender,e);
			// Cancels pending repository requests when the card leaves the screen.
			_employeeRepository.Cancel();
        }

        protected override void HandleMonitorTapCommandForTablet(MonitorItem item)
        {
            // Tablet only: builds the monitor's view for the current page and places it in
            // CardDetails.
            CardDetails = _navigationService.GetNavigationContent(item.ViewModelType, _page, item);
        }

		public override void OnLoadingCancelled()
		{
            base.OnLoadingCancelled();
            // Cancels the employee load and leaves the card.
            _employeeRepository.Cancel();
            _navigationService.GoBack();
		}

		/// <summary>
		/// Builds parameters for a monitor tile by its exact, case-sensitive identifier. A null or
		/// unknown identifier gives an empty dictionary. On tablets the timeline, request and
		/// calendar monitors also get this object as "BackToViewModel". Every branch reads
		/// Employee.Name, so these need a loaded employee.
		/// </summary>
		protected override Dictionary<string, object> GetParametersForMonitor(MonitorItem item)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            if (item.Identifier != null)
            {
                if (item.Identifier.Equals("PersonalTimeline"))
                {
                    parameters.Add(MonitorParameters.PersonId, Parameter);
                    parameters.Add(MonitorParameters.PersonName, Employee.Name);
                    if (Device.Idiom != TargetIdiom.Phone)
                    {
                        parameters.Add("BackToViewModel", this);
                    }
                }
                else if (item.Identifier.Equals("Document"))
                {
                    parameters.Add(MonitorParameters.Resource, Parameter);
                    parameters.Add(MonitorParameters.PersonName, Employee.Name);
                }
                else if (item.Identifier.Equals("Request"))
                {
                    parameters.Add(MonitorParameters.EntityName, "Person");
                    parameters.Add(MonitorParameters.EntityValue, Parameter);
                    parameters.Add(MonitorParameters.EntityDisplayValue, Employee.Name);
                    if (Device.Idiom != TargetIdiom.Phone)
                    {
                        parameters.Add("BackToViewModel", this);
                    }
                }
                else if (item.Identifier.Equals("Projects"))
                {
                    parameters.Add(MonitorParameters.Resource, Parameter);
                    parameters.Add(MonitorParameters.PersonName, Employee.Name);
                }
                else if (item.Identifier.Equals("Team"))
                {
                    parameters.Add(MonitorParameters.Resource, Parameter);
                    parameters.Add(MonitorParameters.PersonName, Employee.Name);
                    // Only the team monitor receives the subordinate count and the manager's id,
                    // name and job title.
                    parameters.Add(MonitorParameters.SubordinateCount, Employee.SubordinatesCount);
                    parameters.Add(MonitorParameters.ManagerId, Employee.ManagerId);
                    parameters.Add(MonitorParameters.ManagerFullName, Employee.ManagerFullName);
                    parameters.Add(MonitorParameters.ManagerJobTitle, Employee.ManagerJobTitle);
                }
                else if (item.Identifier.Equals("Calendar"))
                {
                    parameters.Add(MonitorParameters.PersonId, Parameter);
                    parameters.Add(MonitorParameters.PersonName, Employee.Name);
                    if (Device.Idiom != TargetIdiom.Phone)
                    {
                        parameters.Add("BackToViewModel", this);
                    }
                }
                else if (item.Identifier.Equals("Opportunities"))
                {
                    parameters.Add(MonitorParameters.Resource, Parameter);
                    parameters.Add(MonitorParameters.PersonName, Employee.Name);
                }
            }
            return parameters;
        }

        /// <summary>
        /// Loads the employee, sets the labels and edit rights, and builds the action buttons in
        /// column order: chat, then call, then email. It starts the image load and finally may show
        /// the chat tip. Errors are handled and loading always ends, but the tip is shown only if
        /// chat was added before any failure.
        /// </summary>
        private async void GetData()
        {
            IsLoading = true;
            bool canChat = false;
            // Without an id, the card shows the signed-in user.
            if (Parameter <= 0)
            {
                Parameter = _applicationInfo.UserInfo.ResourceId;
            }
            try
            {
                Employee = await _employeeRepository.GetEmployee(Parameter);

                if (Employee != null)
                {
                    // Editing needs server version 502 or later and the user's own card. For
                    // example, version 501 hides it even on one's own card.
                    IsEditVisible = (_applicationInfo.ServerVersion >= 502
                                        && Employee.Id.Equals(_applicationInfo.CurrentUser.ResourceId));
                    // BuildCard runs before ActionButtons is filled below.
                    BuildCard(true);

                    NameLabel = Employee.Name;
                    JobTitleLabel = Employee.JobTitle;
                    // Serves as both the next free column and the final button count.
                    int counter = 0;

                    // Chat is offered only when the app allows it and the card is not the user's
                    // own, which puts chat in column 0.
                    if(_applicationInfo.AllowChat && Employee.Id != _applicationInfo.UserInfo.ResourceId)
                    {
                        canChat = true;
                        ActionButtons.Add(new CardSocialActionButton
                        {
                            Caption = Translator.Translate("43792", "Chat"),
                            Icon = SvgIconLoader.GetStream(CoreIcons.Chat),
                            Action = ChatCommand,
                            Column = counter
                        });
                        counter++;
                    }

                    // A button needs either number and a device that can dial. HandleCallCommand
                    // picks which number at tap time.
                    if (!string.IsNullOrEmpty(Employee.MobilePhoneNumber) || !string.IsNullOrEmpty(Employee.PhoneNumber))
                    {
                        if (Messaging.CanMakePhonecall)
                        {
                            ActionButtons.Add(new CardSocialActionButton
                            {
                                Caption = Translator.Translate("6064", "Call"),
                                Icon = SvgIconLoader.GetStream(CoreIcons.Phone),
                                Action = CallCommand,
                                Column = counter
                            });
                            counter++;
                        }
                    }

                    var mailClient = Utilities.GetSelectedMailClient();
                    // Email needs a selected client that can send and a non-blank address.
                    if (mailClient != null && !string.IsNullOrWhiteSpace(Employee.EmailAddress) && mailClient.CanSendEmail)
                    {
                        ActionButtons.Add(new CardSocialActionButton
                        {
                            Caption = Translator.Translate("39343", "Email"),
                            Icon = SvgIconLoader.GetStream(CoreIcons.Mail),
                            Action = EmailCommand,
                            Column = counter
                        });

                        counter++;
                    }

                    // Sizes the buttons by how many were added, from 0 to 3.
                    DeterminateActionButtonSize(counter);

                    LoadImage();
                }
                // Runs even when no employee was found, but not when GetEmployee throws.
                _employeeRepository.RegisterEmployeeOpened(Parameter);
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }
            IsLoading = false;
            // Shown only when chat was offered and this tip has not been read before.
            if(canChat && !_settings.TipsRead.Contains(CoreTooltips.AdvertiseChatFromEmployee))
            {
                int width = 180;
                var columnAlignment = LayoutOptions.Center;
                var rowAlignment = LayoutOptions.Center;
                if (!Device.Idiom.Equals(TargetIdiom.Phone))
                {
                    rowAlignment = LayoutOptions.Start;
                }
                // With chat present the count is 1 to 3. One button gives a width of 180, two give
                // 225 centred, and three give 145 aligned at the start. On tablets the tip row
                // aligns to the start.
                if (ActionButtons.Count == 2)
                {
                    width = 225;
                    columnAlignment = LayoutOptions.Center;
                }
                else if (ActionButtons.Count == 3)
                {
                    width = 145;
                    columnAlignment = LayoutOptions.Start;
                }
                ShowTip(CoreTooltips.AdvertiseChatFromEmployee, Translator.Translate("43930", "You can start or resume a chat with your colleague via the chat button!"), rowAlignment, LayoutOptions.Start, new Thickness(16,220,16,16), TipHelper.TipDirection.Up, columnAlignment, width);
            }
        }

        public override void TipDismissed(string identifier)
        {
            base.TipDismissed(identifier);
            // Stores the identifier so the tip is not shown again.
            TipHelper.StoreReadSetting(identifier, _settings);
        }

        private ICommand _chatCommand;
        public ICommand ChatCommand
        {
            get => _chatCommand;
            set 
            {
                if (Equals(_chatCommand, value))
                    return;

                _chatCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Creates or opens a chat with this employee. It navigates only for a non-null room whose
        /// id is not Guid.Empty, and errors are handled.
        /// </summary>
        private async void HandleChat()
        {
            try
            {
                ChatRoom chatRoom = await _chatRepository.CreateChatWithPerson(Employee.Id);

                if (chatRoom != null)
                {
                    if(!chatRoom.Id.Equals(Guid.Empty))
                        await _navigationService.NavigateTo<IChatCardViewModel>(chatRoom);
                }
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }
        }

		/// <summary>
		/// Loads the picture by Parameter on a background task without awaiting it, so callers
		/// return at once. Image is set on the main thread, and only when a picture was found.
		/// </summary>
		private void LoadImage()
		{
			Task.Run(async () =>
            {
                var image = await ImageLoader.LoadEmployeeImageAsync(Parameter);
                if (image != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Image = image;
                    });
                }
            }).ConfigureAwait(false);
		}
    }
}
