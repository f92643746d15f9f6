namespace CyveTix.App.Resources.Styles
{
    /// <summary>
    /// The aliases under which the app's fonts are registered.
    /// </summary>
    public static class FontStyles
    {
        public const string Regular = "RobotoRegular";
        public const string Medium = "RobotoMedium";
    }
}
