/*
 * Stock item that can be chosen for a material line. It has id, code, descriptions, division,
 * condition, unit and warehouse, plus flags for fraction, text, batch and serial-number items. It
 * can be created empty or built from a service item or a database item.
 */
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.Models
{
    public class MaterialItem
    {
        public string ItemId { get; set; }
        public string ItemCode { get; set; }
        public string ItemDescription { get; set; }
        public bool IsFractionAllowedItem { get; set; }

        public string Division { get; set; }
        public string Condition { get; set; }
        public string LongDescription { get; set; }
        public string Unit { get; set; }
        public string WarehouseCode { get; set; }
        public bool IsTextItem { get; set; }
        public bool IsBatchItem { get; set; }
        public bool IsSerialNumberItem { get; set; }

        public MaterialItem()
        {
        }

        /// <summary>
        /// ItemId is set from the source's ItemID after CopyFrom, so it holds that value whatever
        /// CopyFrom matched.
        /// </summary>
        public MaterialItem(SVMaterialItem materialItem)
        {
            this.CopyFrom(materialItem);
            this.ItemId = materialItem.ItemID;
        }

        /// <summary>
        /// Same as the service constructor: CopyFrom first, then ItemId is taken from ItemID, so
        /// that assignment wins.
        /// </summary>
        public MaterialItem(DBMaterialItem materialItem)
        {
            this.CopyFrom(materialItem);
            this.ItemId = materialItem.ItemID;
        }
    }
}
