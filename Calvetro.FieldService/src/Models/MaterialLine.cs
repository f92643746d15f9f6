/*
 * Material line on a main card. It adds item, warehouse, serial number, text and warranty flags
 * and part type to MainCardLine.
 */
using System;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.Models
{
    public class MaterialLine : MainCardLine
    {
        public Guid? ItemId { get; set; }

        public string ItemDescription { get; set; }

        public string WarehouseCode { get; set; }

        public string WarehouseDescription { get; set; }

        public bool IsSerialNumberItem { get; set; }

        public bool IsTextItem { get; set; }

        public string SerialNumber { get; set; }

        public string SerialNumberCode { get; set; }

        public bool Warranty { get; set; }

        public string PartType { get; set; }

        public MaterialLine()
        {
        }

        public MaterialLine(DBMaterialLine data)
        {
            this.CopyFrom(data);
            // The cast to the Status enum runs after CopyFrom, so it replaces any status CopyFrom
            // set.
            this.Status = (Status)data.Status;
        }

        /// <summary>
        /// Copies from the job detail first and then from the line. Where both write the same
        /// property, the line's value is the one that stays. Status is not cast here, unlike in the
        /// database constructor.
        /// </summary>
        public MaterialLine(SVJobDetail data, SVMainCardLine line)
        {
            this.CopyFrom(data);
            this.CopyFrom(line);
        }
    }
}
