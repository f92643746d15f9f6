/*
 * View model for a full-size item card. On initialization it loads the item whose code is in
 * Parameter, copies its fields into bindable properties, loads its image and builds the card. It
 * also records that the item was opened. For the monitors it supplies parameters built from the
 * same code, and on tablets it shows a tapped monitor's content inline in CardDetails. Both the
 * load and the opened record read Parameter, so Parameter needs a value before initialization.
 */
using System;
using System.IO;
using DryIoc;
using CyveTix.App;
using System.Collections.Generic;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels;
using TorveDor.Item.Models;
using TorveDor.Item.Repositories;
using Xamarin.Forms;

namespace TorveDor.Item.ViewModels
{
    public class ItemCardFullViewModel : BaseCardViewModel, IItemCardFullViewModel
    {
        public string Item;
        private IItemRepository _repository;

        public ItemCardFullViewModel(IItemRepository itemRepository, INavigationService navigationService, IApplicationInfo applicationInfo)
            : base(navigationService, applicationInfo)
        {
            _repository = itemRepository;
            // Sets the navigation service field that HandleMonitorTapCommandForTablet uses to
            // build inline content.
            _navigationService = navigationService;
        }

        /// <summary>
        /// GetData is started before base.OnInitialized and is not awaited, so the item load
        /// overlaps base initialization and the opened record. If Parameter is null, the ToString
        /// call throws, and the message is shown to the user.
        /// </summary>
        protected override async void OnInitialized()
        {
            GetData();
            
            base.OnInitialized();
            try
            {
                _repository.RegisterItemOpened(Parameter.ToString());
            }
            catch (Exception ex)
            {
                await Utilities.ShowMessage(ex.Message);
            }
        }

        private string _itemCode;
        public string ItemCode
        {
            get { return _itemCode; }
            set
            {
                // Ordinal comparison means that only an exact character change raises a
                // notification.
                if (string.Equals(_itemCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _itemCode = value;
                OnPropertyChanged(nameof(ItemCode));
            }
        }

        private string _itemDescription;
        public string ItemDescription
        {
            get { return _itemDescription; }
            set
            {
                if (string.Equals(_itemDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _itemDescription = value;
                OnPropertyChanged(nameof(ItemDescription));
            }
        }
        
        private string _itemOwner;
        public string ItemOwner
        {
            get { return _itemOwner; }
            set
            {
                if (string.Equals(_itemOwner, value, StringComparison.Ordinal))
                {
                    return;
                }

                _itemOwner = value;
                OnPropertyChanged(nameof(ItemOwner));
            }
        }

        private string _itemPrice;
        public string ItemPrice
        {
            get { return _itemPrice; }
            set
            {
                if (string.Equals(_itemPrice, value, StringComparison.Ordinal))
                {
                    return;
                }

                _itemPrice = value;
                OnPropertyChanged(nameof(ItemPrice));
            }
        }

        private string _note;
        public string Note
        {
            get { return _note; }
            set
            {
                if (string.Equals(_note, value, StringComparison.Ordinal))
                {
                    return;
                }

                _note = value;
                OnPropertyChanged(nameof(Note));
            }
        }

        /// <summary>
        /// Computed on each read, so it reflects the current translation.
        /// </summary>
        public string NotesLabel
        {
            get
            {
                return Translator.Translate("228", "Remarks");
            }
        }

        public string TextDescriptionLabel
        {
            get
            {
                return Translator.Translate("8893", "Text");
            }
        }

        private string _textDescription;
        public string TextDescription
        {
            get { return _textDescription; }
            set
            {
                if (string.Equals(_textDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _textDescription = value;
                OnPropertyChanged(nameof(TextDescription));
            }
        }

        private string _parameter;
        public string Parameter
        {
            get { return _parameter; }
            set
            {
                if (string.Equals(_parameter, value, StringComparison.Ordinal))
                {
                    return;
                }

                _parameter = value;
                OnPropertyChanged(nameof(Parameter));
            }
        }
        
        private ImageSource _itemImage;
        public ImageSource ItemImage
        {
            get { return _itemImage; }
            set
            {
                if (Equals(_itemImage, value))
                {
                    return;
                }

                _itemImage = value;
                OnPropertyChanged(nameof(ItemImage));
            }
        }

        private ContentView _cardDetails;
        public ContentView CardDetails
        {
            get { return _cardDetails; }
            set
            {
                if (Equals(_cardDetails, value))
                {
                    return;
                }

                _cardDetails = value;
                OnPropertyChanged(nameof(CardDetails));
            }
        }

        /// <summary>
        /// On tablets a monitor tap fills CardDetails with the content for the item's view model
        /// type, in place of navigation.
        /// </summary>
        protected override void HandleMonitorTapCommandForTablet(MonitorItem item)
        {
            CardDetails = _navigationService.GetNavigationContent(item.ViewModelType, _page, item);
        }

        /// <summary>
        /// Example: identifier "Document" yields {ItemCode: Parameter}, and "Request" yields
        /// {EntityName: "Item", EntityValue: Parameter}. A null or any other identifier yields an
        /// empty dictionary.
        /// </summary>
        protected override Dictionary<string, object> GetParametersForMonitor(MonitorItem item)
        {
            var parameters = new Dictionary<string, object>();

            if (item.Identifier != null)
            {
                if (item.Identifier.Equals("Document"))
                {
                    parameters.Add(MonitorParameters.ItemCode, Parameter);
                }
                else if(item.Identifier.Equals("Request"))
                {
                    parameters.Add(MonitorParameters.EntityName, "Item");
                    parameters.Add(MonitorParameters.EntityValue, Parameter);
                }
            }

            return parameters;
        }

        /// <summary>
        /// Failures are only sent to analytics, not shown to the user. BuildCard(true) and the
        /// IsLoading reset run even when the item is null or the load threw.
        /// </summary>
        private async void GetData()
        {
            IsLoading = true;
            try
            {
                var item = await _repository.GetItemByCode(Parameter);

                if (item != null)
                {
                    ItemCode = item.ItemCode;
                    ItemDescription = item.Description;
                    Note = item.Note;
                    TextDescription = item.TextDescription;
                    // Example: currency "EUR" and price 12.5 give "EUR 12.50" where the current
                    // culture uses two decimal digits, since "F" follows the culture's digit
                    // count.
                    ItemPrice = item.SalesCurrency + " " + item.SalesPrice.ToString("F");
                    ItemOwner = item.OwnerPersonName;
                    // The image engine is resolved from the container on each load and keyed by
                    // the item code. Null bytes leave ItemImage null. Otherwise the factory wraps
                    // the same byte array in a new MemoryStream each time the source is read.
                    var image = await IoC.Container.Resolve<IImageEngine>().LoadItemImageAsync(ItemCode);
                    ItemImage = image == null ? null : ImageSource.FromStream(() => new MemoryStream(image));
                }
            }
            catch (Exception ex)
            {
                Analytics.SendException(ex, "IItemCardFullViewModel", "GetData");
            }
            BuildCard(true);
            IsLoading = false;
        }
    }
}
