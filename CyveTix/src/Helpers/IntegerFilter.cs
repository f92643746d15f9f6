/*
 * Integer comparison filter on one column. The value is formatted with the invariant culture, so
 * the text has no culture-specific grouping or signs. The shorter constructors default to an empty
 * filter and the "eq" operator.
 */
using System.Globalization;

namespace CyveTix.Helpers;

public class IntegerFilter : BaseFilter
{
    public IntegerFilter(string column, int value) : this(string.Empty, column, value)
    {
    }

    public IntegerFilter(string filter, string column, int value) : this(filter, "eq", column, value)
    {
    }

    public IntegerFilter(string filter, string comparisonOperator, string column, int value)
        : base(filter, comparisonOperator, column, value.ToString(CultureInfo.InvariantCulture), FilterDataType.Integer)
    {
    }
}
