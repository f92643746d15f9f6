/*
 * SQLite row for a stored notification, whose Identifier SQLite assigns by auto-increment on
 * insert. Each row keeps Message, SubTitle, Type, LinkedId, Date and an IsRead flag.
 */
using SQLite;
using System;

namespace CyveTix.DataSources.DatabaseModels;

public class DbSavedNotification
{
    [PrimaryKey]
    [AutoIncrement]
    public int Identifier { get; set; }
    public string Message { get; set; }
    public string SubTitle { get; set; }
    public string Type { get; set; }
    public string LinkedId { get; set; }
    public DateTime Date { get; set; }
    public bool IsRead { get; set; }
}
