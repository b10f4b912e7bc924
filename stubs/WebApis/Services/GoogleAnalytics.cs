// Stand-in for the Google Analytics APIs that APIConnector (GoogleAnalyticsConnector) calls on
// www.googleapis.com/analytics/v3: the Management API (accounts, web properties, views (profiles),
// goals, segments, custom dimensions and metrics, unsampled reports: list, get and insert), the
// Metadata API (metadata/ga/columns, served without a token as Google does), the Core Reporting
// (data/ga), Multi-Channel Funnels (data/mcf) and Real Time (data/realtime) APIs; and the Reporting
// API v4 (POST v4/reports:batchGet) on analyticsreporting.googleapis.com. Report rows are computed
// from the daily figures of data/google-analytics.json: the figures of the view (ids=ga:N) within
// the dates asked that pass the filters and segment are grouped by the dimensions asked, their
// metrics summed (a filter on a metric applies to the sums); a dimension a figure lacks is
// "(not set)", a metric it lacks 0. Lists and reports page by start-index and max-results with a
// nextLink (v4: pageToken and pageSize). Requests need an access token from GoogleOAuth.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;

namespace WebApis.Services;

static class GoogleAnalytics
{
    public static readonly string[] Hosts = { "www.googleapis.com/analytics/v3", "analyticsreporting.googleapis.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "google-analytics.json")));
    static readonly Dictionary<string, string> ParentKeys = new() { ["accounts"] = "accountId", ["webproperties"] = "webPropertyId", ["profiles"] = "profileId" };
    static readonly JsonArray Inserted = new();

    public static Reply Handle(Req r)
    {
        var path = r.Path.TrimEnd('/');
        if (path == "/analytics/v3/metadata/ga/columns")
            return Reply.Json(new { kind = "analytics#columns", totalResults = Data["columns"].AsArray().Count, items = Data["columns"] });
        if (GoogleOAuth.Check(r) is Reply refused)
            return refused;
        if (path == "/v4/reports:batchGet" && r.Method == "POST")
            return BatchGet(r);
        var parts = path.StartsWith("/analytics/v3/") ? path["/analytics/v3/".Length..].Split('/').Select(Uri.UnescapeDataString).ToArray() : new string[0];
        if (parts is ["data", "ga" or "mcf" or "realtime"])
            return Report(r, parts[1]);
        if (parts is ["management", _, ..])
            return Management(r, parts[1..]);
        return GoogleOAuth.Error(404, "Not Found", "notFound");
    }

    /// <summary>accounts/{id}/webproperties/{id}/profiles/{id}/{collection}[/{id}] and segments; ~all takes every parent.</summary>
    static Reply Management(Req r, string[] parts)
    {
        var collection = parts[parts.Length % 2 == 1 ? ^1 : ^2];
        lock (Inserted)
        {
            var items = Data[collection]?.AsArray().Concat(collection == "unsampledReports" ? Inserted : new JsonArray()).ToList();
            if (items == null)
                return GoogleOAuth.Error(404, "Not Found", "notFound");
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                var (key, id) = (i + 2 >= parts.Length ? "id" : ParentKeys.GetValueOrDefault(parts[i], "id"), parts[i + 1]);
                if (id != "~all")
                    items = items.Where(item => (string)item[key] == id).ToList();
            }
            if (r.Method == "POST" && collection == "unsampledReports" && parts.Length % 2 == 1)
                return Insert(r, parts);
            if (parts.Length % 2 == 0)
                return items.Count == 1 ? Reply.Json(items[0]) : GoogleOAuth.Error(404, "Not Found", "notFound");
            return Page(r, "analytics#" + collection, items.Select(i => i.DeepClone()).ToArray(), new JsonObject(), "items");
        }
    }

    /// <summary>An unsampled report of the view, made from its JSON; completed at once.</summary>
    static Reply Insert(Req r, string[] parts)
    {
        JsonObject report;
        try { report = JsonNode.Parse(r.Body).AsObject(); }
        catch (Exception) { return GoogleOAuth.Error(400, "Invalid JSON payload received.", "parseError"); }
        foreach (var field in new[] { "title", "start-date", "end-date", "metrics" })
            if (string.IsNullOrEmpty((string)report[field]))
                return GoogleOAuth.Error(400, $"Field {field} is required.", "required");
        report["id"] = "u" + (Inserted.Count + 2);
        report["kind"] = "analytics#unsampledReport";
        (report["accountId"], report["webPropertyId"], report["profileId"]) = (parts[1], parts[3], parts[5]);
        // An inserted unsampled report is COMPLETED at once in this stub, unlike Google Analytics,
        // where a new unsampled report starts as PENDING and is completed later.
        report["status"] = "COMPLETED";
        report["created"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        report["updated"] = (string)report["created"];
        Inserted.Add(report);
        return Reply.Json(report.DeepClone());
    }

    /// <summary>One page of items, from start-index (1-based) for max-results, with a nextLink to the next.</summary>
    static Reply Page(Req r, string kind, JsonNode[] items, JsonObject page, string itemsName)
    {
        int start = int.TryParse(r.Param("start-index"), out var s) && s > 0 ? s : 1;
        int size = int.TryParse(r.Param("max-results"), out var m) && m > 0 ? m : 1000;
        page["kind"] = kind;
        page["totalResults"] = items.Length;
        page["startIndex"] = start;
        page["itemsPerPage"] = size;
        page[itemsName] = new JsonArray(items.Skip(start - 1).Take(size).ToArray());
        if (start - 1 + size < items.Length)
        {
            var query = HttpUtility.ParseQueryString(r.Url.Query);
            query.Remove("quotaUser");
            query["start-index"] = (start + size).ToString();
            page["nextLink"] = $"https://{r.Url.Host}{r.Path}?{query}";
        }
        return Reply.Json(page);
    }

    /// <summary>data/ga, data/mcf and data/realtime: a report of the view's figures.</summary>
    static Reply Report(Req r, string kind)
    {
        var ids = r.Param("ids") ?? "";
        var profile = Data["profiles"].AsArray().FirstOrDefault(p => "ga:" + (string)p["id"] == ids);
        if (profile == null)
            return GoogleOAuth.Error(ids == "" ? 400 : 403, ids == "" ? "Required parameter: ids" : "User does not have sufficient permissions for this profile.", ids == "" ? "required" : "insufficientPermissions");
        if (string.IsNullOrEmpty(r.Param("metrics")))
            return GoogleOAuth.Error(400, "Required parameter: metrics", "required");
        string start = null, end = null;
        if (kind != "realtime" && ((start = Day(r.Param("start-date"))) == null || (end = Day(r.Param("end-date"))) == null || string.CompareOrdinal(start, end) > 0))
            return GoogleOAuth.Error(400, "Invalid value for start-date or end-date: dates are yyyy-MM-dd, NdaysAgo, yesterday or today, the start not after the end.", "invalidParameter");
        var segment = r.Param("segment");
        var condition = segment == null ? null : segment.StartsWith("gaid::")
            ? (string)Data["segments"].AsArray().FirstOrDefault(s => (string)s["segmentId"] == segment)?["definition"] : segment;
        if (condition == null && segment != null)
            return GoogleOAuth.Error(400, $"Invalid value '{segment}' for segment parameter.", "invalidParameter");
        var (dims, mets, rows) = Compute(Data["figures"][kind][(string)profile["id"]], start, end, r.Param("dimensions"), r.Param("metrics"), r.Param("filters"), condition, null);
        rows = Sort(rows, dims, mets, r.Param("sort"));
        Func<string, JsonNode> cell = kind == "mcf" ? v => new JsonObject { ["primitiveValue"] = v } : v => v;
        // Each metric column's dataType is only INTEGER or FLOAT, chosen by whether every row's
        // value is whole. Google Analytics instead gives each metric its own type, such as
        // PERCENT, TIME or CURRENCY. containsSampledData is always false here.
        var page = new JsonObject
        {
            ["query"] = new JsonObject { ["start-date"] = start, ["end-date"] = end, ["ids"] = ids, ["dimensions"] = r.Param("dimensions"), ["metrics"] = r.Param("metrics"), ["filters"] = r.Param("filters") },
            ["profileInfo"] = new JsonObject { ["profileId"] = (string)profile["id"], ["accountId"] = (string)profile["accountId"], ["webPropertyId"] = (string)profile["webPropertyId"],
                ["internalWebPropertyId"] = (string)profile["internalWebPropertyId"], ["profileName"] = (string)profile["name"], ["tableId"] = ids },
            ["containsSampledData"] = false,
            ["columnHeaders"] = new JsonArray(dims.Select(d => (JsonNode)new JsonObject { ["name"] = d, ["columnType"] = "DIMENSION", ["dataType"] = "STRING" })
                .Concat(mets.Select((m, i) => new JsonObject { ["name"] = m, ["columnType"] = "METRIC", ["dataType"] = rows.All(row => row.m[i] % 1 == 0) ? "INTEGER" : "FLOAT" })).ToArray()),
            ["totalsForAllResults"] = new JsonObject(mets.Select((m, i) => KeyValuePair.Create(m, (JsonNode)Num(rows.Sum(row => row.m[i]))))),
        };
        if (kind == "realtime")
            page.Remove("query");
        var items = rows.Select(row => (JsonNode)new JsonArray(row.d.Concat(row.m.Select(Num)).Select(cell).ToArray())).ToArray();
        return Page(r, kind == "realtime" ? "analytics#realtimeData" : kind == "mcf" ? "analytics#mcfData" : "analytics#gaData", items, page, "rows");
    }

    /// <summary>Reporting API v4: each report request (one object or a list) over its view, date range and segments.</summary>
    static Reply BatchGet(Req r)
    {
        JsonNode body;
        try { body = JsonNode.Parse(r.Body); }
        catch (Exception) { return GoogleOAuth.Error(400, "Invalid JSON payload received.", "parseError"); }
        var reports = new JsonArray();
        foreach (var q in List(body["reportRequests"]))
        {
            var figures = Data["figures"]["ga"][(string)q["viewId"] ?? ""];
            if (Data["profiles"].AsArray().All(p => (string)p["id"] != (string)q["viewId"]))
                return GoogleOAuth.Error(403, "User does not have sufficient permissions for this profile.", "insufficientPermissions");
            // Only the first date range is used. The Reporting API v4 accepts up to two ranges and
            // gives each row one metric value set per range.
            var range = List(q["dateRanges"]).FirstOrDefault();
            var (start, end) = range == null ? (Day("7daysAgo"), Day("yesterday")) : (Day((string)range["startDate"]), Day((string)range["endDate"]));
            if (start == null || end == null || string.CompareOrdinal(start, end) > 0)
                return GoogleOAuth.Error(400, "Invalid dateRanges: dates are yyyy-MM-dd, the start not after the end.", "invalidParameter");
            var dimensions = string.Join(",", List(q["dimensions"]).Select(d => (string)(d["name"] ?? d["dimension"])));
            var metrics = string.Join(",", List(q["metrics"]).Select(m => (string)m["expression"]));
            if (metrics == "")
                return GoogleOAuth.Error(400, "Selected dimensions and metrics cannot be queried together: a report needs at least one metric.", "badRequest");
            var segments = List(q["segments"]).Select(s => Data["segments"].AsArray().FirstOrDefault(d => (string)d["segmentId"] == (string)s["segmentId"])).ToList();
            if (segments.Contains(null))
                return GoogleOAuth.Error(400, "Invalid segmentId.", "invalidParameter");
            string[] dims = null, mets = null;
            var rows = new List<(string[] d, double[] m)>();
            foreach (var segment in segments.DefaultIfEmpty(null))
            {
                // Filters are passed as null here, so a request's filtersExpression,
                // dimensionFilterClauses and metricFilterClauses are ignored. The Reporting API v4
                // applies them.
                var part = Compute(figures, start, end, dimensions, metrics, null, (string)segment?["definition"], (string)segment?["name"]);
                (dims, mets) = (part.dims, part.mets);
                rows.AddRange(part.rows);
            }
            // The request's orderBys are never read, so rows are always ordered by their
            // dimensions. The Reporting API v4 sorts by the orderBys given.
            rows = Sort(rows, dims, mets, null);
            int from = int.TryParse((string)q["pageToken"], out var t) ? t : 0;
            int size = int.TryParse(q["pageSize"]?.ToString(), out var z) && z > 0 ? z : 1000;
            // Every metric header entry has type INTEGER, unlike the Reporting API v4, which
            // reports each metric's own type, such as FLOAT, PERCENT, TIME or CURRENCY.
            var report = new JsonObject
            {
                ["columnHeader"] = new JsonObject
                {
                    ["dimensions"] = new JsonArray(dims.Select(d => (JsonNode)d).ToArray()),
                    ["metricHeader"] = new JsonObject { ["metricHeaderEntries"] = new JsonArray(mets.Select(m => (JsonNode)new JsonObject { ["name"] = m, ["type"] = "INTEGER" }).ToArray()) },
                },
                ["data"] = new JsonObject
                {
                    ["rows"] = new JsonArray(rows.Skip(from).Take(size).Select(row => (JsonNode)new JsonObject
                    {
                        ["dimensions"] = new JsonArray(row.d.Select(v => (JsonNode)v).ToArray()),
                        ["metrics"] = new JsonArray(new JsonObject { ["values"] = new JsonArray(row.m.Select(v => (JsonNode)Num(v)).ToArray()) }),
                    }).ToArray()),
                    ["totals"] = new JsonArray(new JsonObject { ["values"] = new JsonArray(mets.Select((m, i) => (JsonNode)Num(rows.Sum(row => row.m[i]))).ToArray()) }),
                    ["rowCount"] = rows.Count,
                },
            };
            if (from + size < rows.Count)
                report["nextPageToken"] = (from + size).ToString();
            reports.Add(report);
        }
        return Reply.Json(new JsonObject { ["reports"] = reports });
    }

    /// <summary>
    /// The figures between start and end (inclusive; none for real time) that pass the filters and
    /// the segment's condition, grouped by the dimensions with their metrics summed; a filter on a
    /// metric is applied to the sums. ga:date, ga:year and ga:month come from a figure's date,
    /// ga:segment is segmentName.
    /// </summary>
    static (string[] dims, string[] mets, List<(string[] d, double[] m)> rows) Compute(JsonNode figures, string start, string end,
        string dimensions, string metrics, string filters, string segmentCondition, string segmentName)
    {
        var dims = Names(dimensions);
        var mets = Names(metrics);
        var known = figures == null ? new string[0] : figures["metrics"].AsArray().Select(m => (string)m).ToArray();
        bool isMetric(string name) => mets.Contains(name) || known.Contains(name);
        var condition = segmentCondition == null ? null : Regex.Replace(segmentCondition, "^(sessions|users)::condition::", "");
        var names = figures == null ? new string[0] : figures["dimensions"].AsArray().Select(n => (string)n).Concat(known).ToArray();
        var groups = new Dictionary<string, (string[] d, double[] m)>();
        foreach (var row in figures?["rows"].AsArray() ?? new JsonArray())
        {
            var values = names.Select((n, i) => KeyValuePair.Create(n, row[i].ToString())).ToDictionary();
            var date = values.GetValueOrDefault("date");
            if (date != null && start != null && (string.CompareOrdinal(date, start) < 0 || string.CompareOrdinal(date, end) > 0))
                continue;
            if (date != null)
                foreach (var prefix in new[] { "ga:", "mcf:" })
                    (values[prefix + "date"], values[prefix + "year"], values[prefix + "month"]) = (date.Replace("-", ""), date[..4], date[5..7]);
            if (segmentName != null)
                values["ga:segment"] = segmentName;
            if (!Passes(filters, values, name => !isMetric(name)) || !string.IsNullOrEmpty(condition) && !Passes(condition, values, _ => true))
                continue;
            var d = dims.Select(n => values.GetValueOrDefault(n, "(not set)")).ToArray();
            var key = string.Join("\u0001", d);
            var sums = groups.TryGetValue(key, out var g) ? g.m : new double[mets.Length];
            for (int i = 0; i < mets.Length; i++)
                sums[i] += double.TryParse(values.GetValueOrDefault(mets[i]), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
            groups[key] = (d, sums);
        }
        var rows = groups.Values.Where(g => Passes(filters, mets.Select((m, i) => KeyValuePair.Create(m, Num(g.m[i]))).ToDictionary(), isMetric)).ToList();
        return (dims, mets, rows);
    }

    /// <summary>
    /// Whether the values pass a filter: expressions joined by ';' (and) of expressions joined by
    /// ',' (or), each name, operator (== != =@ !@ =~ !~ &gt; &lt; &gt;= &lt;=) and value. Expressions
    /// on names that applies rejects pass.
    /// </summary>
    static bool Passes(string filter, Dictionary<string, string> values, Func<string, bool> applies)
    {
        if (string.IsNullOrEmpty(filter))
            return true;
        return filter.Split(';').All(any => any.Split(',').Any(expression =>
        {
            var m = Regex.Match(expression.Trim(), "^([a-z]+:[A-Za-z0-9]+)(==|!=|=@|!@|=~|!~|>=|<=|>|<)(.*)$");
            // An expression that does not match the name, operator, value pattern passes here
            // instead of failing. Google Analytics refuses an invalid filters parameter with a 400
            // error.
            if (!m.Success || !applies(m.Groups[1].Value))
                return true;
            var value = values.GetValueOrDefault(m.Groups[1].Value, "(not set)");
            var operand = m.Groups[3].Value.Replace("\\,", ",").Replace("\\;", ";");
            double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var a);
            double.TryParse(operand, NumberStyles.Float, CultureInfo.InvariantCulture, out var b);
            return m.Groups[2].Value switch
            {
                "==" => value == operand,
                "!=" => value != operand,
                "=@" => value.Contains(operand, StringComparison.OrdinalIgnoreCase),
                "!@" => !value.Contains(operand, StringComparison.OrdinalIgnoreCase),
                "=~" => Regex.IsMatch(value, operand, RegexOptions.IgnoreCase),
                "!~" => !Regex.IsMatch(value, operand, RegexOptions.IgnoreCase),
                ">" => a > b,
                "<" => a < b,
                ">=" => a >= b,
                _ => a <= b,
            };
        }));
    }

    /// <summary>By sort ("-ga:sessions,ga:source": a minus for descending), else by the dimensions.</summary>
    static List<(string[] d, double[] m)> Sort(List<(string[] d, double[] m)> rows, string[] dims, string[] mets, string sort)
    {
        IOrderedEnumerable<(string[] d, double[] m)> sorted = rows.OrderBy(_ => 0);
        foreach (var key in sort != null ? Names(sort) : dims)
        {
            var name = key.TrimStart('-');
            int di = Array.IndexOf(dims, name), mi = Array.IndexOf(mets, name);
            Func<(string[] d, double[] m), IComparable> by = di >= 0 ? row => row.d[di] : mi >= 0 ? row => row.m[mi] : _ => 0;
            sorted = key.StartsWith('-') ? sorted.ThenByDescending(by) : sorted.ThenBy(by);
        }
        return sorted.ToList();
    }

    /// <summary>A date as yyyy-MM-dd, from that form, today, yesterday or NdaysAgo; null when it is none of them.</summary>
    static string Day(string text)
    {
        var m = Regex.Match(text ?? "", "^(\\d+)daysAgo$");
        DateTime d;
        if (text == "today" || text == "yesterday" || m.Success)
            d = DateTime.Today.AddDays(text == "today" ? 0 : text == "yesterday" ? -1 : -int.Parse(m.Groups[1].Value));
        else if (!DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
            return null;
        return d.ToString("yyyy-MM-dd");
    }

    static string[] Names(string list) => (list ?? "").Split(',').Select(n => n.Trim()).Where(n => n != "").ToArray();

    static string Num(double v) => Math.Round(v, 4).ToString(CultureInfo.InvariantCulture);

    /// <summary>A JSON list, a single object as a list of one, or none.</summary>
    static JsonNode[] List(JsonNode node) => node is JsonArray a ? a.Where(n => n != null).ToArray() : node == null ? new JsonNode[0] : new[] { node };
}
