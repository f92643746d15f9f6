/*
 * Popup card for one item. After base initialization it loads the item whose code is in Parameter,
 * fills the code, description and note, then loads the item image. Unlike the full card, it
 * records no opened event, builds no card, and reports failures through the shared exception
 * handler.
 */
using System;
using System.IO;
using DryIoc;
using CyveTix.App;
using CyveTix.Synergy.Interfaces;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Synergy.Helpers;
using TorveDor.Item.Repositories;
using Xamarin.Forms;

namespace TorveDor.Item.ViewModels
{
    public class ItemCardViewModel : BasePopupViewModel, IItemCardViewModel
    {
        private IItemRepository _repository;

        public ItemCardViewModel(IItemRepository itemRepository)
        {
            _repository = itemRepository;
            AnalyticsScreenName = "ItemCard";
        }

        /// <summary>
        /// Base initialization runs first. GetData then starts without being awaited, so Parameter
        /// needs a value before this point.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            GetData();
        }

        private string _itemCode;
        public string ItemCode
        {
            get { return _itemCode; }
            set
            {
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

        public string NotesLabel
        {
            get
            {
                return Translator.Translate("19582", "Notes");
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

        /// <summary>
        /// A null item leaves every field unchanged. IsLoading is reset after both success and a
        /// handled exception.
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
                    var image = await IoC.Container.Resolve<IImageEngine>().LoadItemImageAsync(ItemCode);
                    // Null image bytes leave no image, and otherwise each read of the source gets
                    // a fresh stream over the loaded bytes.
                    ItemImage = image == null ? null : ImageSource.FromStream(() => new MemoryStream(image));
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex, null, "GetData");
            }

            IsLoading = false;
        }
    }
}
