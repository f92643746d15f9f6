/*
 * Catalogue-style material item with a string ItemID and code, descriptions, unit, division,
 * condition and warehouse. Its fraction, text, batch and serial-number flags are non-nullable and
 * default to false.
 */
namespace Calvetro.FieldService.DataModels.Services
{
    public class SVMaterialItem
    {
        public SVMaterialItem()
        { }

        public string ItemID { get; set; }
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
    }
}
