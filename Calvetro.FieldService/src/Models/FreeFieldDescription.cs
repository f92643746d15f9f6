/*
 * Describes a free-field column by name, read-only flag and description, and is filled from a
 * database record with CopyFrom.
 */
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Database;

namespace Calvetro.FieldService.Models
{
    public class FreeFieldDescription
    {
        public string ColumnName { get; set; }

        public bool ReadOnly { get; set; }

        public string Description { get; set; }

        public FreeFieldDescription(DBFreeFieldDescription dBFreeField)
        {
            this.CopyFrom(dBFreeField);
        }
    }
}
