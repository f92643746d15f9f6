/*
 * Stores one rating score per job detail, keyed by JobDetailID. The properties map to the columns
 * SMSJobDetailID and Rating, so the column names differ from the property names.
 */
using Calvetro.FieldService.DataModels.Services;
using SQLite;
using System;

namespace Calvetro.FieldService.DataModels.Database
{
	public class DBRating : DBBase
	{
		public DBRating() { }

		public DBRating(Guid jobDetailID, int score)
		{
			this.JobDetailID = jobDetailID;
			this.Score = score;
		}

		[PrimaryKey, Column("SMSJobDetailID")]
		public Guid JobDetailID { get; set; }

		[Column("Rating")]
		public int Score { get; set; }
	}
}
