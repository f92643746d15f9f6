/*
 * Holds only a Rating column mapped to Score; unlike the other rows here, it does not derive from
 * DBBase.
 */
namespace Calvetro.FieldService.DataModels.Database
{
	public class DBScore
	{
		public DBScore()
		{
		}

		[SQLite.Column("Rating")]
		public int Score { get; set; }
	}
}
