/*
 * Carries a settable Name, a read-only StringValue and a settable QueryOperator.
 */
namespace CyveTix.Helpers;

public interface IFilter
{
    string Name { get; set; }

    string StringValue { get; }

    string QueryOperator { get; set; }
}
