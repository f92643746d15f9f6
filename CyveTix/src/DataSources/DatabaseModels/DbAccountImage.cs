/*
 * SQLite row that caches image bytes for one AccountId, together with their download time.
 */
using SQLite;
using System;

namespace CyveTix.DataSources.DatabaseModels;

public class DbAccountImage
{
    [PrimaryKey]
    public string AccountId { get; set; }
    public DateTime DownloadedDate { get; set; }
    public byte[] Image { get; set; }
}
