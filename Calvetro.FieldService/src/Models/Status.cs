/*
 * Change markers as bit flags. Each member is a distinct power of two, so several combine with
 * bitwise OR: Changed | HasPhotos is 513. NoChange, zero, means no flag is set.
 */
using System;

namespace Calvetro.FieldService.Models
{
    [Flags]
    public enum Status
    {
        NoChange = 0,
        Changed = 1,
        New = 2,
        Deleted = 4,
        ToBeRealized = 8,
        ToBeUnRealized = 16,
        ChangedProblemSolution = 32,
        ChangedConfiguration = 64,
        ChangedRemarks = 128,
        ToBeSigned = 256,
        HasPhotos = 512,
    }
}
