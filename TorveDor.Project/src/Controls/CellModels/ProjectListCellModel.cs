/*
 * Turns one project list item into the display values of a list cell: number, description, a
 * translated status label with a matching color resource, a start–end date range, and the project
 * icon. The constructor computes every value except the icon from the item. The icon getter loads
 * the embedded SVG stream again on each read. Property change notification comes from the
 * attribute on the class.
 */
namespace TorveDor.Project.Controls.CellModels
{
    using System.IO;
    using CyveTix.App.Controls;
    using CyveTix.App.Helpers;
    using TorveDor.Project.Constants;
    using TorveDor.Project.Controls.CellViews;
    using TorveDor.Project.Models;
    using PropertyChanged;
    using Xamarin.Forms;

    [AddINotifyPropertyChangedInterface]
    public class ProjectListCellModel : BaseCellModel<ProjectListCell>
    {
        private readonly ProjectListItem _projectListItem;

        /// <summary>
        /// The initializer
        /// </summary>
        /// <param name="projectListItem">The project list item</param>
        public ProjectListCellModel(ProjectListItem projectListItem)
        {
            _projectListItem = projectListItem;
            ProjectNumber = projectListItem.ProjectNumber;
            ProjectDescription = projectListItem.ProjectDescription;

            // Each known status code sets both a color resource and a translated label, and "A"
            // and "C" share the same green. For example, "B" gives RedMedium and the text from key
            // "1267".
            switch (projectListItem.Status)
            {
                case "A":
                    StatusColor = (Color)Application.Current.Resources["GreenMedium"];
                    Status = Translator.Translate("2212", "Active");
                    break;
                case "C":
                    StatusColor = (Color)Application.Current.Resources["GreenMedium"];
                    Status = Translator.Translate("2359", "Completed");
                    break;
                case "B":
                    StatusColor = (Color)Application.Current.Resources["RedMedium"];
                    Status = Translator.Translate("1267", "Blocked");
                    break;
                case "P":
                    StatusColor = (Color)Application.Current.Resources["OrangeMedium"];
                    Status = Translator.Translate("192", "Proposed");
                    break;
                // An unknown or null code gives an empty label and leaves StatusColor at the
                // default Color value.
                default:
                    Status = string.Empty;
                    break;
            }

            // Both dates go through DateOnlyFromDate and are joined with " - " into one display
            // string.
            Dates = $"{DateHelper.DateOnlyFromDate(projectListItem.StartDate)} - {DateHelper.DateOnlyFromDate(projectListItem.EndDate)}";
        }

        /// <summary>
        /// Gets the status color
        /// </summary>
        public Color StatusColor { get; set; }

        /// <summary>
        /// Gets the project number
        /// </summary>
        public string ProjectNumber { get; set; }

        /// <summary>
        /// Gets the project description
        /// </summary>
        public string ProjectDescription { get; set; }

        /// <summary>
        /// Gets the dates
        /// </summary>
        public string Dates { get; set; }

        /// <summary>
        /// Gets the status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Gets the project icon stream
        /// </summary>
        public Stream ProjectIcon => SvgIconLoader.GetStream(GetType(), ProjectIcons.Project);
    }
}
