/*
 * Enumerates value data types, with None as the zero default.
 */
namespace TorveDor.Request.Models
{
    public enum DataType
    {
        None,
        Int,
        String,
        Double,
        Bool,
        Date,
        Time,
        Guid
    }
}
