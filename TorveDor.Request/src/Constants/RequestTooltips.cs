namespace TorveDor.Request.Constants
{
    /// <summary>
    /// Keys of the request module's tips; a key is stored in the settings once its tip has been
    /// read.
    /// </summary>
    public static class RequestTooltips
    {
        public static string CalendarModes = "CalendarModes";
    }
}
