// Stand-in for the YouTube Analytics API v1 reports endpoint that YouTubeAnalyticsConnector
// calls (www.googleapis.com/youtube/analytics/v1/reports): the daily figures of
// data/youtube-analytics.json for the channel in ids (channel==MINE or channel==id), from
// start-date to end-date, kept by filters (dim==a,b;dim2==c), summed per value of the dimensions
// asked, with the metrics asked, sorted by sort (-name descending) and cut to max-results.
// Requests need an access token from GoogleOAuth.
using System.Text.Json.Nodes;

namespace WebApis.Services;

/// <summary>
/// Answers from a fixed JSON file read once when the class loads, after the GoogleOAuth token
/// check, so the figures never change between requests.
/// </summary>
static class YouTubeAnalytics
{
    public static readonly string[] Hosts = { "www.googleapis.com/youtube/analytics/v1" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "youtube-analytics.json")));

    public static Reply Handle(Req r)
    {
        if (GoogleOAuth.Check(r) is Reply refused)
            return refused;
        if (r.Path != "/youtube/analytics/v1/reports")
            return GoogleOAuth.Error(404, "Not Found", "notFound");
        foreach (var required in new[] { "ids", "start-date", "end-date", "metrics" })
            if (string.IsNullOrEmpty(r.Param(required)))
                return GoogleOAuth.Error(400, $"Required parameter: {required}", "required");
        var ids = r.Param("ids").Split("==");
        if (ids.Length != 2 || ids[0] != "channel")
            return GoogleOAuth.Error(403, "Forbidden", "forbidden");
        var channel = ids[1] == "MINE" ? (string)Data["mine"] : ids[1];
        var metrics = r.Param("metrics").Split(',');
        var dimensions = string.IsNullOrEmpty(r.Param("dimensions")) ? new string[0] : r.Param("dimensions").Split(',');
        var unknown = metrics.Except(Data["metrics"].AsArray().Select(m => (string)m)).Concat(dimensions.Except(Data["dimensions"].AsArray().Select(d => (string)d))).FirstOrDefault();
        if (unknown != null)
            return GoogleOAuth.Error(400, $"Unknown identifier ({unknown}) given in field parameters.{(metrics.Contains(unknown) ? "metrics" : "dimensions")}.", "invalidQuery");

        var filters = (r.Param("filters") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries).Select(f => f.Split("==")).ToArray();
        var days = Data["daily"].AsArray().Where(d => (string)d["channel"] == channel
            && string.CompareOrdinal((string)d["day"], r.Param("start-date")) >= 0 && string.CompareOrdinal((string)d["day"], r.Param("end-date")) <= 0
            && filters.All(f => f[1].Split(',').Contains(Value(d, f[0]))));
        // Every metric is summed over the grouped days as a whole number and typed INTEGER below,
        // whereas the real API averages ratio metrics such as averageViewDuration and returns some
        // as FLOAT.
        var rows = days.GroupBy(d => string.Join("\n", dimensions.Select(dim => Value(d, dim))))
            .Select(g => dimensions.Select(dim => (JsonNode)Value(g.First(), dim)).Concat(metrics.Select(m => (JsonNode)g.Sum(d => (long)d[m]))).ToArray())
            .ToList();
        var columns = dimensions.Concat(metrics).ToList();
        IOrderedEnumerable<JsonNode[]> sorted = null;
        foreach (var key in (r.Param("sort") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            var i = columns.IndexOf(key.TrimStart('-'));
            if (i < 0)
                return GoogleOAuth.Error(400, $"Unknown identifier ({key}) given in field parameters.sort.", "invalidQuery");
            Func<JsonNode[], IComparable> by = row => dimensions.Length > i ? (string)row[i] : (long)row[i];
            sorted = sorted == null ? (key[0] == '-' ? rows.OrderByDescending(by) : rows.OrderBy(by)) : key[0] == '-' ? sorted.ThenByDescending(by) : sorted.ThenBy(by);
        }
        var result = (sorted ?? (IEnumerable<JsonNode[]>)rows.OrderBy(row => string.Join("\n", row.Take(dimensions.Length)))).ToList();
        // start-index, which the real API uses to page rows, is ignored, so rows always begin at
        // the first.
        if (int.TryParse(r.Param("max-results"), out var max))
            result = result.Take(max).ToList();
        return Reply.Json(new JsonObject
        {
            ["kind"] = "youtubeAnalytics#resultTable",
            ["columnHeaders"] = new JsonArray(columns.Select(c => (JsonNode)new JsonObject
            {
                ["name"] = c, ["columnType"] = dimensions.Contains(c) ? "DIMENSION" : "METRIC", ["dataType"] = dimensions.Contains(c) ? "STRING" : "INTEGER",
            }).ToArray()),
            ["rows"] = new JsonArray(result.Select(row => (JsonNode)new JsonArray(row)).ToArray()),
        });
    }

    static string Value(JsonNode day, string dimension) => dimension == "month" ? ((string)day["day"])[..7] : (string)day[dimension];
}
