/*
 * Wraps a List<T> under a member named results, with no paging or error fields.
 */
using System.Collections.Generic;
namespace CyveTix.DataSources.DataModels;

public class ResultsList<T>
{
    public List<T> results { get; set; }
}
