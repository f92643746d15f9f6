namespace CyveTix.DataSources.DataModels.SystemInfo
{
    /// <summary>
    /// Server details gathered about the connected server and company.
    /// </summary>
    public class ServerInfoData
    {
        public string CompanyGuid { get; set; }

        public string DivisionGuid { get; set; }

        public string ServerVersion { get; set; }

        /// <summary>
        /// Kept separate from ServerVersion, as a string.
        /// </summary>
        public string ServerVersionMinor { get; set; }

        public bool IsServiceEngineer { get; set; }

        public bool PushEnabled { get; set; }

        public bool PINEnforced { get; set; }
    }
}
