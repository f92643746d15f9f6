namespace TorveDor.Project.Controls.CellModels
{
    using System.Threading.Tasks;
    using CyveTix.App.Controls;
    using CyveTix.App.Helpers;
    using CyveTix.Synergy.Helpers;
    using TorveDor.Project.Controls.CellViews;
    using TorveDor.Project.Models;
    using PropertyChanged;
    using Xamarin.Forms;

    [AddINotifyPropertyChangedInterface]
    public class MemberListCellModel : BaseCellModel<MemberListCell>
    {
        private readonly MemberItem _memberItem;
        private readonly ImageSource _defaultImage;

        private ImageSource _loadedImage;

        /// <summary>
        /// The initializer
        /// </summary>
        /// <param name="memberItem">The member item</param>
        public MemberListCellModel(MemberItem memberItem)
        {
            _memberItem = memberItem;
            FullName = memberItem.ResourceFullName;
            JobTitle = memberItem.ResourceJobTitle;
            ResourceID = memberItem.ResourceID;
            // The default image is created once here and reused on every appearance until a real
            // photo arrives.
            _defaultImage = ImageLoader.DefaultEmployeeImage();
        }

        /// <summary>
        /// Gets the analytics role description
        /// </summary>
        public string AnalyticsRoleDescription { get; set; }

        /// <summary>
        /// Gets the full name
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Gets the job title
        /// </summary>
        public string JobTitle { get; set; }

        /// <summary>
        /// Gets the resource ID
        /// </summary>
        public int ResourceID { get; set; }

        /// <summary>
        /// Gets the employee image
        /// </summary>
        public ImageSource EmployeeImage { get; set; }

        /// <summary>
        /// Load image as a task
        /// </summary>
        /// <param name="item">Member item</param>
        private void LoadImage(MemberItem item)
        {
            Task.Run(
                async () =>
                {
                    // Get the image
                    var imageSource = await ImageLoader.LoadEmployeeImageAsync(item.ResourceID);
                    // A null result leaves the default image showing and keeps _loadedImage null,
                    // so the next appearance tries again.
                    if (imageSource != null)
                    {
                        _loadedImage = imageSource;

                        // The bound property is set on the main thread, because the await above
                        // may resume on a worker thread.
                        Device.BeginInvokeOnMainThread(() => { this.EmployeeImage = _loadedImage; });
                    }
                })
            .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override void OnCellAppearing()
        {
            base.OnCellAppearing();

            // A photo fetched earlier is reused when the cell reappears, so it is downloaded only
            // once per cell model.
            if (_loadedImage != null)
            {
                EmployeeImage = _loadedImage;
            }
            else
            {
                // The default image is shown first so the cell never displays a blank photo while
                // the load runs.
                EmployeeImage = _defaultImage;

                // Starts a new background load on every appearance until one succeeds, so a cell
                // that scrolls in and out repeatedly can have several loads in flight at once.
                LoadImage(_memberItem);
            }
        }
    }
}
