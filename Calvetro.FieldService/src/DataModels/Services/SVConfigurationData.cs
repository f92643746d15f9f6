/*
 * Service payload for one configuration: identity and code, owning account, descriptions, five
 * generic slots of each kind, audit fields, a nested address and serial number details.
 */
using System;
namespace Calvetro.FieldService.DataModels.Services
{
	public class SVConfigurationData
	{
		public Guid? ConfigurationID { get; set; }
		public Guid? ConfigurationHeaderID { get; set; }
		public string ConfigurationCode { get; set; }
		public Guid? Account { get; set; }
		public string CompanyNr { get; set; }
		public bool Blocked { get; set; }
		public string Description { get; set; }
		public String HeaderDescription { get; set; }
		public string Location { get; set; }
		public int? Engineer { get; set; }
		public String Project { get; set; }
		public String Remarks { get; set; }
		public String TextField1 { get; set; }
		public String TextField2 { get; set; }
		public String TextField3 { get; set; }
		public String TextField4 { get; set; }
		public String TextField5 { get; set; }
		/// <summary>
		/// Bool and double slots are non-nullable here, unlike DBConfigurationHeader's, so a slot
		/// never set reads as false or 0 and can't be told apart from a real value.
		/// </summary>
		public Boolean BoolField1 { get; set; }
		public Boolean BoolField2 { get; set; }
		public Boolean BoolField3 { get; set; }
		public Boolean BoolField4 { get; set; }
		public Boolean BoolField5 { get; set; }
		public DateTime? DateField1 { get; set; }
		public DateTime? DateField2 { get; set; }
		public DateTime? DateField3 { get; set; }
		public DateTime? DateField4 { get; set; }
		public DateTime? DateField5 { get; set; }
		public Double NumberField1 { get; set; }
		public Double NumberField2 { get; set; }
		public Double NumberField3 { get; set; }
		public Double NumberField4 { get; set; }
		public Double NumberField5 { get; set; }
		/// <summary>
		/// Integer slots are named IntNumberField here but NumberIntField in DBConfigurationHeader,
		/// so code mapping one to the other has to pair the names by hand.
		/// </summary>
		public int? IntNumberField1 { get; set; }
		public int? IntNumberField2 { get; set; }
		public int? IntNumberField3 { get; set; }
		public int? IntNumberField4 { get; set; }
		public int? IntNumberField5 { get; set; }
		/// <summary>
		/// Audit fields give the creator and modifier as integer IDs, with their full names beside
		/// them.
		/// </summary>
		public DateTime SysCreated { get; set; }
		public int SysCreator { get; set; }
		public string SysCreatorFullname { get; set; }
		public DateTime SysModified { get; set; }
		public int SysModifier { get; set; }
		public string SysModifierFullname { get; set; }
        public SVAddressData Address { get; set; }

		public string SerialNumber { get; set; }
		public string SerialNumberDescription { get; set; }
	}
}
