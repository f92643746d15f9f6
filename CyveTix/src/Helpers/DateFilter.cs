using System;
using System.Globalization;

namespace CyveTix.Helpers;

/// <summary>
/// The date is sent to the second, without a time zone: datetime'2024-05-01T00:00:00'.
/// </summary>
public class DateFilter : BaseFilter
{
    public DateFilter(string column, DateTime value) : this(string.Empty, column, value)
    {
    }

    public DateFilter(string filter, string column, DateTime value) : this(filter, "eq", column, value)
    {
    }

    public DateFilter(string filter, string comparisonOperator, string column, DateTime value)
        : base(filter, comparisonOperator, column, value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), FilterDataType.Date)
    {
    }
}
