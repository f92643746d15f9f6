/*
 * Carries the division and warehouse that the item browser lists materials for.
 */
namespace Calvetro.FieldService.ViewModels
{
    public class ItemBrowserParameter
    {
        public string Division { get; set; }
        public string WarehouseCode { get; set; }
        public string WarehouseDescription { get; set; }
    }
}
