// Stand-in for the Adobe Analytics (Omniture) REST API 1.3/1.4 that AdobeAnalyticsConnector
// calls: POST https://{environment}/admin/{version}/rest/?method=... with a JSON body, signed by an
// X-WSSE UsernameToken header whose PasswordDigest, base64(sha1(nonce + created + secret)), is
// checked against the user's secret in data/adobeanalytics.json. It answers the Company,
// ReportSuite, Report and DataWarehouse methods the connector names, and the data warehouse file
// (GET /dw/{id}.csv). Report rows are computed from the report suite's daily figures for the
// description's metrics and dates. A queued report is not ready the first time it is asked for
// (Report.GetQueue lists it, Report.Get answers report_not_ready), then ready.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

/// <summary>
/// Handle first authenticates the X-WSSE header through SignedInUser, serves the data warehouse CSV
/// by its path, then dispatches on the method parameter. Queued requests share the Queue
/// dictionary, keyed by ids from an interlocked counter. Each entry's Asked flag moves once from
/// false to true, set either by Report.GetQueue or by the first Report.Get. Rows and Report build
/// answers from the report suite's daily figures, and Check must accept the description before
/// either runs.
/// </summary>
static class AdobeAnalytics
{
    public static readonly string[] Hosts = { "api.omniture.com", "api2.omniture.com", "api3.omniture.com", "api4.omniture.com", "api5.omniture.com", "beta-api.omniture.com", "beta-api2.omniture.com", "api-sbx1.omniture.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "adobeanalytics.json")));
    static IEnumerable<JsonNode> Suites => Data["report_suites"].AsArray();
    /// <summary>Queued reports and data warehouse requests by id: the description and whether it has been asked for once.</summary>
    static readonly ConcurrentDictionary<int, (JsonNode Description, string User, bool Asked)> Queue = new();
    static int _lastId = 1000;

    public static Reply Handle(Req r)
    {
        var user = SignedInUser(r);
        if (user == null)
            return Error(401, "Bad Request", "Unable to validate authentication.");
        if (Regex.Match(r.Path, @"^/dw/(\d+)\.csv$") is { Success: true } dw)
            return Queue.TryGetValue(int.Parse(dw.Groups[1].Value), out var q)
                ? Reply.Text(200, "Date," + string.Join(",", Metrics(q.Description)) + "\n" + string.Join("", Rows(q.Description).Select(x => $"{x.Date},{string.Join(",", x.Counts)}\n")))
                : Error(404, "file_not_found", "No such file.");
        var body = string.IsNullOrWhiteSpace(r.Body) ? new JsonObject() : JsonNode.Parse(r.Body);
        var suites = (body as JsonObject)?["rsid_list"]?.AsArray().Select(id => Suites.FirstOrDefault(s => (string)s["rsid"] == (string)id)).ToList();
        if (suites?.Contains(null) == true)
            return Error(400, "report_suite_not_found", "Report suite not found.");
        switch (r.Param("method"))
        {
            case "Company.GetVersionAccess": return Reply.Json(new[] { "1.4", "1.3" });
            case "Company.GetEndpoint": return Reply.Json($"https://{r.Url.Host}/admin/1.4/rest/");
            case "Company.GetTokenCount": return Reply.Json((int)Data["token_count"] - Queue.Count);
            case "Company.GetReportSuites": return Reply.Json(new { report_suites = Suites.Select(s => new { rsid = (string)s["rsid"], site_title = (string)s["site_title"] }) });
            case "ReportSuite.GetEvars": return PerSuite(suites, "evars", s => s["evars"]);
            case "ReportSuite.GetAvailableElements":
                return PerSuite(suites, "available_elements", s => new JsonArray(s["elements"].AsArray().Select(e => (JsonNode)new JsonObject { ["element_name"] = (string)e["id"], ["display_name"] = (string)e["name"] }).ToArray()));
            case "ReportSuite.GetAvailableMetrics":
                return PerSuite(suites, "available_metrics", s => new JsonArray(s["metrics"].AsArray().Select(m => (JsonNode)new JsonObject { ["metric_name"] = (string)m["id"], ["display_name"] = (string)m["name"] }).ToArray()));
            case "ReportSuite.GetSegments":
                return Reply.Json(new JsonArray(suites.Select(s => (JsonNode)new JsonObject { ["rsid"] = (string)s["rsid"], ["sc_segments"] = s["sc_segments"].DeepClone(), ["segments"] = s["segments"].DeepClone() }).ToArray()));
            case "Report.GetElements" or "Report.GetMetrics":
                var suite = Suites.FirstOrDefault(s => (string)s["rsid"] == (string)body["reportSuiteID"]);
                return suite == null ? Error(400, "report_suite_not_found", "Report suite not found.") : Reply.Json(suite[r.Param("method") == "Report.GetElements" ? "elements" : "metrics"]);
            case "Report.Run" or "Report.Queue" or "DataWarehouse.Request":
                var description = body["reportDescription"];
                var bad = Check(description);
                if (bad != null)
                    return Error(400, "element_invalid", bad);
                if (r.Param("method") == "Report.Run")
                    return Reply.Json(new { report = Report(description, "realtime") });
                var id = Interlocked.Increment(ref _lastId);
                Queue[id] = (description.DeepClone(), user, false);
                return r.Param("method") == "Report.Queue" ? Reply.Json(new { reportID = id }) : Reply.Json(id);
            case "Report.GetQueue":
                var waiting = Queue.Where(q => !q.Value.Asked).OrderBy(q => q.Key).ToList();
                foreach (var q in waiting)
                    Queue[q.Key] = q.Value with { Asked = true };
                // Type, queue time, priority and estimate are the same fixed values here for every
                // waiting entry, whereas the service reports each queued request's own report type
                // and the time it was queued.
                return Reply.Json(waiting.Select(q => new { reportID = q.Key, type = "trended", queue_time = "2024-05-10 10:00:00", status = "waiting", priority = 0, estimate = 1, user = q.Value.User }));
            case "Report.Get" or "DataWarehouse.CheckRequest" or "DataWarehouse.GetReportData":
                if (!int.TryParse((string)(body["reportID"] ?? body["Request_Id"]), out var key) || !Queue.TryGetValue(key, out var queued))
                    return Error(400, "report_not_found", "Report not found.");
                if (r.Param("method") == "DataWarehouse.CheckRequest")
                    return Reply.Json(new { status = "Completed", message = "", filesize = Rows(queued.Description).Count() * 20, data_url = $"https://{r.Url.Host}/dw/{key}.csv" });
                if (r.Param("method") == "DataWarehouse.GetReportData")
                    return Reply.Json(new JsonObject
                    {
                        ["page"] = 0,
                        ["rows"] = new JsonArray(Rows(queued.Description).Select(x =>
                        {
                            var row = new JsonObject { ["date"] = x.Date };
                            foreach (var (m, n) in Metrics(queued.Description).Zip(x.Counts)) row[m] = n;
                            return (JsonNode)row;
                        }).Append(new JsonObject()).ToArray()),
                    });
                if (!queued.Asked)
                {
                    Queue[key] = queued with { Asked = true };
                    return Error(400, "report_not_ready", "Report not ready");
                }
                return Reply.Json(new { report = Report(queued.Description, "trended") });
        }
        return Error(400, "method_not_found", "Method not found: " + r.Param("method"));
    }

    /// <summary>The user whose X-WSSE digest matches their secret, else null.</summary>
    static string SignedInUser(Req r)
    {
        var fields = Regex.Matches(r.Header("X-WSSE") ?? "", @"(\w+)=""([^""]*)""").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        if (!fields.TryGetValue("Username", out var user) || Data["users"][user] is not JsonNode secret || !fields.ContainsKey("Nonce") || !fields.ContainsKey("Created"))
            return null;
        var nonce = Encoding.UTF8.GetString(Convert.FromBase64String(fields["Nonce"]));
        var digest = Convert.ToBase64String(SHA1.HashData(Encoding.UTF8.GetBytes(nonce + fields["Created"] + (string)secret)));
        return digest == fields.GetValueOrDefault("PasswordDigest") ? user : null;
    }

    static Reply PerSuite(List<JsonNode> suites, string name, Func<JsonNode, JsonNode> items) =>
        Reply.Json(new JsonArray((suites ?? []).Select(s => (JsonNode)new JsonObject { ["rsid"] = (string)s["rsid"], ["site_title"] = (string)s["site_title"], [name] = items(s).DeepClone() }).ToArray()));

    static string[] Metrics(JsonNode d) => d["metrics"]?.AsArray().Select(m => (string)m["id"]).ToArray() ?? [];

    /// <summary>Null when the description names a known suite and its metrics, else what is wrong.</summary>
    static string Check(JsonNode d)
    {
        var suite = Suites.FirstOrDefault(s => (string)s["rsid"] == (string)d?["reportSuiteID"]);
        if (suite == null) return "Report suite not found: " + d?["reportSuiteID"];
        var unknown = Metrics(d).FirstOrDefault(m => !suite["metrics"].AsArray().Any(x => (string)x["id"] == m));
        return Metrics(d).Length == 0 ? "No metrics given" : unknown != null ? "Metric not valid: " + unknown : null;
    }

    /// <summary>The suite's days from dateFrom to dateTo (or date), with each metric's figure.</summary>
    static IEnumerable<(string Date, long[] Counts)> Rows(JsonNode d)
    {
        var suite = Suites.First(s => (string)s["rsid"] == (string)d["reportSuiteID"]);
        string from = (string)d["dateFrom"] ?? (string)d["date"] ?? "0000", to = (string)d["dateTo"] ?? (string)d["date"] ?? "9999";
        return suite["daily"].AsObject().Where(day => string.CompareOrdinal(day.Key, from) >= 0 && string.CompareOrdinal(day.Key, to) <= 0)
            .OrderBy(day => day.Key).Select(day => (day.Key, Metrics(d).Select(m => (long?)day.Value[m] ?? 0).ToArray()));
    }

    static JsonObject Report(JsonNode d, string type)
    {
        var rows = Rows(d).ToList();
        var suite = Suites.First(s => (string)s["rsid"] == (string)d["reportSuiteID"]);
        return new JsonObject
        {
            ["type"] = type,
            ["reportSuite"] = new JsonObject { ["id"] = (string)suite["rsid"], ["name"] = (string)suite["site_title"] },
            ["metrics"] = new JsonArray(Metrics(d).Select(m => (JsonNode)new JsonObject { ["id"] = m, ["name"] = (string)suite["metrics"].AsArray().First(x => (string)x["id"] == m)["name"] }).ToArray()),
            ["data"] = new JsonArray(rows.Select(x =>
            {
                var day = DateOnly.Parse(x.Date);
                return (JsonNode)new JsonObject
                {
                    ["name"] = day.ToString("ddd. d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture), ["year"] = day.Year, ["month"] = day.Month, ["day"] = day.Day,
                    ["counts"] = new JsonArray(x.Counts.Select(n => (JsonNode)n.ToString()).ToArray()),
                };
            }).ToArray()),
            ["totals"] = new JsonArray(Metrics(d).Select((m, i) => (JsonNode)rows.Sum(x => x.Counts[i]).ToString()).ToArray()),
        };
    }

    static Reply Error(int status, string error, string description) => Reply.Json(new { error, error_description = description, error_uri = (string)null }, status);
}
