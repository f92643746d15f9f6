/*
 * Flat, string-only record for an hour item. Even ItemGuid is held as a string, so comparing it
 * with Guid values needs parsing first.
 */
namespace Calvetro.FieldService.DataModels.Services
{
    public class SVHourItem
    {
        public string ItemCode { get; set; }

        public string Search { get; set; }

        public string SearchItemDescription { get; set; }

        public string Bedrnr { get; set; }

        public string ItemDescription { get; set; }

        public string ItemGuid { get; set; }

        public string Condition { get; set; }

        public string Unit { get; set; }
    }
}
