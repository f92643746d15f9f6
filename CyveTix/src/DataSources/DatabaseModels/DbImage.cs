/*
 * SQLite row that caches image bytes keyed by their ImageUrl, together with the download time.
 */
using SQLite;
using System;

namespace CyveTix.DataSources.DatabaseModels;

public class DBImage
{
    [PrimaryKey]
    public string ImageUrl { get; set; }

    public DateTime DownloadedDate { get; set; }

    public byte[] Image { get; set; }
}
