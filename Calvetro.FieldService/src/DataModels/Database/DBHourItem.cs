/*
 * Cached hour item row keyed by the item's Guid held as a string. It is built from SVHourItem,
 * with LastUpdated set to local time at copy.
 */
using SQLite;

using Calvetro.FieldService.DataModels.Services;
using CyveTix.App.Helpers;
using System;

namespace Calvetro.FieldService.DataModels.Database
{
    public class DBHourItem : DBBase
    {
        [PrimaryKey]
        public string ItemGuid { get; set; }
        public string ItemCode { get; set; }
        public string Search { get; set; }
        public string SearchItemDescription { get; set; }
        public string Bedrnr { get; set; }
        public string ItemDescription { get; set; }
        public string Condition { get; set; }
        public string Unit { get; set; }

        public DBHourItem() { }

        public DBHourItem(SVHourItem hourItem)
        {
            // The timestamp below is assigned after CopyFrom, so it overrides any LastUpdated
            // copied from the source.
            Extensions.CopyFrom(this, hourItem);
            LastUpdated = DateTime.Now;
        }
    }
}
