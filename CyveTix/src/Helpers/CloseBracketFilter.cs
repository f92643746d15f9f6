/*
 * Query filter part that writes only a closing parenthesis and carries no value of its own.
 */
namespace CyveTix.Helpers;

public class CloseBracketFilter : IFilter
{
    public string Name { get; set; } = ")";

    public string StringValue => string.Empty;

    public string QueryOperator { get; set; }

    public override string ToString()
    {
        return ")";
    }
}
