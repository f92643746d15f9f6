/*
 * Configuration copies an SVConfigurationData into a flat set of public, settable properties, all
 * filled in one pass by its only constructor. The address is the one value rebuilt rather than
 * assigned, by passing the source address to the Address constructor. Every other property takes
 * the source value directly, so what a caller sees is whatever the source held at construction
 * time. Nothing reads the source again after that.
 */
using System;
using DataModels = Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.Models
{
    /// <summary>
    /// View model for one equipment configuration, filled once from SVConfigurationData. The
    /// numbered text, bool, date and number fields carry over one for one, field 1 to field 1 and
    /// so on.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// configuration must not be null: reading configuration.Address first throws
        /// NullReferenceException before any property is set.
        /// </summary>
        public Configuration(DataModels.Services.SVConfigurationData configuration)
        {
            // Address is a new Address built from the source value, so this object never holds the
            // source's own address instance.
            this.Address = new Address(configuration.Address);
            // The two IDs are nullable and copied separately. Nothing here checks that either is
            // set or that the header ID relates to the configuration ID.
            this.ConfigurationID = configuration.ConfigurationID;
            this.ConfigurationHeaderID = configuration.ConfigurationHeaderID;
            this.ConfigurationCode = configuration.ConfigurationCode;
            this.Account = configuration.Account;
            this.CompanyNr = configuration.CompanyNr;
            // Blocked is a plain bool, so the view model cannot express an unknown state. It is
            // either true or false.
            this.Blocked = configuration.Blocked;
            this.Description = configuration.Description;
            this.HeaderDescription = configuration.HeaderDescription;
            this.Location = configuration.Location;
            this.Engineer = configuration.Engineer;
            this.Project = configuration.Project;
            this.Remarks = configuration.Remarks;
            // Strings are immutable, so the shared references let neither object change the
            // other's text. Assigning a new string to either property leaves the other untouched.
            this.TextField1 = configuration.TextField1;
            this.TextField2 = configuration.TextField2;
            this.TextField3 = configuration.TextField3;
            this.TextField4 = configuration.TextField4;
            this.TextField5 = configuration.TextField5;
            this.BoolField1 = configuration.BoolField1;
            this.BoolField2 = configuration.BoolField2;
            this.BoolField3 = configuration.BoolField3;
            this.BoolField4 = configuration.BoolField4;
            this.BoolField5 = configuration.BoolField5;
            this.DateField1 = configuration.DateField1;
            this.DateField2 = configuration.DateField2;
            this.DateField3 = configuration.DateField3;
            this.DateField4 = configuration.DateField4;
            this.DateField5 = configuration.DateField5;
            this.NumberField1 = configuration.NumberField1;
            this.NumberField2 = configuration.NumberField2;
            this.NumberField3 = configuration.NumberField3;
            this.NumberField4 = configuration.NumberField4;
            this.NumberField5 = configuration.NumberField5;
            this.IntNumberField1 = configuration.IntNumberField1;
            this.IntNumberField2 = configuration.IntNumberField2;
            this.IntNumberField3 = configuration.IntNumberField3;
            this.IntNumberField4 = configuration.IntNumberField4;
            this.IntNumberField5 = configuration.IntNumberField5;
            // The creator and modifier numbers and their full names are copied as independent
            // values. Setting one later does not update its partner.
            this.SysCreated = configuration.SysCreated;
            this.SysCreator = configuration.SysCreator;
            this.SysCreatorFullname = configuration.SysCreatorFullname;
            this.SysModified = configuration.SysModified;
            this.SysModifier = configuration.SysModifier;
            this.SysModifierFullname = configuration.SysModifierFullname;
            // These assignments have no required order. Each one reads only from configuration and
            // writes a single property, and none reads a property set earlier.
            this.SerialNumber = configuration.SerialNumber;
            this.SerialNumberDescription = configuration.SerialNumberDescription;
        }
    
        /// <summary>
        /// Every property has a public setter, so callers can overwrite any value after
        /// construction. The constructor is the only place that reads from the source.
        /// </summary>
        public Guid? ConfigurationID { get; set; }
        public Guid? ConfigurationHeaderID { get; set; }
        public string ConfigurationCode { get; set; }
        public Guid? Account { get; set; }
        public string CompanyNr { get; set; }
        public bool Blocked { get; set; }
        public string Description { get; set; }
        public string HeaderDescription { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Engineer is nullable, so a missing engineer stays null here rather than becoming 0.
        /// </summary>
        public int? Engineer { get; set; }
        public string Project { get; set; }
        public string Remarks { get; set; }
        public string TextField1 { get; set; }
        public string TextField2 { get; set; }
        public string TextField3 { get; set; }
        public string TextField4 { get; set; }
        public string TextField5 { get; set; }
        public bool BoolField1 { get; set; }
        public bool BoolField2 { get; set; }
        public bool BoolField3 { get; set; }
        public bool BoolField4 { get; set; }
        public bool BoolField5 { get; set; }
        /// <summary>
        /// A null date from the source stays null, unlike SysCreated and SysModified, which cannot
        /// be null.
        /// </summary>
        public DateTime? DateField1 { get; set; }
        public DateTime? DateField2 { get; set; }
        public DateTime? DateField3 { get; set; }
        public DateTime? DateField4 { get; set; }
        public DateTime? DateField5 { get; set; }
        /// <summary>
        /// NumberField1 to NumberField5 cannot be null, so an empty value and 0 look the same here.
        /// IntNumberField1 to IntNumberField5 keep null apart from 0.
        /// </summary>
        public double NumberField1 { get; set; }
        public double NumberField2 { get; set; }
        public double NumberField3 { get; set; }
        public double NumberField4 { get; set; }
        public double NumberField5 { get; set; }
        public int? IntNumberField1 { get; set; }
        public int? IntNumberField2 { get; set; }
        public int? IntNumberField3 { get; set; }
        public int? IntNumberField4 { get; set; }
        public int? IntNumberField5 { get; set; }
        /// <summary>
        /// SysCreated and SysModified are non-nullable DateTime values, so they always hold some
        /// date. A caller cannot use null to tell that one was never recorded.
        /// </summary>
        public DateTime SysCreated { get; set; }
        public int SysCreator { get; set; }
        public string SysCreatorFullname { get; set; }
        public DateTime SysModified { get; set; }
        public int SysModifier { get; set; }
        public string SysModifierFullname { get; set; }
        /// <summary>
        /// Setting Address replaces the whole object built in the constructor. Changes made to the
        /// replaced instance afterwards are not seen here.
        /// </summary>
        public Address Address { get; set; }
        public string SerialNumber { get; set; }
        public string SerialNumberDescription { get; set; }
    }
}
