namespace CyveTix.App.Constants
{
    /// <summary>
    /// Keys of the framework's tips; a key is stored in the settings once its tip has been read.
    /// </summary>
    public static class CoreTooltips
    {
        public static string AdvertiseChatFromEmployee = "AdvertiseChatFromEmployee";
        public static string AdvertiseMoreButton = "AdvertiseMoreButton";
        public static string EditMenuInSettings = "EditMenuInSettings";
        public static string MenuEditorWelcome = "MenuEditorWelcome";
        public static string SettingsFromMoreMoreMenu = "SettingsFromMoreMoreMenu";
        public static string SwitchCompany = "SwitchCompany";
    }
}
