/*
 * Drives the signing step of a job: it gathers a signature image, a signer name, remarks and
 * recipient e-mail addresses, submits them through the sign repository and then returns to the
 * to-do list. Initialization first works out the connection state. It then fills a shared e-mail
 * browser parameter, either from the repository or from the incoming SignCardParameter, and picks
 * made in that browser are appended to EmailText. The signature comes from the embedded
 * SignaturePadView after each stroke or clear, or from a full-screen page through
 * SignFullScreenParameter, and is held in one PNG stream field that Finish reads. A busy flag
 * makes Finish wait while a full-screen signature is being copied in, and an optional rating
 * pop-up sends an evaluation score for the same job.
 */
using DryIoc;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Helpers;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using TorveDor.Survey.Models;
using TorveDor.Survey.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Serialization;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using TorveDor.Account;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using SignaturePad.Forms;

namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// Besides serving as the sign card's view model, it implements IUploadProgress, whose
    /// OnProgress member is left empty here.
    /// </summary>
    public class SignCardViewModel : BaseFieldServiceViewModel, ISignCardViewModel, CyveTix.DataSources.IUploadProgress
    {
        #region Private members

        private ISettings _settings;
        /// <summary>
        /// The last strokes taken from the full-screen page. They are handed back to that page on
        /// the next tap so it can redraw the current signature.
        /// </summary>
        private IEnumerable<IEnumerable<Point>> _strokes;
        private INavigationService _navigationService;
        /// <summary>
        /// The current signature as an encoded image stream, null until a signature is drawn or
        /// set. HandleNext treats null or zero length as "no signature", and in the Device and SSRS
        /// modes it replaces null with a blank 1×1 PNG before submitting.
        /// </summary>
        private Stream _image;
        private IBinaryDataSource _binaryDataSource;
        private ISignRepository _signRepository;
        private FieldServiceApplicationInfo _applicationInfo;
        /// <summary>
        /// Created once in OnInitialized and reused for every browser flyout, so the address list
        /// and the EmailSelected subscription last for the life of this view model.
        /// </summary>
        private EmailBrowserParameter _emailParameter;
        /// <summary>
        /// True unless the "FieldServiceLocal" setting is on; set in HandleReachability.
        /// OnInitialized and EmailSelected read it to choose where addresses come from and whether
        /// picks are accepted.
        /// </summary>
        private bool _online;

        #endregion Private members

        #region Constructor

        /// <summary>
        /// The applicationInfo argument is cast to FieldServiceApplicationInfo and used straight
        /// away, so it must be that type. The rating button appears only when the server's
        /// SMSEvaluationScore is positive and ServerVersion is at least 266.
        /// </summary>
        public SignCardViewModel(ISettings settings, INavigationService navigationService, ISignRepository signRepository,
            IApplicationInfo applicationInfo, IBinaryDataSource binaryDataSource)
        {
            _applicationInfo = applicationInfo as FieldServiceApplicationInfo;
            var serverVersion = _applicationInfo.ServerVersion;
            IsRatingVisible = applicationInfo.ServerInfo.SMSEvaluationScore > 0 && serverVersion >= 266;
            IsRatingEnabled = true;
            RatingbuttonBackColor = (Color)Application.Current.Resources["AccentColor"];
            AnalyticsScreenName = "SignCard";

            _binaryDataSource = binaryDataSource;
            _signRepository = signRepository;
            _navigationService = navigationService;
            _settings = settings;

            BrowseEmailCommand = new Command(HandleBrowseEmail);
            SignatureTappedCommand = new Command(HandleSignatureTapped);
            ClearedCommand = new Command(HandleCleared);
            StrokeCompletedCommand = new Command(HandleStrokeCompleted);
            // Finish can run only while IsSaving is false. The IsSaving setter raises
            // CanExecuteChanged so a bound button greys out during a save.
            // allowsMultipleExecutions lets HandleNext call itself again while it waits on _busy.
            NextCommand = new AsyncCommand(async () => await HandleNext(), canExecute: _ => !IsSaving, allowsMultipleExecutions: true);
            OpenRatingCommand = new Command(OpenRating);

            TitleBar = new ConnectionTitlebarViewModel(Translator.Translate("40861", "Sign"), string.Empty);

            NextButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("16631", "Finish"))
            {
                Command = NextCommand
            };
            IsNextButtonEnabled = true;
            _image = null;
        }
        #endregion Constructor

        #region Bindable properties

        /// <summary>
        /// Set true at the start of HandleNext and back to false on every path that leaves it. Each
        /// change re-evaluates whether NextCommand can execute.
        /// </summary>
        public bool IsSaving
        {
            get => _isSaving;
            set
            {
                if (_isSaving != value)
                {
                    _isSaving = value;
                    OnPropertyChanged(nameof(IsSaving));
                    NextCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The local-mode setting takes precedence: with "FieldServiceLocal" on, the title bar
        /// shows Offline even when the device has internet. Otherwise it shows Disconnected without
        /// internet access and Connected with it. GetData only clears IsLoading.
        /// </summary>
        protected override void HandleReachability()
        {
            base.HandleReachability();
            GetData();
            _online = !_settings.GetBoolValue("FieldServiceLocal");

            if (!_online)
            {
                TitleBar.SetStatus(ConnectionStatus.Offline);
            }
            else if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                TitleBar.SetStatus(ConnectionStatus.Disconnected);
            }
            else
            {
                TitleBar.SetStatus(ConnectionStatus.Connected);
            }
        }

        /// <summary>
        /// HandleReachability must run first, because the branch below reads _online. As an async
        /// void override, any exception not caught below is not observed by the caller.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();

            HandleReachability();

            _emailParameter = new EmailBrowserParameter();
            _emailParameter.EmailSelected += EmailSelected;


            if (Parameter != null)
            {
                // Offline, or in Device_Signature mode, addresses come from the repository for the
                // job. In every other online mode they are built from the parameter's parallel
                // lists.
                if (!_online || _applicationInfo.SignProcessMode == SignProcessMode.Device_Signature)
                {
                    try
                    {
                        List<EmailAddress> emailAdresses = await _signRepository.GetEmailAddresses(Parameter.JobDetails);
                        _emailParameter.EmailAddresses = emailAdresses;
                    }
                    catch (Exception ex)
                    {
                        // A failed lookup is reported and leaves the e-mail browser empty.
                        _emailParameter.EmailAddresses = new List<EmailAddress>();
                        await CyveTix.App.Helpers.Utilities.HandleException(ex);
                    }
                }
                else
                {
                    _emailParameter.EmailAddresses = new List<EmailAddress>();
                    for (int i = 0; i < Parameter.EmailAddresses.Count; i++)
                    {
                        _emailParameter.EmailAddresses.Add(new EmailAddress { Email = Parameter.EmailAddresses[i], Name = Parameter.Names[i] });
                    }
                }

            }
            // The signer name defaults to the account contact and can be edited. NoSignature
            // starts true until a signature is set.
            FullName = Parameter?.AccountContactName;
            NoSignature = true;
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            // Each time the view appears, the device orientation is locked to landscape to give
            // the signature pad more width.
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);
        }

        public Stream BrowserIcon => SvgIconLoader.GetStream(CoreIcons.CalvetroBrowser);

        public ImageSource SignatureImage
        {
            get => _signatureImage;
            set
            {
                if (Equals(_signatureImage, value))
                {
                    return;
                }
                _signatureImage = value;
                OnPropertyChanged(nameof(SignatureImage));
            }
        }

        public string NameLabel => Translator.Translate("206", "Name");
        public bool NoSignature
        {
            get => _noSignature;
            set
            {
                if (_noSignature == value)
                {
                    return;
                }
                _noSignature = value;
                OnPropertyChanged(nameof(NoSignature));
            }
        }
        public string EmailLabel => Translator.Translate("43294", "Multiple separated by comma");
        public string ClearText => Translator.Translate("18360", "Clear");
        public string SignHereText => Translator.Translate("40922", "Sign here");
        public string AdditionalRemarksLabel => Translator.Translate("40917", "Additional remarks");
        public string AdditionalRemarks
        {
            get => _additionalRemarks;
            set
            {
                if (string.Equals(_additionalRemarks, value, StringComparison.Ordinal))
                {
                    return;
                }
                _additionalRemarks = value;
                OnPropertyChanged(nameof(AdditionalRemarks));
            }
        }
        public string SignatureLabel => Translator.Translate("5395", "Signature");
        public string FullName
        {
            get => _fullName;
            set
            {
                if (string.Equals(_fullName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _fullName = value;
                OnPropertyChanged(nameof(FullName));
            }
        }
        public SignCardParameter Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                {
                    return;
                }
                _parameter = value;
                OnPropertyChanged(nameof(Parameter));
            }
        }

        public string Step1Description => Translator.Translate("40925", "Select Orders");
        public string Step2Description => Translator.Translate("40916", "Delivery note");
        public string Step3Description => Translator.Translate("40861", "Sign");

        /// <summary>
        /// Extended labels are shown only on tablet and desktop idioms; phones hide them.
        /// </summary>
        public bool ExtendedLabelsVisible => Device.Idiom.Equals(TargetIdiom.Tablet) || Device.Idiom.Equals(TargetIdiom.Desktop);

        public string EmailText
        {
            get => _emailText;
            set
            {
                if (string.Equals(_emailText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _emailText = value;
                OnPropertyChanged(nameof(EmailText));
            }
        }
        public IconLabelButtonViewModel NextButton
        {
            get => _nextButton;
            set
            {
                if (Equals(_nextButton, value))
                {
                    return;
                }
                _nextButton = value;
                OnPropertyChanged(nameof(NextButton));
            }
        }

        public bool IsNextButtonEnabled
        {
            get => _isNextButtonEnabled;
            set
            {
                if (_isNextButtonEnabled == value)
                {
                    return;
                }
                _isNextButtonEnabled = value;
                OnPropertyChanged(nameof(IsNextButtonEnabled));
            }
        }

        public ConnectionTitlebarViewModel TitleBar
        {
            get => _titleBar;
            set
            {
                if (Equals(_titleBar, value))
                {
                    return;
                }

                _titleBar = value;
                OnPropertyChanged(nameof(TitleBar));
            }
        }

        public bool IsRatingVisible
        {
            get => _isRatingVisible;
            set
            {
                if (_isRatingVisible == value)
                {
                    return;
                }
                _isRatingVisible = value;
                OnPropertyChanged(nameof(IsRatingVisible));
            }
        }

        public bool IsRatingEnabled
        {
            get => _isRatingEnabled;
            set
            {
                if (_isRatingEnabled == value)
                {
                    return;
                }
                _isRatingEnabled = value;
                OnPropertyChanged(nameof(IsRatingEnabled));
            }
        }

        public Color RatingbuttonBackColor
        {
            get => _ratingbuttonBackColor;
            set
            {
                if (_ratingbuttonBackColor == value)
                {
                    return;
                }
                _ratingbuttonBackColor = value;
                OnPropertyChanged(nameof(RatingbuttonBackColor));
            }
        }

        #endregion Bindable properties

        #region Commands

        public ICommand BrowseEmailCommand
        {
            get => _browseEmailCommand;
            set
            {
                if (Equals(_browseEmailCommand, value))
                {
                    return;
                }
                _browseEmailCommand = value;
                OnPropertyChanged(nameof(BrowseEmailCommand));
            }
        }

        public ICommand ClearedCommand
        {
            get => _clearedCommand;
            set
            {
                if (Equals(_clearedCommand, value))
                {
                    return;
                }
                _clearedCommand = value;
                OnPropertyChanged(nameof(ClearedCommand));
            }
        }

        public AsyncCommand NextCommand
        {
            get => _nextCommand;
            set
            {
                if (Equals(_nextCommand, value))
                {
                    return;
                }
                _nextCommand = value;
                OnPropertyChanged(nameof(NextCommand));
            }
        }

        public ICommand StrokeCompletedCommand
        {
            get => _strokeCompletedCommand;
            set
            {
                if (Equals(_strokeCompletedCommand, value))
                {
                    return;
                }
                _strokeCompletedCommand = value;
                OnPropertyChanged(nameof(StrokeCompletedCommand));
            }
        }

        public ICommand SignatureTappedCommand
        {
            get => _signatureTappedCommand;
            set
            {
                if (Equals(_signatureTappedCommand, value))
                {
                    return;
                }
                _signatureTappedCommand = value;
                OnPropertyChanged(nameof(SignatureTappedCommand));
            }
        }

        public ICommand OpenRatingCommand
        {
            get => _openRatingCommand;
            set
            {
                if (Equals(_openRatingCommand, value))
                {
                    return;
                }
                _openRatingCommand = value;
                OnPropertyChanged(nameof(OpenRatingCommand));
            }
        }
        #endregion Commands

        #region Event handlers

        ImageSource _signatureImage;
        private bool _busy;
        private bool _isSaving;

        /// <summary>
        /// Opens the e-mail browser as a flyout with the shared parameter. Picks come back through
        /// EmailSelected.
        /// </summary>
        private void HandleBrowseEmail()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "BrowseEmailTapped");
            _navigationService.ShowFlyout<IEmailBrowserViewModel>(_emailParameter);
        }

        private void EmailSelected(object o, EmailAddress e)
        {
            if (!_online || _applicationInfo.SignProcessMode == SignProcessMode.Device_Signature
                || _applicationInfo.SignProcessMode == SignProcessMode.SSRS_Signature)
            {
                if (EmailText == null)
                {
                    EmailText = string.Empty;
                }

                if (EmailText.Length > 0)
                {
                    EmailText += ";";
                }

                EmailText += e.Email;
            }
        }

        bool _noSignature;
        bool _isNextButtonEnabled;
        ConnectionTitlebarViewModel _titleBar;
        bool _isRatingVisible;
        bool _isRatingEnabled;
        Color _ratingbuttonBackColor;
        string _additionalRemarks;
        string _fullName;
        SignCardParameter _parameter;
        string _emailText;
        IconLabelButtonViewModel _nextButton;
        ICommand _browseEmailCommand;
        ICommand _clearedCommand;
        AsyncCommand _nextCommand;
        ICommand _strokeCompletedCommand;
        ICommand _signatureTappedCommand;
        ICommand _openRatingCommand;


        /// <summary>
        /// Entry point of the Finish command, run in this order: wait until no full-screen
        /// signature is being copied, validate the addresses, confirm a missing signature, then
        /// submit. Submission happens only in Device_Signature and SSRS_Signature modes. In any
        /// other mode the method just clears IsSaving and IsLoading.
        /// </summary>
        private async Task HandleNext()
        {
            IsSaving = true;
            // _busy is true only while Parameter_SignatureSet copies an image. The method polls
            // every 500 ms by calling itself until that copy is done, so the submit sees the
            // finished _image.
            if (_busy)
            {
                await Task.Delay(500);
                await HandleNext();
                return;
            }
            // An empty or whitespace-only EmailText skips validation, so no recipients is allowed.
            // Each address is checked, split at the ';' that EmailSelected adds or a typed ','.
            if (!string.IsNullOrWhiteSpace(EmailText))
            {
                if (!EmailText.Split(';', ',').All(address => CyveTix.App.Helpers.Utilities.IsValidEmailAddress(address.Trim())))
                {
                    await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("442", "Validation"), Translator.Translate("38291", "Invalid email address"));
                    IsSaving = false;
                    return;
                }
            }
            // A null or empty image stream shows a Yes/No dialog. A true result ends the save here
            // and any other answer goes on to submit.
            if (_image == null || _image.Length == 0)
            {
                if (await CyveTix.App.Helpers.Utilities.ShowDialog(Translator.Translate("442", "Validation"), Translator.Translate("43978", "No or invalid signature")
                    + ". " + Translator.Translate("16616", "Continue anyway?"), Translator.Translate("1015", "Yes"), Translator.Translate("1014", "No")))
                {
                    IsSaving = false;
                    return;
                }
            }

            AnalyticsCore.SendEvent(AnalyticsScreenName, "FinishTapped");
            IsLoading = true;

            if (_applicationInfo.SignProcessMode == SignProcessMode.Device_Signature
            || _applicationInfo.SignProcessMode == SignProcessMode.SSRS_Signature)
            {
                // Each Finish builds a new Guid, so a repeated submit is not linked to an earlier
                // one.
                var guid = Guid.NewGuid();
                var email = !string.IsNullOrWhiteSpace(EmailText) ? EmailText.Replace(";", ",") : string.Empty;
                var fullName = FullName;

                // With no image at all, a 1×1 bitmap is cleared and encoded as PNG at quality 100,
                // so the repository is always given a byte array in these modes.
                if (_image == null)
                {
                    var bitmap = new SkiaSharp.SKBitmap(1, 1, false);
                    using (var canvas = new SkiaSharp.SKCanvas(bitmap))
                    {
                        canvas.Clear();
                        var image =SkiaSharp.SKImage.FromBitmap(bitmap);
                        var data = image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100 /* quality */);
                        _image = data.AsStream();
                    }
                }


                // Sends the job, remarks, recipients, signer name, account name and image bytes in
                // a single call.
                var result = await _signRepository.DoNewSigning(Parameter.JobDetails, guid, AdditionalRemarks, email, fullName, Parameter.AccountName,
                    _image != null ? CyveTix.App.Helpers.Utilities.StreamToByteArray(_image) : null);

                // Success requires both a true Data value and an Ok result type. It then shows a
                // confirmation, sends the "Signed" message to ISignCardViewModel subscribers and
                // navigates to the to-do list. A WithError result is passed to the shared
                // exception handler. Any other outcome just falls through to reset the flags.
                if (result.Data && result.Type == RepositoryResultType.Ok)
                {
                    IsLoading = false;
                    await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("43979", "Signing was succesful."));
                    MessagingCenter.Instance.Send<ISignCardViewModel>(this, "Signed");
                    await _navigationService.NavigateFromMenu(typeof(IToDoListViewModel));
                }
                else if (result.Type == RepositoryResultType.WithError)
                {
                    await CyveTix.App.Helpers.Utilities.HandleException(result.Exception);
                }
            }

            IsSaving = false;
            IsLoading = false;
            return;
        }

        /// <summary>
        /// Score type 3 shows smileys and 4 shows stars. Any other positive type opens the pop-up
        /// with neither visible, and zero or less opens nothing. Each call creates a new pop-up
        /// parameter and subscribes to it.
        /// </summary>
        public void OpenRating()
        {
            var scoreType = _applicationInfo.ServerInfo.SMSEvaluationScore;
            if (scoreType > 0)
            {
                var parameter = new EvaluationScoreViewModel
                {
                    IsSmileyVisible = scoreType == 3,
                    IsStarsVisible = scoreType == 4
                };
                parameter.SubmitRating += EvaluationScore_SubmitRating;
                _navigationService.ShowPopUp(typeof(IEvaluationScoreViewModel), parameter, null, true);
            }
        }

        /// <summary>
        /// Closes the pop-up before looking at the result, whether or not the send succeeded. On
        /// error the user is asked to retry and the button stays active. Otherwise the button is
        /// disabled and recoloured with the "NeutralLight" resource, so the score is sent only once
        /// per card.
        /// </summary>
        private async void EvaluationScore_SubmitRating(object sender, EventArgs e)
        {
            var evalSc_vm = sender as EvaluationScoreViewModel;
            var ev_arg = e as RatingEventArgs;
            var result = await _signRepository.UpdateEvaluationScore(Parameter.JobDetails, ev_arg.Score);
            evalSc_vm.Close();
            if (result.Type == RepositoryResultType.WithError)
            {
                await CyveTix.App.Helpers.Utilities.ShowMessage((Translator.NonTranslate("Unable to send Rating. Please try again!")));
            }
            else
            {
                IsRatingEnabled = false;
                RatingbuttonBackColor = (Color)Application.Current.Resources["NeutralLight"];
            }
        }

        /// <summary>
        /// Passes the current strokes so the full-screen page starts from the existing signature. A
        /// new parameter and handler subscription are made on every tap.
        /// </summary>
        private void HandleSignatureTapped()
        {
            var parameter = new SignFullScreenParameter { Strokes = _strokes };
            parameter.SignatureSet += Parameter_SignatureSet;
            _navigationService.NavigateTo<ISignFullScreenViewModel>(parameter);
        }

        /// <summary>
        /// _busy is raised first so a concurrent HandleNext waits for the copy to finish. It is
        /// cleared in the finally block, so even a failed copy releases the waiting Finish.
        /// </summary>
        private void Parameter_SignatureSet(object sender, SignFullScreenParameter e)
        {
            _busy = true;

            NoSignature = !e.Strokes.Any();
            _strokes = e.Strokes;

            // A fresh MemoryStream replaces any earlier image, so the signature from the
            // full-screen page overrides what the embedded pad produced.
            _image = new MemoryStream();
            try
            {
                NoSignature = !e.Strokes.Any();
                e.Image.CopyTo(_image);
                _strokes = e.Strokes;
                // CopyTo leaves e.Image at its end. Rewinding it lets the ImageSource factory read
                // the stream from the start when the preview loads.
                e.Image.Position = 0;

                SignatureImage = ImageSource.FromStream(() => e.Image);
            }
            finally
            {
                // The full-screen page's view model is closed here once its image has been taken,
                // if the parameter carries one.
                e.Instance?.Close();
                _busy = false;
            }
        }

        /// <summary>
        /// After the pad is cleared, _image is refreshed from the visible pad in PNG format.
        /// Nothing happens while the pad is hidden.
        /// </summary>
        private async void HandleCleared()
        {
            if (SignatureView.IsVisible)
            {
                _image = await SignatureView?.GetImageStreamAsync(SignatureImageFormat.Png);
            }
        }

        /// <summary>
        /// After each finished stroke, the visible pad is re-encoded as PNG in black on white, so
        /// _image always follows the last stroke.
        /// </summary>
        private async void HandleStrokeCompleted()
        {
            if (SignatureView.IsVisible)
            {
                _image = await SignatureView?.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White);
            }
        }

        #endregion Event handlers

        #region Helper methods

        private void GetData()
        {
            IsLoading = false;
        }

        SignaturePadView _signatureView;
        public void OnProgress(double progress)
        {

        }

        /// <summary>
        /// Set from outside this class to the embedded signature pad. HandleCleared and
        /// HandleStrokeCompleted read it, and it must be non-null before either runs.
        /// </summary>
        public SignaturePadView SignatureView
        {
            get => _signatureView;
            set
            {
                if (Equals(_signatureView, value))
                {
                    return;
                }
                _signatureView = value;
                OnPropertyChanged(nameof(SignatureView));
            }
        }

        #endregion Helper methods
    }

    /// <summary>
    /// Carries a signature in both directions between this card and the full-screen page: Strokes
    /// go in, and Strokes, the encoded Image and the page's Instance come back through
    /// SignatureSet.
    /// </summary>
    public class SignFullScreenParameter
    {
        public IEnumerable<IEnumerable<Point>> Strokes { get; set; }
        public Stream Image;
        /// <summary>
        /// A public delegate field, not an event. HandleSignatureTapped attaches
        /// Parameter_SignatureSet to it, and the full-screen side invokes it with this same
        /// parameter.
        /// </summary>
        public EventHandler<SignFullScreenParameter> SignatureSet;
        /// <summary>
        /// Its setter is internal, so only code in this assembly assigns the page instance that
        /// Parameter_SignatureSet later closes.
        /// </summary>
        public SignFullScreenViewModel Instance { get; internal set; }
    }
}
