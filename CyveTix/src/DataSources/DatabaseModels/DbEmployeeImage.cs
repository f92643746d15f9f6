/*
 * SQLite row of image bytes keyed by EmployeeId alone, so the Large flag cannot add a second row
 * for the same employee.
 */
using SQLite;
using System;

namespace CyveTix.DataSources.DatabaseModels;

public class DbEmployeeImage
{
    [PrimaryKey]
    public string EmployeeId { get; set; }
    public DateTime DownloadedDate { get; set; }
    public byte[] Image { get; set; }
    public bool Large { get; set; }
}
