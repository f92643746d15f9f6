using Newtonsoft.Json;

namespace TorveDor.Survey.DataModels
{
    /// <summary>
    /// Sign call outcome; the JSON names differ from the property names.
    /// </summary>
    public class SVNewSignResult
    {
        [JsonProperty("Result")]
        public string ResponseResult { get; set; }

        [JsonProperty("ErrorMessage")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Negative when the survey signing action failed.
        /// </summary>
        public int ReturnValue { get; set; }
    }
}
