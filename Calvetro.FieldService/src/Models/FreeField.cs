/*
 * Holds one free field: its name, description and read-only flag, and its value as text, boolean,
 * double, integer and date, tagged with a FreeFieldType. Changed marks whether the engineer edited
 * it. The database constructor copies each of these values one by one and casts the stored type to
 * the enum.
 */
using System;
using Calvetro.FieldService.DataModels.Database;
using TorveDor.Request.Models;

namespace Calvetro.FieldService.Models
{
    public class FreeField {
        public FreeField() {
        }
        
        public string Name { get; set; }
        
        public string FieldDescription { get; set; }
        
        public bool ReadOnly { get; set; }
        
        public string Value { get; set; }
        
        public bool BooleanValue { get; set; }
        
        public double? DoubleValue { get; set; }
        
        public int? IntValue { get; set; }
        
        public DateTime? DateValue { get; set; }
        
        /// <summary>
        /// If the attribute has been changed by the engineer
        /// </summary>
        public bool Changed { get; set; }

        /// <summary>
        /// Gets or sets the type of the value
        /// </summary>
        public FreeFieldType Type { get; set; }

        /// <summary>
        /// Neither constructor sets this, so it stays null until a caller assigns it.
        /// </summary>
        public IRequestProperty RequestProperty { get; set; }

        public FreeField(DBFreeField freeField) {
            Name = freeField.Name;
            FieldDescription = freeField.FieldDescription;
            ReadOnly = freeField.ReadOnly;
            Value = freeField.Value;
            BooleanValue = freeField.BooleanValue;
            DoubleValue = freeField.DoubleValue;
            IntValue = freeField.IntValue;
            DateValue = freeField.DateValue;
            Changed = freeField.Changed;

            // A C# enum cast does not check its range, so a stored number that matches no
            // FreeFieldType member still becomes a value of that enum type.
            Type = (FreeFieldType) freeField.Type;
        }
    }
}
