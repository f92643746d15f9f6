/*
 * Holds the string names of the job card's bindable properties, with each value spelled exactly
 * like its constant. The change notifications raise these names, and views bind by the same text.
 * A renamed view model property therefore has to be renamed here too, or bound views stop
 * refreshing. The class is only a set of constants, with no state or call order.
 */
namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The names of the job card's bindable properties, as its change notifications raise them.
    /// </summary>
    internal static class MainCardViewModelProperties
    {
        /// <summary>
        /// The names run in alphabetical order and each appears once. A new property goes into its
        /// sorted place, with a value that matches its name character for character.
        /// </summary>
        public const string AccountAddressLabel = "AccountAddressLabel";
        public const string AccountNameLabel = "AccountNameLabel";
        public const string AccountRowSpan = "AccountRowSpan";
        public const string ActivityDescription = "ActivityDescription";
        public const string AddButton = "AddButton";
        public const string AddButtonIsVisible = "AddButtonIsVisible";
        public const string ConfigurationDescriptionLabel = "ConfigurationDescriptionLabel";
        public const string ConfigurationHeaderLabel = "ConfigurationHeaderLabel";
        public const string ConfigurationLocationLabel = "ConfigurationLocationLabel";
        public const string ConfigurationStatusColor = "ConfigurationStatusColor";
        public const string ContactNameLabel = "ContactNameLabel";
        public const string ContactPhoneLabel = "ContactPhoneLabel";
        public const string DateLabel = "DateLabel";
        public const string IsContactVisible = "IsContactVisible";
        public const string IsRefreshing = "IsRefreshing";
        public const string Lines = "Lines";
        public const string MoreButton = "MoreButton";
        public const string OtherOverlay = "OtherOverlay";
        public const string OtherOverlayIsVisible = "OtherOverlayIsVisible";
        public const string Overlay = "Overlay";
        public const string OverlayIsVisible = "OverlayIsVisible";
        public const string ProblemCodeLabel = "ProblemCodeLabel";
        public const string ProblemDescriptionLabel = "ProblemDescriptionLabel";
        public const string ProblemStatusColor = "ProblemStatusColor";
        public const string RemarksStatusColor = "RemarksStatusColor";
        public const string RequestColor = "RequestColor";
        public const string RequestDescription = "RequestDescription";
        public const string ShowStatusIcon = "ShowStatusIcon";
        public const string StatusColor = "StatusColor";
        public const string StatusLabel = "StatusLabel";
        public const string TimeLabel = "TimeLabel";
        public const string Titlebar = "Titlebar";
        /// <summary>
        /// ZALREZONavigateToButtonIsVisible is kept exactly as it stands, because its value must
        /// equal the property name the view model raises.
        /// </summary>
        public const string ZALREZONavigateToButtonIsVisible = "ZALREZONavigateToButtonIsVisible";
    }
}
