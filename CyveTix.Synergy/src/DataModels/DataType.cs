using System;

namespace CyveTix.Synergy.DataModels {
    /// <summary>
    /// Explicit values keep stored or transmitted codes stable; None is the zero default.
    /// </summary>
    public enum DataType {
        None = 0,
        Int = 1,
        String = 2,
        Double = 3,
        Bool = 4,
        Date = 5,
        Time = 6,
        Guid = 7,
        Entity = 8,

        // The names that the document and survey cards use for the same types.
        Text = String,
        Integer = Int,
        Int32 = Int,
        BigInt = Int,
        Decimal = Double,
        Boolean = Bool,
        DateTime = Date,
        Unknown = None,
    }
}
