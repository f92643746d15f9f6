/*
 * SQLite row keyed by an integer ID, carrying a Type string, a Description and a Blocked flag.
 */
using SQLite;

namespace CyveTix.DataSources.DatabaseModels;

public class DBSocialPushType
{
    [PrimaryKey]
    public int ID { get; set; }

    public string Type { get; set; }

    public string Description { get; set; }

    public bool Blocked { get; set; }
}
