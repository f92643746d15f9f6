/*
 * Holds a configuration header's ID and location plus five numbered slots each of text, nullable
 * bool, date, double and integer values. Every typed slot is nullable, so null means no value was
 * supplied, which is not the same as false, zero or a default date.
 */
using System;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVConfigurationHeader
    {
        public SVConfigurationHeader()
        { }

		/// <summary>
		/// ID is a string here, unlike the Guid identifiers on the configuration address and node
		/// records.
		/// </summary>
		public string ID { get; set; }
		public string Location { get; set; }

        //Text
        public string TextField1 { get; set; }
        public string TextField2 { get; set; }
        public string TextField3 { get; set; }
        public string TextField4 { get; set; }
        public string TextField5 { get; set; }

        //Boolean
        public bool? BoolField1 { get; set; }
        public bool? BoolField2 { get; set; }
        public bool? BoolField3 { get; set; }
        public bool? BoolField4 { get; set; }
        public bool? BoolField5 { get; set; }

        //Date
        public DateTime? DateField1 { get; set; }
        public DateTime? DateField2 { get; set; }
        public DateTime? DateField3 { get; set; }
        public DateTime? DateField4 { get; set; }
        public DateTime? DateField5 { get; set; }

        //Double
        public double? NumberField1 { get; set; }
        public double? NumberField2 { get; set; }
        public double? NumberField3 { get; set; }
        public double? NumberField4 { get; set; }
        public double? NumberField5 { get; set; }

        //Integer
        public int? NumberIntField1 { get; set; }
        public int? NumberIntField2 { get; set; }
        public int? NumberIntField3 { get; set; }
        public int? NumberIntField4 { get; set; }
        public int? NumberIntField5 { get; set; }

    }
}
