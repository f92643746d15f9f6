/*
 * Local SQLite row for a configuration header's generic slots: five each of text, nullable bool,
 * nullable date, nullable double and nullable int. The key is not read from the source object but
 * passed in by the caller. Every slot is then copied one-to-one from an SVConfigurationHeader,
 * with no conversion.
 */
using System;
using SQLite;
using Calvetro.FieldService.DataModels.Services;
namespace Calvetro.FieldService.DataModels.Database
{
    public class DBConfigurationHeader
    {
        /// <summary>
        /// Primary key is the caller-supplied header ID, so two headers saved under the same ID
        /// share one key rather than forming two rows.
        /// </summary>
        [PrimaryKey]
        public string ConfigurationHeader { set; get; }
        public string TextField1 { set; get; }
        public string TextField2 { set; get; }
        public string TextField3 { set; get; }
        public string TextField4 { set; get; }
        public string TextField5 { set; get; }
        /// <summary>
        /// Every slot is nullable. A value missing in the source stays null here instead of
        /// becoming false, a minimum date or zero.
        /// </summary>
        public bool? BoolField1 { set; get; }
        public bool? BoolField2 { set; get; }
        public bool? BoolField3 { set; get; }
        public bool? BoolField4 { set; get; }
        public bool? BoolField5 { set; get; }
        public DateTime? DateField1 { set; get; }
        public DateTime? DateField2 { set; get; }
        public DateTime? DateField3 { set; get; }
        public DateTime? DateField4 { set; get; }
        public DateTime? DateField5 { set; get; }
        public double? NumberField1 { set; get; }
        public double? NumberField2 { set; get; }
        public double? NumberField3 { set; get; }
        public double? NumberField4 { set; get; }
        public double? NumberField5 { set; get; }
        public int? NumberIntField1 { set; get; }
        public int? NumberIntField2 { set; get; }
        public int? NumberIntField3 { set; get; }
        public int? NumberIntField4 { set; get; }
        public int? NumberIntField5 { set; get; }

        public DBConfigurationHeader() { }

        /// <summary>
        /// The key is set before configurationHeader is touched. A null source still throws
        /// NullReferenceException at the first field copy, and no row is returned.
        /// </summary>
        public DBConfigurationHeader(SVConfigurationHeader configurationHeader, string configurationHeaderID)
        {
            ConfigurationHeader = configurationHeaderID;

            TextField1 = configurationHeader.TextField1;
            TextField2 = configurationHeader.TextField2;
            TextField3 = configurationHeader.TextField3;
            TextField4 = configurationHeader.TextField4;
            TextField5 = configurationHeader.TextField5;

            BoolField1 = configurationHeader.BoolField1;
            BoolField2 = configurationHeader.BoolField2;
            BoolField3 = configurationHeader.BoolField3;
            BoolField4 = configurationHeader.BoolField4;
            BoolField5 = configurationHeader.BoolField5;

            DateField1 = configurationHeader.DateField1;
            DateField2 = configurationHeader.DateField2;
            DateField3 = configurationHeader.DateField3;
            DateField4 = configurationHeader.DateField4;
            DateField5 = configurationHeader.DateField5;

            NumberField1 = configurationHeader.NumberField1;
            NumberField2 = configurationHeader.NumberField2;
            NumberField3 = configurationHeader.NumberField3;
            NumberField4 = configurationHeader.NumberField4;
            NumberField5 = configurationHeader.NumberField5;

            // The source names these NumberIntField, while SVConfigurationData names its integer
            // slots IntNumberField, so a rename on either side has to be paired by hand.
            NumberIntField1 = configurationHeader.NumberIntField1;
            NumberIntField2 = configurationHeader.NumberIntField2;
            NumberIntField3 = configurationHeader.NumberIntField3;
            NumberIntField4 = configurationHeader.NumberIntField4;
            NumberIntField5 = configurationHeader.NumberIntField5;
        }
    }
}
