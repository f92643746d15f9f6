using System;

namespace CyveTix.Helpers;

/// <summary>
/// One condition of an OData $filter: Name, a comparison operator ("eq" when none is given) and the
/// value written as its data type asks, e.g. Type eq 'A'. QueryOperator ("and", "or") joins it to the
/// condition before it; EndpointBuilder writes it.
/// </summary>
public abstract class BaseFilter : IFilter
{
    protected BaseFilter(string filter, string comparisonOperator, string column, string value, FilterDataType dataType)
    {
        QueryOperator = filter;
        ComparisonOperator = string.IsNullOrEmpty(comparisonOperator) ? "eq" : comparisonOperator;
        Name = column;
        StringValue = value;
        DataType = dataType;
    }

    public string Name { get; set; }

    /// <summary>
    /// The plain value, without the quotes or prefix that the query adds.
    /// </summary>
    public string StringValue { get; }

    public string QueryOperator { get; set; }

    public string ComparisonOperator { get; }

    public FilterDataType DataType { get; }

    public override string ToString()
    {
        return $"{Name} {ComparisonOperator} {FormatValue()}";
    }

    private string FormatValue()
    {
        switch (DataType)
        {
            case FilterDataType.String:
                return $"'{StringValue}'";
            case FilterDataType.Guid:
                return $"guid'{StringValue}'";
            case FilterDataType.Date:
                return $"datetime'{StringValue}'";
            default:
                return StringValue;
        }
    }
}
