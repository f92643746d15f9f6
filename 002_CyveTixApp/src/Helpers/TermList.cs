using System.Collections.Generic;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// The framework's terms with their default texts. They are registered with the translation
    /// engine at start, so the server's translations can replace them.
    /// </summary>
    public static class TermList
    {
        /// <summary>
        /// The terms of the framework's own screens and controls.
        /// </summary>
        public static Dictionary<string, string> GetCoreTermList()
        {
            return new Dictionary<string, string>
            {
                { "25", "Summary" },
                { "290", "Login" },
                { "646", "Time zone" },
                { "1021", "Cancel" },
                { "1378", "Filter" },
                { "1525", "Off" },
                { "1795", "Mandatory" },
                { "3823", "Version" },
                { "3949", "Continue" },
                { "4467", "Error" },
                { "5007", "From" },
                { "5925", "January" },
                { "5926", "February" },
                { "5927", "March" },
                { "5928", "May" },
                { "5929", "June" },
                { "5930", "July" },
                { "5931", "October" },
                { "5932", "December" },
                { "6167", "Log off" },
                { "6450", "No Data Found" },
                { "6452", "No results found" },
                { "8166", "To" },
                { "8436", "Password" },
                { "8450", "Close" },
                { "8788", "Search" },
                { "8799", "Settings" },
                { "8877", "On" },
                { "8928", "Username" },
                { "9830", "Ok" },
                { "9831", "Cancel" },
                { "10011", "About" },
                { "10217", "Saving" },
                { "10236", "April" },
                { "10237", "August" },
                { "10238", "September" },
                { "10499", "Descending" },
                { "10500", "Ascending" },
                { "11593", "Not applicable" },
                { "16639", "Dec" },
                { "16640", "November" },
                { "16641", "Nov" },
                { "16642", "Oct" },
                { "16643", "Jan" },
                { "16644", "Feb" },
                { "16645", "Mar" },
                { "16646", "Apr" },
                { "16647", "May" },
                { "16648", "Jun" },
                { "16649", "Jul" },
                { "16650", "Aug" },
                { "16651", "Sep" },
                { "20908", "Reset" },
                { "22512", "Homepage" },
                { "23704", "Sun" },
                { "23705", "Mon" },
                { "23706", "Tue" },
                { "23707", "Wed" },
                { "23708", "Thu" },
                { "23709", "Fri" },
                { "23710", "Sat" },
                { "24522", "Save" },
                { "24646", "Web address" },
                { "24737", "List" },
                { "32432", "Menu Style" },
                { "32783", "Security" },
                { "35284", "Preferences" },
                { "35419", "Version Information" },
                { "35629", "Apply" },
                { "37009", "Theme" },
                { "37373", "View All" },
                { "37459", "Navigation" },
                { "37463", "Edit Menu" },
                { "37616", "Monday" },
                { "37617", "Tuesday" },
                { "37618", "Wednesday" },
                { "37619", "Thursday" },
                { "37620", "Friday" },
                { "37621", "Saturday" },
                { "37622", "Sunday" },
                { "37669", "Synergy URL" },
                { "38203", "Terms and conditions" },
                { "38529", "More" },
                { "39343", "Email" },
                { "40519", "Use Demo" },
                { "40552", "Select Navigation App" },
                { "41398", "Incorrect password" },
                { "41550", "End User License Agreement" },
                { "41646", "Privacy Statement" },
                { "41656", "Change PIN" },
                { "41661", "Clear PIN" },
                { "41663", "Forgot PIN" },
                { "41664", "Your Pin will be cleared" },
                { "41808", "The app needs to restart in order to use the demo environment." },
                { "41810", "Protect with PIN" },
                { "41812", "Your system administrator requires you to set a PIN for this app." },
                { "41832", "The timezone of your device is different than the one in Calvetro Synergy Enterprise.This will cause time differences in appointments and activities." },
                { "41854", "Synergy Account" },
                { "42017", "Notifications" },
                { "42072", "You don't have an internet connection." },
                { "42211", "Using our Demo environment with demo account will disable your own Synergy account and PIN.Don't worry, we will not erase it! Turning this off will get you back to your own Synergy environment." },
                { "42212", "What's new" },
                { "42575", "Licenses" },
                { "42804", "Select Email App" },
                { "43415", "Oops something went wrong" },
                { "43648", "Lock app" },
                { "43649", "PIN is on" },
                { "43650", "PIN is off" },
                { "43651", "{%} enabled" },
                { "43652", "{%} disabled" },
                { "43657", "Default Apps" },
                { "43659", "Choose your homepage" },
                { "43800", "What do you want to do with this file?" },
                { "43897", "Feedback" },
                { "43929", "Got it!" },
                { "43955", "Reset Tips" },
                { "44095", "Switch your company here." },
                { "44096", "Tap for more settings, such as home page, menu order, and theme." },
                { "44097", "Change the menu order here." },
                { "44098", "Drag and drop the menu items. The first four items will become your favorites in the menu at the bottom of your screen." },
                { "55374", "Fill in your password" },
            };
        }

        /// <summary>
        /// The terms of the shared app screens (welcome flow, startup, chat, settings).
        /// </summary>
        public static Dictionary<string, string> GetCoreAppTermList()
        {
            return new Dictionary<string, string>
            {
                { "252", "Medium" },
                { "445", "Attachments" },
                { "4323", "Original" },
                { "5810", "Size" },
                { "5888", "Files" },
                { "6852", "Welcome" },
                { "6992", "Internal" },
                { "7759", "Synchronize" },
                { "8343", "Add" },
                { "8746", "Refresh" },
                { "8999", "Select" },
                { "9844", "Template" },
                { "14719", "Large" },
                { "14720", "Small" },
                { "16193", "Retry" },
                { "29555", "Photo" },
                { "35763", "Force" },
                { "37074", "Please check if it was typed correctly" },
                { "38773", "Locked" },
                { "40548", "Photo library" },
                { "40549", "Camera" },
                { "42659", "Add a comment" },
                { "43670", "Are you sure you want to log off?" },
                { "43783", "Chats" },
                { "43784", "Chat With {0}" },
                { "43788", "You do not have any chats yet." },
                { "43789", "You can start a new chat here or from an employee, document or request." },
                { "43792", "Chat" },
                { "43793", "You cannot start a chat with yourself" },
                { "43884", "Your administrator has prepared this menu for you." },
                { "43885", "You can customize the menu to your liking." },
                { "43886", "You can hide menu items you do not want to use." },
                { "43887", "You can not modify the menu." },
                { "44126", "You can save your mobile settings like the menu and homepage in Synergy, so these are available for you when re-installing the app or after logging out of the app." },
            };
        }

        /// <summary>
        /// Terms kept for screens of older versions; none are left.
        /// </summary>
        public static Dictionary<string, string> GetOldTermList()
        {
            return new Dictionary<string, string>();
        }
    }
}
