/*
 * Seven value kinds, String through Object, numbered from zero.
 */
namespace CyveTix.Helpers;

public enum FilterDataType
{
    String,
    Double,
    Integer,
    Date,
    Boolean,
    Guid,
    Object
}
