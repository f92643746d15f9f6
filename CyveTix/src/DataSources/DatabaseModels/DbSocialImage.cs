/*
 * SQLite table row that stores an image's bytes, keyed by the image URL, with the time it was
 * downloaded.
 */
using System;
using SQLite;

namespace CyveTix.DataSources.DatabaseModels
{
    public class DbSocialImage
    {
        public DbSocialImage()
        {
        }

        [PrimaryKey]
        public string ImageUrl { get; set; }
		
        public DateTime DownloadedDate { get; set; }

        public byte[] Image { get; set; }
    }
}
