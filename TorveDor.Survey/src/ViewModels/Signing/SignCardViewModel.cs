/*
 * Collects the signer's name, e-mail addresses, remarks and signature, then submits them with the
 * survey header ID through the sign repository. OnInitialized fills the shared e-mail parameter,
 * either from the server or from the addresses and names passed in, and the e-mail browser flyout
 * reads from it. The signature arrives by one of two routes: the inline pad's Cleared and
 * StrokeCompleted commands re-render it, or the full-screen page returns strokes and image through
 * SignatureSet. Both routes write the same _image field, which HandleNext reads. HandleNext checks
 * the input, uses IsSaving to block a second submission, and navigates only after the server
 * confirms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using SignaturePad.Forms;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;
using Xamarin.Forms;

namespace TorveDor.Survey.ViewModels
{
    /// <summary>
    /// Signs a survey: the signer's name, e-mail and remarks with the drawn signature go to the
    /// server, which completes the survey. Sends "Signed" when done; a survey type with hours then
    /// opens the hour entries of the survey's request.
    /// </summary>
    public class SignCardViewModel : BaseViewModel, ISignCardViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ISignRepository _signRepository;
        /// <summary>
        /// Created once and reused each time the e-mail flyout opens, so addresses loaded in
        /// OnInitialized and the EmailSelected subscription made in the constructor carry over
        /// between openings.
        /// </summary>
        private readonly EmailBrowserParameter _emailParameter = new EmailBrowserParameter();
        private IEnumerable<IEnumerable<Point>> _strokes;
        /// <summary>
        /// Holds the latest signature image from whichever route set it last; HandleNext treats
        /// null or zero length as no signature.
        /// </summary>
        private Stream _image;

        public SignCardViewModel(INavigationService navigationService, ISignRepository signRepository)
        {
            _navigationService = navigationService;
            _signRepository = signRepository;
            AnalyticsScreenName = "SurveySignCard";

            _emailParameter.EmailSelected += EmailSelected;
            BrowseEmailCommand = new Command(HandleBrowseEmail);
            SignatureTappedCommand = new Command(HandleSignatureTapped);
            // Each clear or finished stroke re-renders the whole pad, so _image follows the pad's
            // current content; it becomes null while SignatureView is unset.
            ClearedCommand = new Command(async () => _image = await GetSignatureImage());
            StrokeCompletedCommand = new Command(async () => _image = await GetSignatureImage());
            NextCommand = new Command(async () => await HandleNext());

            TitleBar = new TitlebarViewModel(Translator.Translate("40861", "Sign"));
            NextButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("16631", "Finish"))
            {
                Command = NextCommand
            };
            IsNextButtonEnabled = true;
        }

        public SignCardParameter Parameter { get; set; }
        public TitlebarViewModel TitleBar { get; }
        public IconLabelButtonViewModel NextButton { get; }
        public bool IsNextButtonEnabled { get; set; }
        public bool IsSaving { get; private set; }
        public SignaturePadView SignatureView { get; set; }
        public ImageSource SignatureImage { get; set; }
        /// <summary>
        /// Starts true and only SignatureSet updates it; strokes drawn on the inline pad leave it
        /// unchanged.
        /// </summary>
        public bool NoSignature { get; set; } = true;

        public string NameLabel => Translator.Translate("206", "Name");
        public string EmailLabel => Translator.Translate("43294", "Multiple separated by comma");
        public string ClearText => Translator.Translate("18360", "Clear");
        public string SignHereText => Translator.Translate("40922", "Sign here");
        public string AdditionalRemarksLabel => Translator.Translate("40917", "Additional remarks");
        public string SignatureLabel => Translator.Translate("5395", "Signature");

        public string AdditionalRemarks { get; set; }
        public string FullName { get; set; }
        public string EmailText { get; set; }

        public ICommand BrowseEmailCommand { get; }
        public ICommand SignatureTappedCommand { get; }
        public ICommand ClearedCommand { get; }
        public ICommand StrokeCompletedCommand { get; }
        public ICommand NextCommand { get; }

        protected override async void OnInitialized()
        {
            base.OnInitialized();
            FullName = Parameter?.AccountContactName;
            try
            {
                // A survey has no jobs: unless its caller hands addresses, the server takes them
                // from the contacts of the survey's account.
                var signed = Parameter?.JobDetails?.Count > 0 ? Parameter.JobDetails
                    : Parameter?.SurveyHeaderID != null && !(Parameter.EmailAddresses?.Count > 0) ? new List<string> { Parameter.SurveyHeaderID } : null;
                // For example, two JobDetails entries are sent as they are; with no JobDetails,
                // SurveyHeaderID "S1" and no addresses, the list ["S1"] is sent; if addresses are
                // supplied, signed is null and the else branch uses them.
                if (signed != null)
                {
                    _emailParameter.EmailAddresses = await _signRepository.GetEmailAddresses(signed);
                }
                else
                {
                    // Names pair with addresses by index, so for addresses ["a@x", "b@x"] and
                    // names ["Ann"] the second address gets a null name.
                    _emailParameter.EmailAddresses = (Parameter?.EmailAddresses ?? new List<string>())
                        .Select((email, i) => new EmailAddress { Email = email, Name = Parameter.Names?.ElementAtOrDefault(i) }).ToList();
                }
            }
            catch (Exception ex)
            {
                // On failure the flyout keeps whatever addresses it held before, and the form
                // stays usable.
                await Utilities.HandleException(ex);
            }
        }

        private void HandleBrowseEmail()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "BrowseEmailTapped");
            _navigationService.ShowFlyout<IEmailBrowserViewModel>(_emailParameter);
        }

        /// <summary>
        /// A chosen address is added to those typed, separated by ";".
        /// </summary>
        private void EmailSelected(object sender, EmailAddress address)
        {
            // For example, "a@x" followed by choosing "b@x" gives "a@x;b@x".
            EmailText = string.IsNullOrEmpty(EmailText) ? address.Email : $"{EmailText};{address.Email}";
        }

        private void HandleSignatureTapped()
        {
            // Passing the current strokes lets the full-screen page show the existing signature.
            // Each tap builds a new parameter with its own subscription.
            var parameter = new SignFullScreenParameter { Strokes = _strokes };
            parameter.SignatureSet += SignatureSet;
            _navigationService.NavigateTo<ISignFullScreenViewModel>(parameter);
        }

        private void SignatureSet(object sender, SignFullScreenParameter e)
        {
            _strokes = e.Strokes;
            NoSignature = e.Strokes == null || !e.Strokes.Any();
            // The image is copied into a stream this view model owns. If e.Image is null, the
            // stream stays empty and HandleNext will ask whether to continue without a signature.
            _image = new MemoryStream();
            e.Image?.CopyTo(_image);
            var bytes = ((MemoryStream)_image).ToArray();
            // The bytes are captured so that every call of the factory yields a new stream
            // positioned at the start.
            SignatureImage = ImageSource.FromStream(() => new MemoryStream(bytes));
            e.Instance?.Close();
        }

        private async Task<Stream> GetSignatureImage()
        {
            // Renders the pad as a PNG with black ink on a white background.
            return SignatureView == null ? null : await SignatureView.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White);
        }

        /// <summary>
        /// Checks the e-mail addresses and asks before signing without a signature, then signs.
        /// </summary>
        private async Task HandleNext()
        {
            // Blocks a repeated tap while a submission is still running.
            if (IsSaving)
            {
                return;
            }

            // Splitting on both separators checks typed comma lists and selected ";" lists alike;
            // "a@x; b@x,c@x" yields three trimmed addresses.
            if (!string.IsNullOrWhiteSpace(EmailText) && !EmailText.Split(';', ',').All(address => Utilities.IsValidEmailAddress(address.Trim())))
            {
                await Utilities.ShowMessage(Translator.Translate("442", "Validation"), Translator.Translate("38291", "Invalid email address"));
                return;
            }

            if ((_image == null || _image.Length == 0)
                && !await Utilities.ShowDialog(Translator.Translate("442", "Validation"), Translator.Translate("43978", "No or invalid signature") + ". " + Translator.Translate("16616", "Continue anyway?"),
                    Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No")))
            {
                return;
            }

            AnalyticsCore.SendEvent(AnalyticsScreenName, "FinishTapped");
            IsSaving = true;
            IsLoading = true;
            try
            {
                // The server receives the addresses comma-separated, so "a@x;b@x" is sent as
                // "a@x,b@x".
                var email = string.IsNullOrWhiteSpace(EmailText) ? string.Empty : EmailText.Replace(";", ",");
                // An empty byte array is sent when the user chose to continue without a signature.
                var image = _image != null ? Utilities.StreamToByteArray(_image) : new byte[0];
                // Each attempt sends a new Guid.
                if (await _signRepository.DoNewSurveySigning(Parameter.SurveyHeaderID, Guid.NewGuid(), AdditionalRemarks, email, FullName, Parameter.AccountName, image))
                {
                    IsLoading = false;
                    await Utilities.ShowMessage(Translator.Translate("43979", "Signing was succesful."));
                    // Subscribers get "Signed" before navigation leaves this page.
                    MessagingCenter.Instance.Send<ISignCardViewModel>(this, "Signed");
                    // The hour entry page is pushed only after returning to the root, so it opens
                    // on top of the root rather than on this page.
                    await _navigationService.GoBackToRoot();
                    if (Parameter.SurveyTypeEnterHours)
                    {
                        await _navigationService.NavigateTo<ISurveyHourEntryViewModel>(new HourEntryViewParameter
                        {
                            ProjectNumber = Parameter.ProjectNumber,
                            AccountID = Parameter.AccountID,
                            AccountName = Parameter.AccountName,
                            RequestNumber = Parameter.RequestNumber
                        });
                    }
                }
                else
                {
                    // The entered data stays in place, and IsSaving is reset below, so the user
                    // can try again.
                    await Utilities.ShowMessage(Translator.Translate("43985", "Signing has failed."));
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // This reset runs after success, after a server refusal and after an exception.
            IsLoading = false;
            IsSaving = false;
        }
    }
}
