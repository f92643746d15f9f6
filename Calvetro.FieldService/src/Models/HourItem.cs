/*
 * Hour item offered for selection, with item code, search texts, descriptions, item id kept as a
 * string, condition and unit. Its only constructor fills it from a database hour item with
 * CopyFrom, so it cannot be created empty.
 */
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Database;

namespace Calvetro.FieldService.Models
{
    public class HourItem
    {
        public string ItemCode { get; set; }

        public string Search { get; set; }

        public string SearchItemDescription { get; set; }

        public string Bedrnr { get; set; }

        public string ItemDescription { get; set; }

        public string ItemGuid { get; set; }

        public string Condition { get; set; }

        public string Unit { get; set; }

        public HourItem(DBHourItem hourItem)
        {
            this.CopyFrom(hourItem);
        }
    }
}
