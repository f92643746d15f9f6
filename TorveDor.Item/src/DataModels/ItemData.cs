/*
 * Holds one item record as read from the item service; the repository selects fields by these
 * property names through nameof, so renaming a property changes which field the query requests.
 */
using System;

namespace TorveDor.Item.DataModels
{
    public class ItemData
    {
        public string CountrySpecificDescription { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ItemCode { get; set; }
        public string CompanyCode { get; set; }
        public string Description { get; set; }
        public DateTime DateVisited { get; set; }
        public string PictureFilename { get; set; }
        public string CountrySpecificNote { get; set; }
        public string TextDescription { get; set; }
        public double SalesPrice { get; set; }
        public string OwnerPersonName { get; set; }
        public string SalesCurrency { get; set; }
    }
}
