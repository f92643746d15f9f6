/*
 * Equality filter that compares one column with a Guid, which is passed to BaseFilter in its
 * default string form.
 */
using System;

namespace CyveTix.Helpers;

public class GuidFilter : BaseFilter
{
    public GuidFilter(string column, Guid value) : this(string.Empty, column, value)
    {
    }

    public GuidFilter(string filter, string column, Guid value)
        : base(filter, "eq", column, value.ToString(), FilterDataType.Guid)
    {
    }
}
