/*
 * Value type of a free field: String, Bool, Date, Number or NumberInt.
 */
using System;

namespace Calvetro.FieldService.Models
{
    public enum FreeFieldType
    {
        String,
        Bool,
        Date,
        Number,
        NumberInt
    }
}
