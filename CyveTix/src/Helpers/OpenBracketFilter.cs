namespace CyveTix.Helpers;

/// <summary>
/// Opens a group of conditions; the filter after it takes no joining operator of its own.
/// </summary>
public class OpenBracketFilter : IFilter
{
    public OpenBracketFilter(string filter)
    {
        QueryOperator = filter;
    }

    public string Name { get; set; } = "(";

    public string StringValue => string.Empty;

    public string QueryOperator { get; set; }

    public override string ToString()
    {
        return "(";
    }
}
