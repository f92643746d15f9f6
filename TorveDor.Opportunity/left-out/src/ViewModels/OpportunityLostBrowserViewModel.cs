/*
 * Shows a popup list of either lost reasons or competitors and reports the row the user taps. A
 * caller creates it and calls one Init method, which sets CurrentType and the title and fills
 * Rows. The caller then subscribes to SelectionChanged, which carries the row's code as key and
 * its description as value. CurrentType tells the subscriber which list the selection belongs to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using TorveDor.Opportunity.Models;
using Xamarin.Forms;

namespace TorveDor.Opportunity.ViewModels
{
    public class OpportunityLostBrowserViewModel : BasePopupViewModel, IOpportunityLostBrowserViewModel
    {
        private BrowserType _currentType;
        private ObservableCollection<SingleLineBrowserCellModel> _rows;

        public event EventHandler<KeyValuePair<string, string>> SelectionChanged;

        /// <summary>
        /// Subscribers read this through CurrentType to send a selection to the matching field.
        /// </summary>
        public enum BrowserType
        {
            Reasons,
            Competitors
        }
      
        public BrowserType CurrentType { get => _currentType; set { if (_currentType == value) return; _currentType = value; OnPropertyChanged(); } }
        public ObservableCollection<SingleLineBrowserCellModel> Rows { get => _rows; set { if (Equals(_rows, value)) return; _rows = value; OnPropertyChanged(); } }
        
        public ICommand ItemTappedCommand { get; }

        private void HandleItemTappedCommand(SingleLineBrowserCellModel cell)
        {
            SelectionChanged?.Invoke(this, new KeyValuePair<string, string>(cell.BrowserCode, cell.BrowserDescription));
        }

        public OpportunityLostBrowserViewModel()
        {
            Rows = new ObservableCollection<SingleLineBrowserCellModel>();

            ItemTappedCommand = new Command<SingleLineBrowserCellModel>(HandleItemTappedCommand);
        }

        public void InitReasons(List<ReasonLostListItem> data)
        {
            CurrentType = BrowserType.Reasons;
            SetTitle(Translator.Translate("34678", "Reason"));

            // Rows is not cleared first, so each Init call appends to the rows already there; a
            // null list throws here.
            foreach (var item in data)
            {
                Rows.Add(new SingleLineBrowserCellModel(item.Code, item.Description));
            }

            // do not allow to go to next page because browsers return all results in 1 go
            CheckNoDataFound(Rows.Count, false);
        }

        public void InitCompetitors(List<CompetitorListItem> data)
        {
            CurrentType = BrowserType.Competitors;
            SetTitle(Translator.Translate("34822", "Lost to Competitor"));

            foreach (var item in data)
            {
                // The competitor's AccountId, turned into a string, is the row code that comes
                // back as the selection key.
                Rows.Add(new SingleLineBrowserCellModel(item.AccountId.ToString(), item.AccountName));
            }

            // do not allow to go to next page because browsers return all results in 1 go
            CheckNoDataFound(Rows.Count, false);
        }
    }
}
