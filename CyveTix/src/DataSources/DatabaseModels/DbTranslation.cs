/*
 * SQLite row that records a download time for each Language key.
 */
using SQLite;
using System;

namespace CyveTix.DataSources.DatabaseModels;

public class DbTranslation
{
    [PrimaryKey]
    public string Language { get; set; }
    public DateTime DownloadedDate { get; set; }
}
