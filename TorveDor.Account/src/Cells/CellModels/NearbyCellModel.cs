/*
 * Prepares the text of one nearby account row from a NearbyAccount and routes taps outward through
 * two settable callbacks. The selection state is held here, changed only through SetSelected, and
 * announced to the view.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Account.Cells.CellViews;
using TorveDor.Account.Constants;
using TorveDor.Account.Models;
using Xamarin.Forms;

namespace TorveDor.Account.Cells.CellModels
{
    /// <summary>
    /// Row of the nearby list. Index is the number of the account's pin on the map, as text;
    /// tapping the row hands the cell to CellTapped, the account button hands the account id to
    /// NavigateTapped.
    /// </summary>
    public class NearbyCellModel : BaseCellModel<NearbyCellView>
    {
        private bool _isSelected;

        public NearbyCellModel(NearbyAccount account)
        {
            Account = account;
            Index = account.Index.ToString();
            AccountName = account.FullName;
            // Distance is rounded to one decimal, e.g. 3.46 gives "3.5 km". The city is appended
            // after a dash only when it is present.
            SubTitle = string.IsNullOrWhiteSpace(account.City) ? $"{Math.Round(account.Distance, 1)} km" : $"{Math.Round(account.Distance, 1)} km - {account.City}";
            // Both callbacks are read when the command runs, so they can be assigned after
            // construction. A callback that was never assigned makes its tap do nothing.
            TapCommand = new Command(() => CellTapped?.Invoke(this));
            NavigateToAccountCommand = new Command(() => NavigateTapped?.Invoke(Account.AccountId));
        }

        public NearbyAccount Account { get; }
        public string Index { get; }
        public string AccountName { get; }
        public string SubTitle { get; }

        public Stream AccountIcon => SvgIconLoader.GetStream(GetType(), AccountIcons.Account);

        public Action<NearbyCellModel> CellTapped { get; set; }
        public Action<string> NavigateTapped { get; set; }

        public ICommand TapCommand { get; }
        public ICommand NavigateToAccountCommand { get; }

        public bool IsSelected
        {
            get => _isSelected;
            private set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        /// <summary>
        /// The only way to change IsSelected, since its setter is private.
        /// </summary>
        public void SetSelected(bool selected)
        {
            IsSelected = selected;
        }
    }
}
