/*
 * Warehouse with code, description, division and item count. One built from a database record is
 * marked as downloaded. The parameterless constructor leaves IsDownloaded false.
 */
using Calvetro.FieldService.DataModels.Database;

namespace Calvetro.FieldService.Models
{
    public class Warehouse
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public string Division { get; set; }

        public long ItemCount { get; set; }

        public bool IsDownloaded { get; set; }

        public Warehouse(DBWarehouse warehouse)
        {
            Code = warehouse.Code;
            Description = warehouse.Description;
            Division = warehouse.Division;
            ItemCount = warehouse.ItemCount;
            // Always true here, because this instance comes from a record in the local database.
            IsDownloaded = true;
        }

        public Warehouse()
        {
        }
    }
}
