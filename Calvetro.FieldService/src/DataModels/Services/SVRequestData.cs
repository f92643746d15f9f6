/*
 * Service payload for a request: its ID and HID, texts, color, account, contact with phone,
 * blocked flag and address.
 */
using System;
namespace Calvetro.FieldService.DataModels.Services
{
    public class SVRequestData
    {
        public Guid ID { set; get; }
        /// <summary>
        /// HID is a string here, while DBDocument keeps its HID as an int.
        /// </summary>
        public string HID { set; get; }
        public string Remarks { set; get; }
        public string Description { set; get; }
        public string RequestColor { set; get; }
        public Guid? AccountID { set; get; }
        public string AccountName { set; get; }
        public SVAddressData Address { set; get; }
        public Guid? ContactID { set; get; }
        public string ContactName { set; get; }
        public bool IsBlocked { set; get; }
        public string ContactPhone { set; get; }
    }
}
