/*
 * Cached description of a free field column, keyed by ColumnName and built from the service model.
 */
using System;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Services;
using SQLite;

namespace Calvetro.FieldService.DataModels.Database
{
    public class DBFreeFieldDescription : DBBase
    {
        [PrimaryKey]
        public string ColumnName { get; set; }
        public bool ReadOnly { get; set; }
        public string Description { get; set; }

        public DBFreeFieldDescription()
        {
        }

        public DBFreeFieldDescription(SVFreeFieldDescription freeField)
        {
            Extensions.CopyFrom(this, freeField);
            // Set after CopyFrom, so this copy's local time wins over anything the copy wrote
            // there.
            LastUpdated = DateTime.Now;
        }
    }
}
