/*
 * SQLite rows for recently used receivers. Employee rows are keyed by integer ResId; group rows
 * are keyed by SocialIdentifier and add an image location. Both take Name and LastUsedDate from
 * the abstract base.
 */
using SQLite;
using System;

namespace CyveTix.DataSources.DatabaseModels;

public class DbSocialRecentReceiverEmployee : DbSocialRecentReceiver
{
    [PrimaryKey]
    public int ResId { get; set; }
}

public class DbSocialRecentReceiverGroup : DbSocialRecentReceiver
{
    [PrimaryKey]
    public string SocialIdentifier { get; set; }
    public string ImageLocation { get; set; }
}

public abstract class DbSocialRecentReceiver
{
    public string Name { get; set; }
    public DateTime LastUsedDate { get; set; }
}
