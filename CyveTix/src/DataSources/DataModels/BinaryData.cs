/*
 * Pairs a string Data payload with an integer Sequence value and has no logic.
 */
namespace CyveTix.DataSources.DataModels;

public class BinaryData
{
    public int Sequence { get; set; }

    public string Data { get; set; }
}
