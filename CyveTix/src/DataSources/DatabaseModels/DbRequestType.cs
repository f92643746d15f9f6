/*
 * SQLite row keyed by an integer Type, with a Description and a Blocked flag.
 */
using SQLite;

namespace CyveTix.DataSources.DatabaseModels;

public class DBRequestType
{
    [PrimaryKey]
    public int Type { get; set; }

    public string Description { get; set; }

    public bool Blocked { get; set; }
}
