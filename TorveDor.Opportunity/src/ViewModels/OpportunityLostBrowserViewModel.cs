/*
 * Popup list of either lost reasons or competitors that reports the tapped row to its subscriber.
 * A caller creates it, calls InitReasons or InitCompetitors, which set CurrentType and the title
 * and fill Rows, and then subscribes to SelectionChanged. The event carries the row's code as key
 * and its description as value, and CurrentType tells the subscriber which list it came from.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Opportunity.Models;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace TorveDor.Opportunity.ViewModels
{
    public class OpportunityLostBrowserViewModel : BasePopupViewModel, IOpportunityLostBrowserViewModel
    {
        private BrowserType _currentType;
        private ObservableCollection<SingleLineBrowserCellModel> rows;

        public OpportunityLostBrowserViewModel()
        {
            Rows = new ObservableCollection<SingleLineBrowserCellModel>();

            ItemTappedCommand = new Command<SingleLineBrowserCellModel>(HandleItemTappedCommand);
        }

        public BrowserType CurrentType
        {
            get
            {
                return _currentType;
            }
            set
            {
                if (_currentType == value)
                {
                    return;
                }
                _currentType = value;
                OnPropertyChanged();
            }
        }

        public event EventHandler<KeyValuePair<string, string>> SelectionChanged;

        public ObservableCollection<SingleLineBrowserCellModel> Rows
        {
            get
            {
                return rows;
            }
            set
            {
                // Compares through the Rows getter, which returns the same field.
                if (Equals(Rows, value))
                {
                    return;
                }
                rows = value;
                OnPropertyChanged();
            }
        }

        public ICommand ItemTappedCommand { get; }

        private void HandleItemTappedCommand(SingleLineBrowserCellModel cell)
        {
            // Key is the row code and Value the text the caller shows in its field.
            SelectionChanged?.Invoke(this, new KeyValuePair<string, string>(cell.BrowserCode, cell.BrowserDescription));
        }

        public void InitReasons(List<ReasonLostListItem> data)
        {
            CurrentType = BrowserType.Reasons;

            SetTitle(Translator.Translate("34678", "Reason"));

            // Rows is not cleared first, so a second Init call appends to the rows already shown;
            // a null list throws here.
            foreach (var item in data)
            {
                Rows.Add(new SingleLineBrowserCellModel(item.Code, item.Description));
            }

            // Passes the row count, zero for an empty list, to the base class's no-data check.
            CheckNoDataFound(Rows.Count);
        }

        public void InitCompetitors(List<CompetitorListItem> data)
        {
            CurrentType = BrowserType.Competitors;

            SetTitle(Translator.Translate("34822", "Lost to Competitor"));

            foreach (CompetitorListItem competitor in data)
            {
                // The competitor's AccountId as a string becomes the row code and so the selection
                // key.
                Rows.Add(new SingleLineBrowserCellModel(competitor.AccountId.ToString(), competitor.AccountName));
            }

            CheckNoDataFound(Rows.Count);
        }

        public enum BrowserType
        {
            Reasons, Competitors,
        }
    }
}
