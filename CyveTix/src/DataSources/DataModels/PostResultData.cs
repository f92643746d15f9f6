/*
 * Holds two strings, Result and ErrorMessage, and has no logic of its own.
 */
namespace CyveTix.DataSources.DataModels;

public class PostResultData
{
    public string Result { get; set; }

    public string ErrorMessage { get; set; }
}
