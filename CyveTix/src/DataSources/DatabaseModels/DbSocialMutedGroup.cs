/*
 * SQLite table that holds only Guid Ids, so a row's presence is its whole meaning.
 */
using SQLite;
using System;

namespace CyveTix.DataSources.DatabaseModels;

public class DbSocialMutedGroup
{
    [PrimaryKey]
    public Guid Id { get; set; }
}
