using Newtonsoft.Json.Linq;

namespace CyveTix.Helpers;

public static class JsonHelper
{
    /// <summary>
    /// True for a JSON object or array; any other text, such as an HTML error page, is false.
    /// </summary>
    public static bool IsValidJson(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return false;

        var trimmed = text.Trim();
        if (!(trimmed.StartsWith("{") && trimmed.EndsWith("}")) && !(trimmed.StartsWith("[") && trimmed.EndsWith("]")))
            return false;

        try
        {
            JToken.Parse(trimmed);
            return true;
        }
        catch (Newtonsoft.Json.JsonReaderException)
        {
            return false;
        }
    }

    /// <summary>
    /// True when the reply's "d" is the list itself ({"d":[...]}) rather than an object holding
    /// "results".
    /// </summary>
    public static bool IsDirectListNode(string text)
    {
        if (!IsValidJson(text))
            return false;

        return JToken.Parse(text) is JObject reply && reply["d"] is JArray;
    }
}
