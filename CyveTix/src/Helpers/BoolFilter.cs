namespace CyveTix.Helpers;

/// <summary>
/// Column may also be a function such as substringof('x', Subject), which is then compared with the
/// value: substringof('x', Subject) eq true.
/// </summary>
public class BoolFilter : BaseFilter
{
    public BoolFilter(string column, bool value) : this(string.Empty, column, value)
    {
    }

    public BoolFilter(string filter, string column, bool value)
        : base(filter, "eq", column, value ? "true" : "false", FilterDataType.Boolean)
    {
    }

    /// <summary>
    /// A nested condition (a function call) in value, compared with isNested.
    /// </summary>
    public BoolFilter(string value, bool isNested, string filter = "") : this(filter, value, isNested)
    {
    }
}
