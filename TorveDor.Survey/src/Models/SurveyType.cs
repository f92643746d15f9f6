namespace TorveDor.Survey.Models
{
    /// <summary>
    /// The type of a survey; TypeEnterHours tells whether hours are entered on it.
    /// </summary>
    public class SurveyType
    {
        public string TypeCode { get; set; }
        public string TypeDescription { get; set; }
        public bool TypeEnterHours { get; set; }
    }
}
