/*
 * Shows a popup list of the solutions for one problem code and reports the tapped one to its
 * caller. OnInitialized loads the list from the master data repository using Parameter, which must
 * be set before that; changing Parameter later does not reload. A tap raises SolutionSelected with
 * the cell's item and then closes the popup.
 */
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Translator = CyveTix.App.Helpers.Translator;

namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// Popup that lists the solutions for the problem passed in Parameter and raises
    /// SolutionSelected with the one tapped.
    /// </summary>
    public class SolutionBrowserViewModel : BasePopupViewModel, ISolutionBrowserViewModel
    {
        #region Private Fields

        private IMasterDataRepository _repository;

        /// <summary>
        /// Problem code used for the lookup. The setter compares ordinally, so a difference in case
        /// counts as a change.
        /// </summary>
        private string _parameter;

        private bool _isProgressVisible;

        private ObservableCollection<SolutionBrowserCellModel> _solutions;

        #endregion Private Fields

        #region Public Constructors

        public SolutionBrowserViewModel(IMasterDataRepository repository)
        {
            this.AnalyticsScreenName = "SolutionBrowser";

            this._repository = repository;

            SetTitle(Translator.Translate("14317", "Solutions"));

            this.TapCommand = new Command<SolutionBrowserCellModel>(this.HandleTapCommand);
            // The collection is created once and later filled in place by GetData, so the bound
            // view keeps the same instance and sees the Clear and Add notifications.
            this.Solutions = new ObservableCollection<SolutionBrowserCellModel>();
        }

        #endregion Public Constructors

        #region Public Events

        /// <summary>
        /// Raised from HandleTapCommand with the tapped cell's BrowserItem, and with this view
        /// model as the sender.
        /// </summary>
        public event EventHandler<Calvetro.FieldService.Models.Solution> SolutionSelected;

        #endregion Public Events

        #region Public Properties

        public string Parameter
        {
            get { return this._parameter; }
            set
            {
                if (string.Equals(this._parameter, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._parameter = value;
                this.RaisePropertyChanged(nameof(Parameter));
            }
        }

        /// <summary>
        /// Separate from IsLoading: this flag is true only while GetData is querying the
        /// repository.
        /// </summary>
        public bool IsProgressVisible
        {
            get { return this._isProgressVisible; }
            set
            {
                if (this._isProgressVisible == value)
                {
                    return;
                }
                this._isProgressVisible = value;
                this.RaisePropertyChanged(nameof(IsProgressVisible));
            }
        }

        public ObservableCollection<SolutionBrowserCellModel> Solutions
        {
            get { return this._solutions; }
            set
            {
                if (object.Equals(this._solutions, value))
                {
                    return;
                }
                this._solutions = value;
                this.RaisePropertyChanged(nameof(Solutions));
            }
        }

        #endregion Public Properties

        #region Protected Methods

        protected override void OnInitialized()
        {
            base.OnInitialized();
            this.GetData();
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// OnInitialized starts this method without awaiting it, so the first await returns control
        /// to the caller.
        /// </summary>
        private async void GetData()
        {
            // With no problem code set, nothing is loaded and the progress indicator is never
            // shown.
            if (string.IsNullOrEmpty(this.Parameter))
            {
                return;
            }
            this.IsProgressVisible = true;

            var result = await this._repository.GetSolutions(this.Parameter);

            // The no-data check runs before the result type is looked at, so it also runs when the
            // result has an error.
            this.CheckNoDataFound(result.Data.Count(), false);
            // Only Ok and WithError are handled. Any other result type neither changes the rows
            // nor reports an error.
            if (result.Type == RepositoryResultType.Ok)
            {
                // The list is replaced only on success. With an error, the rows already shown are
                // kept.
                this.Solutions.Clear();
                // Adds one cell per item, in the order the repository returns them.
                foreach (var item in result.Data)
                {
                    var cellModel = new SolutionBrowserCellModel(item);
                    this.Solutions.Add(cellModel);
                }
            }
            else if (result.Type == RepositoryResultType.WithError)
            {
                await CyveTix.App.Helpers.Utilities.HandleException(result.Exception);
            }


            // Reached on Ok and on error alike, so both the loading and progress indicators are
            // cleared in either case.
            this.IsLoading = false;
            this.IsProgressVisible = false;
        }

        #endregion Private Methods

        #region Public Properties

        public ICommand TapCommand { get; }

        private void HandleTapCommand(SolutionBrowserCellModel selectedItem)
        {
            // AnalyticsScreenName was set to SolutionBrowser in the constructor.
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

            // Subscribers are notified before the popup closes, while this instance is still live.
            this.SolutionSelected?.Invoke(this, selectedItem.BrowserItem);

            // Close(true) runs only after all SolutionSelected handlers have returned, because
            // invoking the event is synchronous.
            Close(true);
        }
        #endregion Public Properties
    }
}
