/*
 * Sorts errors by the part they concern, from the main card down to lines, plus a missing sign
 * report setting.
 */
namespace Calvetro.FieldService.Helpers
{
    public enum ErrorClassificationType
    {
        MainCardGeneral,
        ProblemSolution,
        Remarks,
        Document,
        Realize,
        UnRealize,
        ConfigurationHeader,
        Line,
        MissingSignReportSetting
    }
}
