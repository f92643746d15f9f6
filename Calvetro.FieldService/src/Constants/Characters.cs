namespace Calvetro.FieldService.Constants
{
    /// <summary>
    /// Glyphs of the icon font that names the app. The font is not part of the project, so the
    /// glyph is a blank placeholder.
    /// </summary>
    public static class Characters
    {
        public const string MAN_ACCESS_SLASH = "";
    }
}
