/*
 * Holds the caption, the name and an optional image for one actor row. The constructor sets the
 * text at once and starts an image load that sets Image later through change notification.
 */
using System;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Document.Controls.CellViews;
using Xamarin.Forms;

namespace TorveDor.Document.Controls.CellModels
{
    public class DocumentActorCellModel : BaseCellModel<DocumentActorCell>
    {
        public DocumentActorCellModel(string caption, string name, string entityType, object imageId)
        {
            Caption = caption;
            Name = name;
            LoadImage(entityType, imageId);
        }

        /// <summary>
        /// async void lets the constructor start the load without waiting for it, so Image stays
        /// null until the load completes.
        /// </summary>
        private async void LoadImage(string entityType, object imageId)
        {
            // The load runs only when entityType is exactly "Resource" (case-sensitive; a null
            // value gives false) and imageId is a boxed int. A long id or "resource" leaves Image
            // unset.
            if ("Resource".Equals(entityType) && imageId is int resourceId)
            {
                Image = await ImageLoader.LoadEmployeeImageAsync(resourceId);
            }
        }

        private string _caption;
        public string Caption
        {
            get => _caption;
            set => SetAndRaisePropertyChanged(ref _caption, value, StringComparison.Ordinal);
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => SetAndRaisePropertyChanged(ref _name, value, StringComparison.Ordinal);
        }

        private ImageSource _image;
        public ImageSource Image
        {
            get => _image;
            set => SetAndRaisePropertyChanged(ref _image, value);
        }
    }
}
