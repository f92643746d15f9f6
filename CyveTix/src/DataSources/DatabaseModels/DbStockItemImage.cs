/*
 * Two SQLite image caches of the same shape. One is keyed by ItemCode, the other by ItemId, and
 * each row stores image bytes and their download time.
 */
using SQLite;
using System;

namespace CyveTix.DataSources.DatabaseModels;

public class DBItemImage
{
    [PrimaryKey]
    public string ItemCode { get; set; }

    public DateTime DownloadedDate { get; set; }

    public byte[] Image { get; set; }
}

public class DBStockItemImage
{
    [PrimaryKey]
    public string ItemId { get; set; }

    public DateTime DownloadedDate { get; set; }

    public byte[] Image { get; set; }
}
