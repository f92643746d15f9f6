using Newtonsoft.Json;

namespace Calvetro.FieldService.DataModels.Services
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
    }
}
