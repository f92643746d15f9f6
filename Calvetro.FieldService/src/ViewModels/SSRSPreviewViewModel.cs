/*
 * Shows a PDF preview of a document to be signed, as the middle step of a three-step flow, and
 * hands the recipients on to a signing screen. When the view appears it locks the sliding menu,
 * sets the title bar connection status, raises IsLoading and starts GetData. GetData fetches the
 * sign document details for Parameter's job detail ids, keeps the email addresses, names and job
 * details, and imports the first referenced binary file as a PDF into PdfData. Next passes those
 * stored lists, plus the customer names from Parameter, to the sign card view.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Helpers;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Telerik.Windows.Documents.Common.FormatProviders;
using Telerik.Windows.Documents.Fixed.FormatProviders.Pdf;
using Telerik.XamarinForms.PdfViewer;
using Xamarin.Essentials;
using Xamarin.Forms;
using CyveTix.App.Constants;
using CyveTix.DataSources.Interfaces;
using TorveDor.Survey.ViewModels;

namespace Calvetro.FieldService.ViewModels
{
    public class SSRSPreviewViewModel : BaseFieldServiceViewModel, ISSRSPreviewViewModel
    {
        // to cancel document retrieval

        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly ISignRepository _repository;
        private readonly IBinaryDataSource _binaryDataSource;
        private readonly ISettings _settings;
        /// <summary>
        /// These three lists stay null until GetData has finished; HandleNext sends them as they
        /// stand at the time Next is tapped.
        /// </summary>
        private List<string> _emailAddresses;
        private List<string> _names;
        private readonly INavigationService _navigationService;
        private List<string> _jobDetails;

        public SSRSPreviewViewModel(ISignRepository repository, IBinaryDataSource binaryDataSource, ISettings settings, INavigationService navigationService)
        {
            _navigationService = navigationService;
            _binaryDataSource = binaryDataSource;
            _repository = repository;
            _settings = settings;
            TitleBar = new ConnectionTitlebarViewModel(Translator.Translate("40916", "Delivery note"), "", true);

            NextCommand = new Command(HandleNext);
            NextButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.ChevronRight), Translator.Translate("8852", "Next"))
            {
                Command = NextCommand
            };

            IsNextButtonEnabled = true;
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            // The cancelled source is replaced because a cancelled source cannot be reset, and a
            // later GetData would otherwise get a token that is already cancelled.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
        }

        private void HandleNext()
        {
            AnalyticsCore.SendEvent("DevicePreview", "NextTapped");

            var parameters = new SignCardParameter
            {
                EmailAddresses = _emailAddresses,
                JobDetails = _jobDetails,
                Names = _names,
                AccountName = Parameter.CustomerName,
                AccountContactName = Parameter.AccountContactName,
            };
            _navigationService.NavigateTo<ISignCardViewModel>(parameters);
        }

        protected override void HandleReachability()
        {
            base.HandleReachability();

            // The local setting wins over the network check, so the title bar shows Offline even
            // when internet access is available.
            if (_settings.GetBoolValue("FieldServiceLocal"))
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

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            // The menu stays locked while this view is shown and is unlocked again in
            // OnViewIsDisappearing.
            SetSlidingMenuLocked(true);
            base.OnViewIsAppearing(sender, e);
            HandleReachability();

            // GetData clears IsLoading on every path, including a null Parameter and a failed
            // load.
            IsLoading = true;
            GetData();
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            SetSlidingMenuLocked(false);
            base.OnViewIsDisappearing(sender, e);
        }

        public string Step1Description => Translator.Translate("40925", "Select Orders");
        public string Step2Description => Translator.Translate("40916", "Delivery note");
        public string Step3Description => Translator.Translate("40861", "Sign");

        /// <summary>
        /// Only tablets and desktops get the extended labels; phones and other idioms do not.
        /// </summary>
        public bool ExtendedLabelsVisible => Device.Idiom.Equals(TargetIdiom.Tablet) || Device.Idiom.Equals(TargetIdiom.Desktop);

        public bool IsNextButtonEnabled { get; set; }

        public ConnectionTitlebarViewModel TitleBar { get; set; }

        public ICommand NextCommand { get; set; }

        public IconLabelButtonViewModel NextButton { get; set; }

        public SignDocumentParameter Parameter { get; set; }

        public DocumentSource PdfData { get; set; }

        /// <summary>
        /// Being async void, this returns to OnViewIsAppearing at its first await, and the rest of
        /// the loading finishes later; failures inside the try are handled here, not by the caller.
        /// </summary>
        private async void GetData()
        {
            if (Parameter != null)
            {
                try
                {
                    var data = await _repository.GetSignDocument(Parameter.JobDetailIds);
                    _emailAddresses = data.EmailAddresses;
                    _names = data.FullNames;
                    _jobDetails = data.JobDetailIDsOut;
                    // With no message ids, PdfData keeps its previous value and no error is shown.
                    if (data.MessageIDs != null && data.MessageIDs.Any())
                    {
                        var formatProvider = new PdfFormatProvider();
                        // Only the first id is used; a value that is not in GUID format throws,
                        // which leads to the catch below.
                        var fileID = new Guid(data.MessageIDs.First());
                        using (var stream = new MemoryStream(await this._binaryDataSource.RetrieveBinaryDataFile(fileID, _cancellationTokenSource.Token)))
                        {
                            // The stream is read in full during Import, so disposing it afterwards
                            // does not affect the imported document.
                            PdfData = formatProvider.Import(stream);
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure in any step (the repository call, GUID parsing, file retrieval or
                    // PDF import) shows this message and then navigates back; IsLoading is cleared
                    // once the navigation has been awaited.
                    await Utilities.ShowMessage(Translator.TranslateToDo("The sign document could not be created. You will be navigated back. Please try again."));
                    await _navigationService.GoBack();
                }
                IsLoading = false;
            }
            else
            {
                IsLoading = false;
            }
        }
    }
}
