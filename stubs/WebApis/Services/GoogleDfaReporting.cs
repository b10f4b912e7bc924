// Stand-in for the DCM/DFA Reporting API v2.8 endpoints that GoogleDFAConnector calls on
// www.googleapis.com/dfareporting/v2.8: userprofiles, userprofiles/{p}/reports (scope ALL: the
// account's, MINE: the profile's own; paged by maxResults, default data's pageSize, and pageToken),
// reports/{r}/run (POST: a new file, kept while the stand-in runs), reports/{r}/files,
// reports/{r}/files/{f}, and a file's content at its apiUrl (reports/{r}/files/{f}?alt=media): a
// CSV report computed from data/google-dfa.json's activity rows in the report's date range, grouped
// by its dimensions with its metrics summed, after DCM's header lines and "Report Fields", ending
// with a "Grand Total:" row. Requests need an access token from GoogleOAuth.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;

namespace WebApis.Services;

static class GoogleDfaReporting
{
    public static readonly string[] Hosts = { "www.googleapis.com/dfareporting/v2.8" };
    const string Root = "https://www.googleapis.com/dfareporting/v2.8/";
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "google-dfa.json")));
    /// <summary>Files made by run, by report id.</summary>
    static readonly ConcurrentDictionary<string, ConcurrentQueue<JsonObject>> RunFiles = new();

    public static Reply Handle(Req r)
    {
        if (GoogleOAuth.Check(r) is Reply refused)
            return refused;
        var parts = r.Path["/dfareporting/v2.8/".Length..].Split('/').Select(Uri.UnescapeDataString).ToArray();
        if (parts is ["userprofiles"])
            return Reply.Json(new { kind = "dfareporting#userProfileList", items = Data["profiles"].AsArray().Select(p => Tag(p, "userProfile")).ToArray() });
        if (parts is ["reports", var rid, "files", var mediaId] && r.Param("alt") == "media")
            return Report(rid) is JsonNode rep && Files(rep).FirstOrDefault(f => (string)f["id"] == mediaId) is JsonObject file
                ? new Reply(200, "text/csv", Csv(rep, file)) : NotFound();
        var profile = parts.Length > 1 && parts[0] == "userprofiles" ? Data["profiles"].AsArray().FirstOrDefault(p => (string)p["profileId"] == parts[1]) : null;
        if (profile == null)
            return GoogleOAuth.Error(403, "The current user does not have the profile " + (parts.Length > 1 ? parts[1] : ""), "insufficientPermissions");
        var report = parts.Length > 3 && parts[2] == "reports" ? Report(parts[3]) : null;
        if (report != null && (string)report["accountId"] != (string)profile["accountId"])
            report = null;
        return (r.Method, parts[2..]) switch
        {
            ("GET", ["reports"]) => Reports(r, profile),
            ("POST", ["reports", _, "run"]) when report != null => Reply.Json(Resource(report, Run(report))),
            ("GET", ["reports", _, "files"]) when report != null => Reply.Json(new { kind = "dfareporting#fileList", items = Files(report).Select(f => Resource(report, f)).ToArray() }),
            ("GET", ["reports", _, "files", var fid]) when report != null && Files(report).FirstOrDefault(f => (string)f["id"] == fid) is JsonObject file => Reply.Json(Resource(report, file)),
            _ => NotFound(),
        };
    }

    static Reply NotFound() => GoogleOAuth.Error(404, "Not Found", "notFound");

    static JsonNode Report(string id) => Data["reports"].AsArray().FirstOrDefault(x => (string)x["id"] == id);

    static JsonNode Tag(JsonNode node, string kind)
    {
        var copy = node.DeepClone().AsObject();
        copy["kind"] = "dfareporting#" + kind;
        return copy;
    }

    static Reply Reports(Req r, JsonNode profile)
    {
        var scope = r.Param("scope") ?? "MINE";
        if (scope is not ("ALL" or "MINE"))
            return GoogleOAuth.Error(400, "Invalid value for scope: " + scope, "invalidParameter");
        var all = Data["reports"].AsArray().Where(x => (string)x["accountId"] == (string)profile["accountId"] && (scope == "ALL" || (string)x["ownerProfileId"] == (string)profile["profileId"])).ToList();
        // pageToken and nextPageToken here are decimal offsets into the filtered report list,
        // where DCM's tokens are opaque strings: with 7 reports and size 5, a first page ends with
        // "5", and the second page has no token.
        int from = int.TryParse(r.Param("pageToken"), out var f) ? f : 0, size = int.TryParse(r.Param("maxResults"), out var m) ? m : (int)Data["pageSize"];
        var list = new JsonObject
        {
            ["kind"] = "dfareporting#reportList",
            ["items"] = new JsonArray(all.Skip(from).Take(size).Select(x =>
            {
                var item = Tag(x, "report").AsObject();
                foreach (var own in new[] { "files", "dimensions", "metrics", "startDate", "endDate" })
                    item.Remove(own);
                return (JsonNode)item;
            }).ToArray()),
        };
        if (from + size < all.Count)
            list["nextPageToken"] = (from + size).ToString();
        return Reply.Json(list);
    }

    static IEnumerable<JsonObject> Files(JsonNode report) =>
        report["files"].AsArray().Select(f => f.AsObject()).Concat(RunFiles.TryGetValue((string)report["id"], out var run) ? run : Enumerable.Empty<JsonObject>());

    static JsonObject Run(JsonNode report)
    {
        var id = (Files(report).Select(f => long.Parse((string)f["id"])).DefaultIfEmpty(0).Max() + 1).ToString();
        var file = new JsonObject { ["id"] = id, ["lastModifiedTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString() };
        RunFiles.GetOrAdd((string)report["id"], _ => new()).Enqueue(file);
        return file;
    }

    /// <summary>
    /// Every file gets status REPORT_AVAILABLE and format CSV here, so a file made by run can be
    /// downloaded at once, whatever format the report names. DCM's run returns a file that stays
    /// PROCESSING until the report is ready, and DCM can also make EXCEL files.
    /// </summary>
    static JsonObject Resource(JsonNode report, JsonObject file) => new()
    {
        ["kind"] = "dfareporting#file", ["id"] = (string)file["id"], ["reportId"] = (string)report["id"],
        ["fileName"] = (string)report["fileName"], ["format"] = "CSV", ["status"] = "REPORT_AVAILABLE",
        ["lastModifiedTime"] = (string)file["lastModifiedTime"],
        ["dateRange"] = new JsonObject { ["kind"] = "dfareporting#dateRange", ["startDate"] = (string)report["startDate"], ["endDate"] = (string)report["endDate"] },
        ["urls"] = new JsonObject
        {
            ["apiUrl"] = $"{Root}reports/{report["id"]}/files/{file["id"]}?alt=media",
            ["browserUrl"] = $"https://www.google.com/reporting/downloadReport/{report["id"]}/{file["id"]}",
        },
    };

    static string Csv(JsonNode report, JsonObject file)
    {
        string start = (string)report["startDate"], end = (string)report["endDate"];
        var dims = report["dimensions"].AsArray().Select(d => (string)d).ToList();
        var metrics = report["metrics"].AsArray().Select(m => (string)m).ToList();
        var rows = Data["activity"].AsArray()
            .Where(a => string.CompareOrdinal((string)a["date"], start) >= 0 && string.CompareOrdinal((string)a["date"], end) <= 0)
            .GroupBy(a => string.Join(",", dims.Select(d => (string)a[d])))
            .OrderBy(g => g.Key, StringComparer.Ordinal)
            .Select(g => (key: g.Key, sums: metrics.Select(m => g.Sum(a => (long)a[m])).ToList())).ToList();
        var csv = new StringBuilder()
            .AppendLine((string)report["name"])
            .AppendLine("Report Time:," + DateTimeOffset.FromUnixTimeMilliseconds(long.Parse((string)file["lastModifiedTime"])).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss"))
            .AppendLine($"Date Range:,{start} - {end}")
            .AppendLine()
            .AppendLine("Report Fields")
            .AppendLine(string.Join(",", dims.Concat(metrics).Select(Title)));
        foreach (var row in rows)
            csv.AppendLine(row.key + "," + string.Join(",", row.sums));
        csv.AppendLine("Grand Total:" + new string(',', dims.Count) + string.Join(",", metrics.Select((_, i) => rows.Sum(row => row.sums[i]))));
        return csv.ToString();
    }

    static string Title(string name) => char.ToUpperInvariant(name[0]) + name[1..];
}
