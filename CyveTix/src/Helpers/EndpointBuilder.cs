using System.Collections.Generic;

namespace CyveTix.Helpers;

/// <summary>
/// Builds an OData query address: the endpoint followed by $filter, $orderby, $top, $select and
/// $skiptoken for the options that are set. Values are written as given, not escaped.
/// </summary>
public class EndpointBuilder
{
    private readonly string _endpoint;

    public EndpointBuilder(string endpoint)
    {
        _endpoint = endpoint;
    }

    public List<IFilter> Filters { get; set; } = new List<IFilter>();

    public string OrderBy { get; set; }

    public int? Top { get; set; }

    public List<string> Select { get; set; } = new List<string>();

    public string SkipToken { get; set; }

    public string Build()
    {
        var options = new List<string>();

        var filter = BuildFilter();
        if (filter.Length > 0)
            options.Add("$filter=" + filter);
        if (!string.IsNullOrEmpty(OrderBy))
            options.Add("$orderby=" + OrderBy);
        if (Top.HasValue)
            options.Add("$top=" + Top.Value);
        if (Select != null && Select.Count > 0)
            options.Add("$select=" + string.Join(",", Select));
        if (!string.IsNullOrEmpty(SkipToken))
            options.Add("$skiptoken=" + SkipToken);

        if (options.Count == 0)
            return _endpoint;

        return _endpoint + (_endpoint.Contains("?") ? "&" : "?") + string.Join("&", options);
    }

    /// <summary>
    /// Joins the conditions with their operators. Missing filters are skipped, and the operator of
    /// the first condition, or of one right after an open bracket, has nothing to join and is left
    /// out.
    /// </summary>
    private string BuildFilter()
    {
        var parts = new List<string>();
        if (Filters == null)
            return string.Empty;

        foreach (var filter in Filters)
        {
            if (filter == null)
                continue;

            if (!string.IsNullOrWhiteSpace(filter.QueryOperator) && parts.Count > 0 && parts[parts.Count - 1] != "(")
                parts.Add(filter.QueryOperator.Trim());

            parts.Add(filter.ToString());
        }

        return string.Join(" ", parts);
    }
}
