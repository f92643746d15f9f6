/*
 * App-side item model built from service records; Note and Description carry the country-specific
 * texts, and for recent items CreatedDate holds the visit date.
 */
using System;

namespace TorveDor.Item.Models
{
    public class InventoryItem
    {
        public string Note { get; set; }
        public string Description { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ItemCode { get; set; }
        public string CompanyCode { get; set; }
        public string PictureFilename { get; set; }
        public string OwnerPersonName { get; set; }
        public double SalesPrice { get; set; }
        public string SalesCurrency { get; set; }
        public string TextDescription { get; set; }
    }
}
