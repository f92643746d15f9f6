/*
 * Popup list that lets the user pick one entry from either the lost reasons or the competitors,
 * each row holding a code and a description. A caller creates it, calls one of the Init methods to
 * fill the rows and set CurrentType, and subscribes to SelectionChanged. Tapping a row raises that
 * event with the row's code as key and its description as value. CurrentType lets the subscriber
 * tell which kind of list the selection came from.
 */
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.Controls.CellModels;
using Calvetro.Synergy.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Calvetro.Synergy.ViewModels
{
    public class OpportunityLostBrowserViewModel : BasePopupViewModel, IOpportunityLostBrowserViewModel
    {
        public enum BrowserType
        {
            Reasons,
            Competitors
        }
        private BrowserType _currentType;
        private ObservableCollection<SingleLineBrowserCellModel> _rows;

        public event EventHandler<KeyValuePair<string, string>> SelectionChanged;

        public BrowserType CurrentType
        {
            get { return _currentType; }
            set
            {
                if (_currentType == value) return;
                _currentType = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<SingleLineBrowserCellModel> Rows
        {
            get { return _rows; }
            set
            {
                if (Equals(Rows, value)) return;
                _rows = value;
                OnPropertyChanged();
            }
        }
        #region Constructor
        public OpportunityLostBrowserViewModel()
        {
            Rows = new ObservableCollection<SingleLineBrowserCellModel>();
            ItemTappedCommand = new Command<SingleLineBrowserCellModel>(HandleItemTappedCommand);
        }
        #endregion

        #region Commands
        public ICommand ItemTappedCommand { get; }

        private void HandleItemTappedCommand(SingleLineBrowserCellModel cell)
        {
            // The sender is this instance, so the handler can read CurrentType; with no subscriber
            // the tap does nothing.
            SelectionChanged?.Invoke(this, new KeyValuePair<string, string>(cell.BrowserCode, cell.BrowserDescription));
        }
        #endregion

        #region Methods
        public void InitReasons(System.Collections.Generic.List<ReasonLostListItem> data)
        {

            CurrentType = BrowserType.Reasons;
            SetTitle(Core.App.Helpers.Translator.Translate("34678", "Reason"));
            // Rows is not cleared, so each Init call adds to any rows already present. An empty
            // list leaves Rows empty and passes zero to CheckNoDataFound.
            foreach (var item in data)
            {
                Rows.Add(new SingleLineBrowserCellModel(item.Code, item.Description));
            }

            CheckNoDataFound(Rows.Count);
        }

        public void InitCompetitors(System.Collections.Generic.List<CompetitorListItem> data)
        {

            CurrentType = BrowserType.Competitors;
            SetTitle(Core.App.Helpers.Translator.Translate("34822", "Lost to Competitor"));
            foreach (var item in data)
            {
                // The account id, as a string, serves as the competitor's code.
                Rows.Add(new SingleLineBrowserCellModel(item.AccountId.ToString(), item.AccountName));
            }

            CheckNoDataFound(Rows.Count);
        }
        #endregion
    }
}
