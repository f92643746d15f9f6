/*
 * Extends the job detail transfer record with a Breaks string and reuses the base hour-line
 * mapping unchanged.
 */
using Calvetro.FieldService.Models;

namespace Calvetro.FieldService.DataModels.Services
{
    internal class CSSVJobDetail : SVJobDetail
    {
        public string Breaks { get; set; }

        public CSSVJobDetail(){}

        public CSSVJobDetail(HourLine hourLine) : base(hourLine)
        {
        }
    }
}
