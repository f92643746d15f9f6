/*
 * Shows one document in a web view, either live from its repository URL or from a stored HTML
 * body, and lets the user download it and its attachments for offline use. OnInitialized looks up
 * the cache entry for Parameter, and the entry's IsOnline flag picks the source and sets the
 * current document. It then sets the download button, the title bar and the attachment counter
 * from that document. HandleDownload fetches the body again, saves the document and each
 * attachment through the field-service repository, and flips the entry to offline. The attachments
 * command reads that same flag to choose between the online flyout and the locally stored list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Helpers;
using Utilities = CyveTix.App.Helpers.Utilities;
using Calvetro.FieldService.Repositories;
using TorveDor.Document.Models;
using TorveDor.Document.Repositories;
using TorveDor.Document.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Calvetro.FieldService.Models;
using Document = TorveDor.Document.Models.Document;

namespace Calvetro.FieldService.ViewModels
{
    public class FSDocumentCardViewModel : TorveDor.Document.ViewModels.DocumentCardViewModel, IFSDocumentCardViewModel
    {
        private readonly IDocumentRepository _repository;
        private readonly IFSDocumentRepository _fsRepository;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Cache entry for the shown document, shared by every handler below; HandleDownload sets
        /// its IsOnline to false.
        /// </summary>
        private DocumentCacheData _documentCache;

        public FSDocumentCardViewModel(IDocumentRepository documentRepository, IAttachmentRepository attachmentRepository, INavigationService navigationService,
            IFSDocumentRepository repository, IApplicationInfo applicationInfo, ISettingsDataSource settingsDataSource) : base(
            documentRepository, attachmentRepository, navigationService, applicationInfo, settingsDataSource)
        {
            AnalyticsScreenName = "FSDocumentCard";
            _fsRepository = repository;
            _repository = documentRepository;
            _navigationService = navigationService;
            DownloadCommand = new Command(HandleDownload);
            AttachmentsCommand = new Command(HandleOfflineAttachmentsTapped);
            InfoCommand = new Command(HandleInfoCommand);
            // The Info button and the attachments button are bound to the commands above, so a tap
            // runs HandleInfoCommand or HandleOfflineAttachmentsTapped.
            InfoButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.CircleInfo), Translator.Translate("4637", "Info"), false, true) { Command = InfoCommand };
            AttachmentsButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.PaperClip)) { Command = AttachmentsCommand };
            // Starting colour only; OnInitialized replaces it once it knows whether a local copy
            // exists.
            DownloadColor = (Color) Application.Current.Resources["AccentColor"];

            // Starting subtitle only; OnInitialized replaces it or hides it.
            Titlebar = new TitlebarViewModel(Translator.Translate("38728", "Downloaded"));
        }
        protected override async void OnInitialized()
        {
            IsLoading = true;
            AttachmentsButtonVisible = false;
            // When the cache returns null, a new entry is built from Parameter, so _documentCache
            // is never null after this line.
            _documentCache = DocumentCache.GetDocument(Parameter) ?? new DocumentCacheData(Parameter);
            if (_documentCache.IsOnline)
            {
                // The web view loads the live URL directly, while the document's metadata is
                // fetched separately just below.
                Source = new UrlWebViewSource{Url = _repository.GetDocumentUrl(Parameter)};
                Titlebar?.SetSubTitle(Translator.Translate("26597", "Online"));
                _repository.RegisterDocumentOpened(Parameter.ToString());

                try
                {
                    // A null result, or an exception that has been handled, ends initialization
                    // here, before the download state, title and attachment counter below are set.
                    _currentDocument = await _repository.GetDocumentAsync(Parameter);
                    if (_currentDocument == null)
                        return;
                }
                catch (Exception e)
                {
                    await Utilities.HandleException(e);
                    return;
                }
            }
            else
            {
                // Offline: the stored body is rendered as HTML, and the stored document becomes
                // the current one, so no network call is made.
                Source = new HtmlWebViewSource {Html = _documentCache.Document.OffLineDocument.Body};
                _currentDocument = _documentCache.Document.OffLineDocument;
            }

            // A LastDownloaded value means a local copy exists. In that case the subtitle shows
            // the download time, even over the "Online" subtitle set above, and the button offers
            // "Download again".
            if (_documentCache.Document?.LastDownloaded != null)
            {
                Titlebar?.SetSubTitle(Translator.Translate("38728", "Downloaded") + ": " + DateHelper.DateTimeFromDate(_documentCache.Document.LastDownloaded.Value) + " ");
                DownloadLabel = Translator.Translate("42510", "Download again");
                DownloadColor = (Color)Application.Current.Resources["SecundaryAccentColor"];
                DownloadIcon = SvgIconLoader.GetStream(GetType(), FieldServiceIcons.CircleOK);
            }
            else
            {
                DownloadLabel = Translator.Translate("32572", "Download");
                DownloadColor = (Color) Application.Current.Resources["AccentColor"];
                // A document that was never downloaded shows no subtitle at all.
                Titlebar.HasSubTitle = false;
                DownloadIcon = SvgIconLoader.GetStream(GetType(), FieldServiceIcons.CircleDownload);
            }

            // Documents of type "OfflinePhoto" hide the download button. A null type name keeps it
            // visible.
            if (_currentDocument != null && _currentDocument.TypeName != null)
                IsDownloadVisible = !_currentDocument.TypeName.Equals("OfflinePhoto");
            else
                IsDownloadVisible = true;

            // The current document is non-null here: the online path returned on null, and the
            // offline path took it from the cache.
            Titlebar.Title = _currentDocument.Subject;
            // Example: an AttachmentCount of 3 shows the button with counter 3, while 0 or less
            // hides it.
            if (_currentDocument.AttachmentCount > 0)
            {
                AttachmentsButtonVisible = true;
                AttachmentsButton.SetCounter(_currentDocument.AttachmentCount);
            }
            else
                AttachmentsButtonVisible = false;

            base.OnInitialized();
            IsLoading = false;
        }

        /// <summary>
        /// Each property setter below raises change notification only when the new value differs
        /// from the stored one.
        /// </summary>
        private bool _isDownloadVisible;
        public bool IsDownloadVisible
        {
            get => _isDownloadVisible;
            set
            {
                if (_isDownloadVisible == value) return;
                _isDownloadVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also guards HandleDownload against a second run while a download is still in progress.
        /// </summary>
        private bool _downloading;
        public bool IsDownloading
        {
            get => _downloading;
            set
            {
                if (_downloading == value) return;
                _downloading = value;
                OnPropertyChanged();
            }
        }

        private string _downloadLabel;
        public string DownloadLabel
        {
            get => _downloadLabel;
            set
            {
                // string.Equals does an ordinal comparison, and two nulls count as equal.
                if (string.Equals(_downloadLabel, value)) return;
                _downloadLabel = value;
                OnPropertyChanged();
            }
        }

        private TitlebarViewModel _titlebar;
        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value)) return;
                _titlebar = value;
                OnPropertyChanged();
            }
        }

        private Stream _downloadIcon;
        public Stream DownloadIcon
        {
            get => _downloadIcon;
            set
            {
                if (Equals(_downloadIcon, value)) return;
                _downloadIcon = value;
                OnPropertyChanged();
            }
        }

        private Color _downloadColor;
        public Color DownloadColor
        {
            get => _downloadColor;
            set
            {
                if (_downloadColor == value) return;
                _downloadColor = value;
                OnPropertyChanged();
            }
        }

        private ICommand _downloadCommand;
        public ICommand DownloadCommand
        {
            get => _downloadCommand;
            set
            {
                if (Equals(_downloadCommand, value)) return;
                _downloadCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Downloads only when NetworkAccess is Internet. With None a message is shown, and any
        /// other access state does nothing.
        /// </summary>
        private async void HandleDownload()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (IsDownloading == false)
                {
                    IsDownloading = true;
                    // The current colour and label are kept so they can be restored if the fetch
                    // below fails.
                    Color previousColor = DownloadColor;
                    string previousLabel = DownloadLabel;
                    DownloadColor = (Color)Application.Current.Resources["NeutralMedium"];
                    DownloadLabel = Translator.Translate("36888", "Downloading in progress");
                    Guid? jobHeaderID = null;
                    Guid? requestID = null;
                    string division = string.Empty;

                    // Documents of this type skip the whole download branch.
                    if (!_currentDocument.TypeName.Equals("___localattachment___"))
                    {
                        // Switches the view from any stored HTML back to the live URL before the
                        // document is fetched again.
                        Source = null;
                        Source = new UrlWebViewSource { Url = _repository.GetDocumentUrl(_currentDocument.Id) };
                        _repository.RegisterDocumentOpened(_currentDocument.Id.ToString());

                        Document downloadedDoc;
                        try
                        {
                            downloadedDoc = await _repository.GetDocumentAsync(_currentDocument.Id);
                        }
                        catch (Exception e)
                        {
                            downloadedDoc = null;
                            await Utilities.HandleException(e);
                        }
                        // A failed or empty fetch restores the previous button look, clears the
                        // flag and stops before anything is saved.
                        if (downloadedDoc == null)
                        {
                            DownloadColor = previousColor;
                            DownloadLabel = previousLabel;
                            IsDownloading = false;
                            return;
                        }
                        // Only the body from the fresh fetch is copied; the other fields of the
                        // current document stay as they were.
                        _currentDocument.Body = downloadedDoc.Body;

                        // Job, request and division come from the document first, then from the
                        // cache entry's main card. If neither is available, the IDs stay null and
                        // division stays empty. Guid.Parse throws on a null or malformed string,
                        // and that exception is not caught in this method.
                        if (_currentDocument.JobHeaderID != null)
                        {
                            jobHeaderID = _currentDocument.JobHeaderID;
                            requestID = _currentDocument.RequestID;
                            division = _currentDocument.Division;
                        }
                        else if (_documentCache.MainCard != null)
                        {
                            jobHeaderID = Guid.Parse(_documentCache.MainCard.JobHeaderID);
                            requestID = Guid.Parse(_documentCache.MainCard.RequestID);
                            division = _documentCache.MainCard.Division;
                        }

                        // The document is saved before its attachments, which are stored under its
                        // Id.
                        await _fsRepository.SaveLocalDocument(_currentDocument, requestID, jobHeaderID, division, _documentCache.IsContracts);

                        // Attachments are fetched and saved one at a time. Any attachment that
                        // returns null bytes is skipped.
                        List<AttachmentListItem> attachmentList = await _repository.GetAttachmentList(_currentDocument.Id);

                        if (attachmentList != null && attachmentList.Count > 0)
                        {
                            foreach (AttachmentListItem attachment in attachmentList)
                            {
                                byte[] byteArray = await _repository.GetAttachmentAsync(_currentDocument.Id, attachment.Id, attachment.AttachmentFileName);
                                if (byteArray != null)
                                {
                                    await _fsRepository.SaveLocalAttachment(byteArray, attachment.AttachmentFileName, _currentDocument.Id, attachment.Id);
                                }
                            }
                        }

                        // From here on the attachments command reads the locally stored
                        // attachments instead of the online flyout.
                        _documentCache.IsOnline = false;

                        Titlebar?.SetSubTitle(Translator.Translate("38728", "Downloaded") + ": " + DateHelper.DateTimeFromDate(DateTime.Now) + " ");
                        // Tells subscribers to "DocumentAdded" that a document was stored locally.
                        MessagingCenter.Instance.Send<BaseViewModel>(this, "DocumentAdded");

                        DownloadLabel = Translator.Translate("42510", "Download again");
                        DownloadColor = (Color)Application.Current.Resources["SecundaryAccentColor"];
                        IsDownloading = false;
                        DownloadIcon = SvgIconLoader.GetStream(GetType(), FieldServiceIcons.CircleOK);

                        await Utilities.ShowMessage(Translator.Translate("36889", "Download completed"));
                    }
                }
            }
            else if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                await Utilities.ShowMessage(Translator.Translate("42072", "You don't have an internet connection."));
            }
        }

        private ICommand _infoCommand;

        public ICommand InfoCommand
        {
            get => _infoCommand;
            set
            {
                if (Equals(_infoCommand, value)) return;
                _infoCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _attachmentsCommand;

        public ICommand AttachmentsCommand
        {
            get => _attachmentsCommand;
            set
            {
                if (Equals(_attachmentsCommand, value)) return;
                _attachmentsCommand = value;
                OnPropertyChanged();
            }
        }

        private bool _attachmentsButtonVisible;

        public bool AttachmentsButtonVisible
        {
            get => _attachmentsButtonVisible;
            private set
            {
                if (_attachmentsButtonVisible == value) return;
                _attachmentsButtonVisible = value;
                OnPropertyChanged();
            }
        }

        private RoundButtonViewModel _attachmentsButton;

        public RoundButtonViewModel AttachmentsButton
        {
            get => _attachmentsButton;
            private set
            {
                if (Equals(_attachmentsButton, value)) return;
                _attachmentsButton = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Does nothing when no document has been loaded.
        /// </summary>
        private void HandleInfoCommand(object obj)
        {
            if (_currentDocument != null)
            {
                _navigationService.ShowFlyout<IDocumentInfoViewModel>(_currentDocument);
            }
        }

        /// <summary>
        /// The same IsOnline flag that OnInitialized and HandleDownload use decides which
        /// attachments flyout opens.
        /// </summary>
        private async void HandleOfflineAttachmentsTapped()
        {
            if (_documentCache.IsOnline)
            {
                await _navigationService.ShowFlyout<IDocumentAttachmentsViewModel>(_currentDocument.Id);
            }
            else
            {
                // The resolved view model is cast to the concrete type. If the cast gives null, no
                // flyout is shown.
                FSDocumentAttachmentsViewModel attachmentsViewModel = IoC.Container.Resolve<IFSDocumentAttachmentsViewModel>() as FSDocumentAttachmentsViewModel;

                if (attachmentsViewModel != null)
                {
                    // The list is reset to empty before the offline rows are passed to the flyout
                    // as its parameter.
                    attachmentsViewModel.AttachmentsList = new ObservableCollection<TorveDor.Document.Controls.CellModels.AttachmentListCellModel>();
                    IEnumerable<Calvetro.FieldService.DataModels.Database.DBDocumentAttachment> list = await _fsRepository.GetOfflineAttachments(_currentDocument.Id);

                    await _navigationService.ShowFlyout<IFSDocumentAttachmentsViewModel>(attachmentsViewModel, list);
                }
            }
        }
    }
}
