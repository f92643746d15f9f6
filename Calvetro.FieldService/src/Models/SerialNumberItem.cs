/*
 * Serial number entry with an integer HID, the number text, its item code and last update time. It
 * can be created empty or filled with CopyFrom from either a service record or a database record.
 */
using System;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.Models
{
    public class SerialNumberItem
    {
        public int HID { get; set; }
        public string Number { get; set; }
        public string ItemCode { get; set; }

        public DateTime? LastUpdated { get; set; }

        public SerialNumberItem()
        {
        }

        public SerialNumberItem(SVSerialNumberItem serialNumber)
        {
            this.CopyFrom(serialNumber);
        }

        public SerialNumberItem(DBSerialNumberItem dBSerialNumber)
        {
            this.CopyFrom(dBSerialNumber);
        }
    }
}
