/*
 * Shows one account's addresses in a popup aligned to the bottom of the screen, with one cell
 * model per address. Parameter must hold the account before OnInitialized runs, because GetData
 * reads it only then. A null account, a null address list or an empty list all give an empty
 * collection rather than null.
 */
using CyveTix.App.Models;
using System.Collections.ObjectModel;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Account.Cells.CellModels;
using TorveDor.Account.Accounts;
using CyveTix.App.Helpers;
using System.Linq;
using TorveDor.Account.Constants;
using TorveDor.Account.Models;
using Xamarin.Forms;

namespace TorveDor.Account.ViewModels
{
    public class AddressListViewModel : BasePopupViewModel, IAddressListViewModel
    {
        public AddressListViewModel()
        {
            AnalyticsScreenName = "AccountAddressList";
            SetTitle(Translator.Translate("1670", "Addresses"));
            VerticalContentAlignment = LayoutOptions.End;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            GetData();
        }

        /// <summary>
        /// Assigns a new collection on each call, so the bound view is notified even when nothing
        /// is added.
        /// </summary>
        private void GetData()
        {
            Addresses = new ObservableCollection<AddressListCellModel>();

            if (Parameter != null && Parameter.Addresses != null && Parameter.Addresses.Any())
            {
                foreach (var address in Parameter.Addresses)
                {
                    Addresses.Add(new AddressListCellModel(address));
                }
            }
        }

        #region Bindables

        private Accounts.Account _parameter;

        public Accounts.Account Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<AddressListCellModel> _addresses;

        public ObservableCollection<AddressListCellModel> Addresses
        {
            get => _addresses;
            set
            {
                if (Equals(_addresses, value))
                {
                    return;
                }

                _addresses = value;
                OnPropertyChanged();
            }
        }

        #endregion Bindables
    }
}
