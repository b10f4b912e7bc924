// Stand-in for the Search Console (Webmasters) API v3 endpoints that GoogleSearchConsoleConnector
// calls on www.googleapis.com/webmasters/v3: sites (the user's sites), sites/{siteUrl} (one site) and
// POST sites/{siteUrl}/searchAnalytics/query. The query's JSON body (startDate, endDate, dimensions,
// searchType, dimensionFilterGroups, aggregationType, startRow, rowLimit) is applied to the site's
// daily figures in data/google-search-console.json: the figures in the dates and of the search type
// that pass every filter group are grouped by the dimensions, clicks and impressions summed, ctr
// their ratio and position the impression-weighted mean; rows by clicks, most first, paged by
// startRow and rowLimit. Requests need an access token from GoogleOAuth.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

/// <summary>
/// Checks the token, then routes by path: the bare sites path lists every site, sites/{siteUrl}
/// returns one site, and a POST ending in the query suffix runs SearchAnalytics. SearchAnalytics
/// names each stored row's values using the site's dimension and metric names. It keeps the rows
/// that fall in the date range, match the search type and pass every filter, and sums them under a
/// key joined from the requested dimensions.
/// </summary>
static class GoogleSearchConsole
{
    public static readonly string[] Hosts = { "www.googleapis.com/webmasters/v3" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "google-search-console.json")));
    static readonly string[] Dimensions = { "date", "query", "page", "country", "device" };
    const string Query = "/searchAnalytics/query";

    public static Reply Handle(Req r)
    {
        if (GoogleOAuth.Check(r) is Reply refused)
            return refused;
        var path = r.Url.AbsolutePath;
        if (path.TrimEnd('/') == "/webmasters/v3/sites")
            return Reply.Json(new { siteEntry = Data["sites"].AsArray().Select(Entry).ToArray() });
        if (!path.StartsWith("/webmasters/v3/sites/"))
            return GoogleOAuth.Error(404, "Not Found", "notFound");
        var rest = path["/webmasters/v3/sites/".Length..];
        var isQuery = rest.EndsWith(Query) && r.Method == "POST";
        var siteUrl = Uri.UnescapeDataString(isQuery ? rest[..^Query.Length] : rest);
        var site = Data["sites"].AsArray().FirstOrDefault(s => (string)s["siteUrl"] == siteUrl);
        if (site == null || isQuery && (string)site["permissionLevel"] == "siteUnverifiedUser")
            return GoogleOAuth.Error(403, $"User does not have sufficient permission for site '{siteUrl}'. See also: https://support.google.com/webmasters/answer/2451999.", "forbidden");
        return isQuery ? SearchAnalytics(r, site) : Reply.Json(Entry(site));
    }

    static JsonNode Entry(JsonNode site) => new JsonObject { ["siteUrl"] = (string)site["siteUrl"], ["permissionLevel"] = (string)site["permissionLevel"] };

    static Reply SearchAnalytics(Req r, JsonNode site)
    {
        JsonNode q;
        try { q = JsonNode.Parse(r.Body); }
        catch (Exception) { return GoogleOAuth.Error(400, "Invalid JSON payload received.", "parseError"); }
        string start = (string)q["startDate"], end = (string)q["endDate"];
        if (!IsDay(start) || !IsDay(end) || string.CompareOrdinal(start, end) > 0)
            return GoogleOAuth.Error(400, "startDate and endDate are required, as yyyy-MM-dd, the start not after the end.", "badRequest");
        var dims = (q["dimensions"]?.AsArray() ?? new JsonArray()).Select(d => (string)d).ToArray();
        var groups = (q["dimensionFilterGroups"]?.AsArray() ?? new JsonArray()).ToArray();
        var filters = groups.SelectMany(g => g["filters"]?.AsArray() ?? new JsonArray()).ToArray();
        var unknown = dims.Concat(filters.Select(f => (string)f["dimension"])).FirstOrDefault(d => !Dimensions.Contains(d));
        if (unknown != null)
            return GoogleOAuth.Error(400, $"Invalid value '{unknown}' for dimension.", "invalidParameter");
        var type = (string)q["searchType"] ?? "web";
        var names = site["dimensions"].AsArray().Concat(site["metrics"].AsArray()).Select(n => (string)n).ToArray();
        var sums = new Dictionary<string, (string[] keys, double clicks, double impressions, double positions)>();
        foreach (var row in site["rows"].AsArray())
        {
            var v = names.Select((n, i) => KeyValuePair.Create(n, row[i].ToString())).ToDictionary();
            if (string.CompareOrdinal(v["date"], start) < 0 || string.CompareOrdinal(v["date"], end) > 0 || v["type"] != type || !filters.All(f => Passes(f, v)))
                continue;
            var keys = dims.Select(d => v[d]).ToArray();
            var id = string.Join("\u0001", keys);
            var s = sums.GetValueOrDefault(id, (keys, 0, 0, 0));
            double clicks = Num(v["clicks"]), impressions = Num(v["impressions"]);
            sums[id] = (keys, s.clicks + clicks, s.impressions + impressions, s.positions + Num(v["position"]) * impressions);
        }
        int startRow = (int?)q["startRow"] ?? 0, rowLimit = Math.Min((int?)q["rowLimit"] ?? 1000, 25000);
        var rows = sums.Values.OrderByDescending(s => s.clicks).ThenBy(s => string.Join("\u0001", s.keys), StringComparer.Ordinal).Skip(startRow).Take(rowLimit)
            .Select(s => (JsonNode)new JsonObject
            {
                ["keys"] = new JsonArray(s.keys.Select(k => (JsonNode)k).ToArray()),
                ["clicks"] = s.clicks,
                ["impressions"] = s.impressions,
                ["ctr"] = s.impressions == 0 ? 0 : Math.Round(s.clicks / s.impressions, 6),
                ["position"] = s.impressions == 0 ? 0 : Math.Round(s.positions / s.impressions, 6),
            }).ToArray();
        var byPage = (string)q["aggregationType"] == "byPage" || dims.Contains("page") || filters.Any(f => (string)f["dimension"] == "page");
        var answer = new JsonObject { ["responseAggregationType"] = byPage ? "byPage" : "byProperty" };
        if (rows.Length > 0)
            answer["rows"] = new JsonArray(rows);
        return Reply.Json(answer);
    }

    /// <summary>One filter: dimension, operator (equals by default, notEquals, contains, notContains, includingRegex, excludingRegex) and expression.</summary>
    static bool Passes(JsonNode filter, Dictionary<string, string> values)
    {
        var value = values[(string)filter["dimension"]];
        var expression = (string)filter["expression"] ?? "";
        // The regex operators use .NET Regex syntax, while the public API reads the expression as
        // RE2.
        return ((string)filter["operator"] ?? "equals") switch
        {
            "notEquals" => !value.Equals(expression, StringComparison.OrdinalIgnoreCase),
            "contains" => value.Contains(expression, StringComparison.OrdinalIgnoreCase),
            "notContains" => !value.Contains(expression, StringComparison.OrdinalIgnoreCase),
            "includingRegex" => Regex.IsMatch(value, expression),
            "excludingRegex" => !Regex.IsMatch(value, expression),
            _ => value.Equals(expression, StringComparison.OrdinalIgnoreCase),
        };
    }

    static bool IsDay(string text) => DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

    static double Num(string text) => double.Parse(text, CultureInfo.InvariantCulture);
}
