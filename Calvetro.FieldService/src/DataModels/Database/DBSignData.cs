/*
 * Stores one captured signature per ID: the image bytes, the signer's name, the sign date, the
 * account, remarks and an email address. The job details it covers are held together in a single
 * string column.
 */
using SQLite;
using System;

namespace Calvetro.FieldService.DataModels.Database
{
	public class DBSignData : DBBase
	{
		public DBSignData() { }

		[PrimaryKey]
		public Guid ID { get; set; }

		public string JobDetailIDs { get; set; }

		public byte[] Signature { get; set; }

		public string Name { get; set; }

		public DateTime SignDate { get; set; }

		public string AccountName { get; set; }

        public string AdditionalRemarks { get; set; }

		public string EmailAddress { get; set; }
    }
}
