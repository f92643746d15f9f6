using System;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Helpers;
using TorveDor.Request.Controls.Cells.CellViews;
using TorveDor.Request.Models;
using Xamarin.Forms;

namespace TorveDor.Request.Controls.Cells.CellModels
{
    /// <summary>
    /// Cell model for one person on a request, with name, photo and whether their details can be
    /// opened.
    /// </summary>
    public class ActorCellModel : BaseCellModel<ActorCell>
    {
        #region Default Properties

        /// <summary>
        /// Identifier of the employee
        /// </summary>
        private int _id;

        /// <summary>
        /// Name of the employee
        /// </summary>
        private string _name;

        /// <summary>
        /// Employee image source
        /// </summary>
        private ImageSource imgSource;

        /// <summary>
        /// Create the Actor cell with <see cref="Actor"/>
        /// </summary>
        /// <param name="actor">The ativity actor</param>
        public ActorCellModel(Actor actor)
        {
            // Falls back to the caption when the actor has no name, whether it is null or empty.
            Name = !string.IsNullOrEmpty(actor.Name) ? actor.Name : actor.Caption;
            Id = actor.PersonId;
            // Details open only for a positive person id and when navigation to "Resource" is
            // allowed.
            IsEnabled = Id > 0 && NavigationService.CanNavigateToEntity("Resource");
        }

        /// <summary>
        /// Create an empty Actor cell with just a caption
        /// </summary>
        /// <param name="caption">The name of the employee</param>
        public ActorCellModel(string caption)
        {
            Name = caption;
            ImageSource = ImageLoader.DefaultEmployeeImage();
            // Caption-only cells have no person behind them, so they stay disabled.
            IsEnabled = false;
        }

        public ActorCellModel(EmployeeListItem item)
        {
            Name = item.Name;
            Id = item.Id;
            ImageSource = ImageLoader.DefaultEmployeeImage();
            //Always enable so can nav to the person info page.
            IsEnabled = true;
        }

        public int Id
        {
            get => _id;
            set
            {
                if (_id != value)
                {
                    _id = value;
                    RaisePropertyChanged(nameof(Id));
                }
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                // Ordinal comparison, so a change in case alone still notifies; equal values raise
                // nothing.
                if (!string.Equals(_name, value, StringComparison.Ordinal))
                {
                    _name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        public ImageSource ImageSource
        {
            get => imgSource;
            set
            {
                // The static Equals copes with null on either side.
                if (!Equals(imgSource, value))
                {
                    imgSource = value;
                    RaisePropertyChanged(nameof(ImageSource));
                }
            }
        }
        #endregion Default Properties

        public override void OnCellAppearing()
        {
            base.OnCellAppearing();

            // The photo is loaded again each time the cell appears, replacing any default image
            // set earlier.
            LoadImage(Id);
        }
        private async void LoadImage(int employeeId)
        {
            // The result lands whenever the load completes, after this method has already
            // returned.
            ImageSource = await ImageLoader.LoadEmployeeImageAsync(employeeId);
        }
    }
}
