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
    }
}
