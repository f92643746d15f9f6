namespace Calvetro.FieldService.Helpers
{
    /// <summary>
    /// How the service report gets signed and sent, which decides whether the server builds the
    /// report and whether the email goes out automatically.
    /// </summary>
    public enum SignProcessMode
    {
        /// <summary>
        /// Document composed by Field Service, email send manual
        /// </summary>
        SSRS_Composed,
        /// <summary>
        /// Job closes, document from device data, signature of device to insert, email send manual
        /// </summary>
        Device_Signature,
        /// <summary>
        /// SSRS report (server) with signature by customer on device, email send by the system with the generated report
        /// </summary>
        SSRS_Signature,
        /// <summary>
        /// The classical sign process, which this app does not support.
        /// </summary>
        SynergyClassic,
    }
}
