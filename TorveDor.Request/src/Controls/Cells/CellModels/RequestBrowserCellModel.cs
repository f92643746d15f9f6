/*
 * Backs a request-property cell whose value is picked from a browser popup. The constructor
 * enables the cell only when the property has rights and is not read-only. It then fills the
 * caption and description through Refresh and builds the tap and clear commands. Tapping,
 * DoPrefetch and ResetSearch all share one lazily created RequestBrowserViewModel, which the tap
 * shows as a popup. Clearing empties the property and raises OnValueCleared with a null row.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Helpers;
using TorveDor.Request.Controls.Cells.CellViews;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using Xamarin.Forms;

namespace TorveDor.Request.Controls.Cells.CellModels
{
    public class RequestBrowserCellModel : BaseRequestCellModel<RequestBrowserCell>
    {
        public EventHandler OnValueCleared;
        private IRequestRepository _repository;
        private RequestBrowserViewModel _requestBrowser;
        private INavigationService _navigationService;
        private TorveDor.Request.Models.Request _currentRequest;

        public RequestBrowserCellModel(IRequestProperty requestProperty, TorveDor.Request.Models.Request currentRequest, IRequestRepository requestRepository, INavigationService navigationService) : base(requestProperty)
        {
            _navigationService = navigationService;
            _repository = requestRepository;

            _currentRequest = currentRequest;
            // IsEnabled has to be set before Refresh runs, because Refresh uses it to compute
            // IsClearVisible.
            IsEnabled = !requestProperty.HasNoRights && !requestProperty.IsReadOnly;
            Refresh();
            BrowserTappedCommand = new Command(HandleBrowserTapped);
            ClearCommand = new Command(HandleClearCommand);
       }


        public ICommand ClearCommand { get; }

        void HandleClearCommand()
        {
            RequestProperty.Clear();
            BrowseDescription = string.Empty;
            // Subscribers receive a BrowserEventArgs whose Row is null, after both the property
            // and the shown description have been emptied.
            OnValueCleared?.Invoke(this, new BrowserEventArgs() {Row = null});
        }


        private ICommand _cmd;
        public ICommand BrowserTappedCommand
        {
            get { return _cmd; }
            set
            {
                if (Equals(_cmd, value))
                {
                    return;
                }
                _cmd = value;
                RaisePropertyChanged();
            }
        }


        private bool _tapped = false;
        public void HandleBrowserTapped()
        {
            // The _tapped flag ignores a tap that arrives while ShowPopUp is still running, and it
            // is reset as soon as ShowPopUp returns.
            if (_tapped) return; _tapped = true;
            var browserViewModel = GetBrowser();
            _navigationService.ShowPopUp<IRequestBrowserViewModel>(browserViewModel, RequestProperty);
            _tapped = false;
        }

        /// <summary>
        /// The view model is built only on the first call, where its OnValueChanged handler and
        /// current request are wired. Every later call returns that same instance, so search state
        /// and the value callback persist across taps.
        /// </summary>
        protected RequestBrowserViewModel GetBrowser()
        {
            if (_requestBrowser == null)
            {
                _requestBrowser = new RequestBrowserViewModel(_repository, RequestProperty);
                _requestBrowser.OnValueChanged = OnValueChanged;
                _requestBrowser.CurrentRequest =_currentRequest;
            }

            return _requestBrowser;
        }

        public Stream BackSpaceIcon => SvgIconLoader.GetStream(CoreIcons.BackSpace);

        public Stream BrowseIcon => SvgIconLoader.GetStream(CoreIcons.CalvetroBrowser);


       private  string _browseDescription;
        public string BrowseDescription

        {
            get { return _browseDescription; }
            set
            {
                // The comparison is ordinal, so setting an identical string raises no
                // PropertyChanged.
                if (String.Equals(_browseDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                _browseDescription = value;
                RaisePropertyChanged();
            }
        }

        private bool _isClearVisible;

        public bool IsClearVisible
        {
            get { return _isClearVisible; }
            set
            {
                if (_isClearVisible == value) return;
                _isClearVisible = value;
                RaisePropertyChanged();
            }
        }


        public virtual async void DoPrefetch()
        {
            var browserViewModel =  GetBrowser();
            var parsed = await browserViewModel.Prefetch();
            // The first entry is applied automatically only when Prefetch returns 1. For any other
            // result, the user must pick a value.
            if (parsed == 1)
            {
                var autoOp = browserViewModel.BrowserList.FirstOrDefault();
                if (autoOp != null)
                    browserViewModel.SetBrowserValue(autoOp);
            }
        }

        public void ResetSearch()
        {
            GetBrowser().ResetSearch();
        }

        public override void Refresh()
        {
            Caption = RequestProperty.Caption;
            if (!string.IsNullOrWhiteSpace(RequestProperty.BrowserDisplayDescription))
            {
                // Only the trimmed text before the first em dash is shown, so "Alpha — 12"
                // displays "Alpha". Text without a dash is shown whole, trimmed.
                string[] s = RequestProperty.BrowserDisplayDescription.Split('—');
                BrowseDescription = s[0].Trim();
            }
            else BrowseDescription = string.Empty;

            // The clear button appears only on an editable, non-mandatory cell.
            IsClearVisible = IsEnabled && !IsMandatory;
        }
    }
}
