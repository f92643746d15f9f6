namespace TorveDor.Request.Helpers
{
    /// <summary>
    /// Identifiers that tell a request loader which card a request of a given kind opens in.
    /// </summary>
    public static class RequestIdentifier
    {
        public const string Request = "Request";
        public const string Appointment = "Appointment";
        public const string HourEntry = "HourEntry";
        public const string AddCapacity = "AddCapacity";
    }
}
