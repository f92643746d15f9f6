namespace CyveTix.App.Controls
{
    /// <summary>
    /// Keys of theme resources that code reads.
    /// </summary>
    public static class StyleConstants
    {
        public static string PageBackground = "PageBackground";
    }
}
