/*
 * Presents one inventory item as a list cell, with its item code as the label and its description
 * as the sub-label. The image starts as the default photo, and a load of the real image begins
 * when the cell appears. That load runs on a background task through the image engine resolved
 * from the container. A non-null result is cached in _loadedImage and applied on the main thread.
 * Later appearances reuse the cached image instead of loading again.
 */
using System;
using System.IO;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Interfaces;
using System.Threading.Tasks;
using CyveTix.App.Controls;
using CyveTix.Synergy.Helpers;
using TorveDor.Item.Controls.CellViews;
using TorveDor.Item.Models;
using Xamarin.Forms;

namespace TorveDor.Item.Controls.CellModels
{
    public class ItemListCellModel : BaseCellModel<ItemListCell>
    {
        private readonly InventoryItem _itemListItem;
        private readonly ImageSource _defaultImage;
        /// <summary>
        /// Set only when a load returns bytes. A null result leaves it null, so the default image
        /// stays and the next appearance tries again.
        /// </summary>
        private ImageSource _loadedImage;

        public ItemListCellModel(InventoryItem itemListItem)
        {
            _itemListItem     = itemListItem;
            ItemCode = itemListItem.ItemCode;
            SubLabel = itemListItem.Description;

            _defaultImage = ImageLoader.DefaultPhotoImage();
        }

        public string AnalyticsRoleDescription { get; set; }

        public string ItemCode { get; set; }

        public string SubLabel { get; set; }

        public ImageSource ItemImage { get; set; }

        private void LoadImage(InventoryItem item)
        {
            Task.Run(async () =>
            {
                var image = await IoC.Container.Resolve<IImageEngine>().LoadItemImageAsync(item.ItemCode);
                // The factory makes a new MemoryStream over the same bytes each time it is called,
                // so the source can be read more than once.
                var imageSource = image == null ? null : ImageSource.FromStream(() => new MemoryStream(image));
                if (imageSource != null)
                {
                    _loadedImage = imageSource;
                    // The load runs off the UI thread, so the bound property is assigned through
                    // BeginInvokeOnMainThread.
                    Device.BeginInvokeOnMainThread(() => { ItemImage = _loadedImage; });
                }
            }).ConfigureAwait(false);
        }

        public override void OnCellAppearing()
        {
            base.OnCellAppearing();

            if (_loadedImage != null)
            {
                ItemImage = _loadedImage;
                return;
            }

            // Shows the placeholder while the load is in progress.
            ItemImage = _defaultImage;

            LoadImage(_itemListItem);
        }
    }
}
