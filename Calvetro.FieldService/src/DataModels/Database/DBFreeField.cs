/*
 * Local row for one free field on a configuration. Every typed value slot is kept side by side,
 * along with the field's Type enum stored as an int, a read-only flag and a Changed flag. The row
 * is built empty or from a FreeField plus the configuration ID it belongs to.
 */
using System;
using Calvetro.FieldService.Models;
using SQLite;

namespace Calvetro.FieldService.DataModels.Database
{
    public class DBFreeField
    {
        public DBFreeField() { }

        public string ConfigurationHeaderID { get; set; }
        public string Name { get; set; }
        public string FieldDescription { get; set; }
        public bool ReadOnly { get; set; }

        public string Value { get; set; }

        public bool BooleanValue { get; set; }

        public Double? DoubleValue { get; set; }

        public int? IntValue { get; set; }

        public DateTime? DateValue { get; set; }

        public bool Changed { get; set; }

        public int Type { get; set; }

        /// <summary>
        /// Copies the FreeField field by field and attaches it to configID. Type is cast from its
        /// enum to int, so stored numbers change meaning if the enum's members are renumbered.
        /// </summary>
        public DBFreeField(FreeField freeField, string configID)
        {
            ConfigurationHeaderID = configID;
            Name = freeField.Name;
            FieldDescription = freeField.FieldDescription;
            ReadOnly = freeField.ReadOnly;
            Value = freeField.Value;
            BooleanValue = freeField.BooleanValue;
            DoubleValue = freeField.DoubleValue;
            IntValue = freeField.IntValue;
            DateValue = freeField.DateValue;
            Changed = freeField.Changed;
            Type = (int)freeField.Type;
        }
    }
}
