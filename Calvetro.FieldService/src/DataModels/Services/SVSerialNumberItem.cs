/*
 * Serial number entry: an integer HID, the number text, its item code, and an optional
 * last-updated time.
 */
using System;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVSerialNumberItem
    {
        public SVSerialNumberItem()
        { }

        public int HID { get; set; }
        public string Number { get; set; }
        public string ItemCode { get; set; }
        public DateTime? LastUpdated { get; set; }
    }
}
