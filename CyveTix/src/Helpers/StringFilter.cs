namespace CyveTix.Helpers;

/// <summary>
/// The value is written between single quotes as given; callers escape quotes in user input.
/// </summary>
public class StringFilter : BaseFilter
{
    public StringFilter(string column, string value) : this(string.Empty, column, value)
    {
    }

    public StringFilter(string filter, string column, string value) : this(filter, "eq", column, value)
    {
    }

    public StringFilter(string filter, string comparisonOperator, string column, string value)
        : base(filter, comparisonOperator, column, value, FilterDataType.String)
    {
    }
}
