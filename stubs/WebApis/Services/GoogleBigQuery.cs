// Stand-in for the BigQuery API v2 endpoints that GoogleBigQueryConnector calls on
// www.googleapis.com/bigquery/v2: projects, projects/{p}/datasets, .../datasets/{d}/tables (paged by
// maxResults and pageToken), .../tables/{t} (with its schema), POST projects/{p}/queries and GET
// projects/{p}/queries/{jobId} (the rest of a result, by pageToken). A query runs over the small
// tables of data/google-bigquery.json in one form: SELECT * or columns FROM a table (legacy
// [project:dataset.table], standard `project.dataset.table` or dataset.table) with optional WHERE
// column op literal [AND ...], ORDER BY column [ASC|DESC] and LIMIT n; anything else is refused
// with BigQuery's invalidQuery error. A result page holds at most maxResults rows and the data's
// pageRowLimit (as BigQuery caps a response's size); the job id carries the query, so later pages
// are computed again. Requests need an access token from GoogleOAuth.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class GoogleBigQuery
{
    public static readonly string[] Hosts = { "www.googleapis.com/bigquery/v2" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "google-bigquery.json")));

    public static Reply Handle(Req r)
    {
        if (GoogleOAuth.Check(r) is Reply refused)
            return refused;
        var parts = r.Path["/bigquery/v2/".Length..].Split('/').Select(Uri.UnescapeDataString).ToArray();
        if (parts is ["projects"])
            return List(r, "projectList", "projects", Projects.Select(p => (JsonNode)new JsonObject
            {
                ["kind"] = "bigquery#project", ["id"] = (string)p["id"], ["numericId"] = (string)p["numericId"],
                ["projectReference"] = new JsonObject { ["projectId"] = (string)p["id"] }, ["friendlyName"] = (string)p["friendlyName"],
            }));
        var project = parts.Length > 1 && parts[0] == "projects" ? Projects.FirstOrDefault(p => (string)p["id"] == parts[1]) : null;
        if (project == null)
            return GoogleOAuth.Error(404, "Not found: Project " + (parts.Length > 1 ? parts[1] : ""), "notFound");
        var pid = (string)project["id"];
        var datasets = project["datasets"].AsObject();
        switch (parts[2..])
        {
            case ["datasets"]:
                return List(r, "datasetList", "datasets", datasets.Select(d => (JsonNode)new JsonObject
                {
                    ["kind"] = "bigquery#dataset", ["id"] = $"{pid}:{d.Key}",
                    ["datasetReference"] = new JsonObject { ["datasetId"] = d.Key, ["projectId"] = pid },
                }));
            case ["datasets", var ds, "tables"] when datasets[ds] != null:
                return List(r, "tableList", "tables", datasets[ds].AsObject().Select(t => (JsonNode)new JsonObject
                {
                    ["kind"] = "bigquery#table", ["id"] = $"{pid}:{ds}.{t.Key}", ["type"] = "TABLE",
                    ["tableReference"] = new JsonObject { ["projectId"] = pid, ["datasetId"] = ds, ["tableId"] = t.Key },
                }));
            case ["datasets", var ds, "tables", var tid] when datasets[ds] is JsonNode dsNode && dsNode[tid] is JsonNode table:
                return Reply.Json(new JsonObject
                {
                    ["kind"] = "bigquery#table", ["id"] = $"{pid}:{ds}.{tid}", ["type"] = "TABLE",
                    ["tableReference"] = new JsonObject { ["projectId"] = pid, ["datasetId"] = ds, ["tableId"] = tid },
                    ["schema"] = new JsonObject { ["fields"] = table["schema"].DeepClone() },
                    ["numRows"] = table["rows"].AsArray().Count.ToString(),
                });
            case ["queries"] when r.Method == "POST":
                // A body that is not JSON makes JsonNode.Parse throw here, whereas BigQuery
                // answers with a 400 parse error.
                var body = JsonNode.Parse(r.Body);
                var job = new JsonObject { ["query"] = (string)body["query"], ["useLegacySql"] = (bool?)body["useLegacySql"] ?? true };
                return Query(r, pid, job, 0, (int?)body["maxResults"]);
            case ["queries", var jobId] when jobId.StartsWith("job_"):
                var saved = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromHexString(jobId[4..]))).AsObject();
                return Query(r, pid, saved, int.TryParse(r.Param("pageToken"), out var from) ? from : 0, int.TryParse(r.Param("maxResults"), out var max) ? max : null);
        }
        return GoogleOAuth.Error(404, "Not found: " + r.Path, "notFound");
    }

    static IEnumerable<JsonNode> Projects => Data["projects"].AsArray();

    /// <summary>A list resource, paged by maxResults (default 50) and pageToken (the offset).</summary>
    static Reply List(Req r, string kind, string name, IEnumerable<JsonNode> items)
    {
        var all = items.ToList();
        int from = int.TryParse(r.Param("pageToken"), out var f) ? f : 0, size = int.TryParse(r.Param("maxResults"), out var m) ? m : 50;
        var list = new JsonObject { ["kind"] = "bigquery#" + kind, ["totalItems"] = all.Count, [name] = new JsonArray(all.Skip(from).Take(size).ToArray()) };
        if (from + size < all.Count)
            list["nextPageToken"] = (from + size).ToString();
        return Reply.Json(list);
    }

    static readonly Regex Select = new(@"^\s*SELECT\s+(?<cols>.+?)\s+FROM\s+(?<table>\[[^\]]+\]|`[^`]+`|[\w.:-]+)(?:\s+WHERE\s+(?<where>.+?))?" +
        @"(?:\s+ORDER\s+BY\s+(?<order>\w+)(?:\s+(?<dir>ASC|DESC))?)?(?:\s+LIMIT\s+(?<limit>\d+))?\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    static readonly Regex Condition = new(@"^(?<col>\w+)\s*(?<op>=|!=|<>|<=|>=|<|>)\s*(?<value>'[^']*'|""[^""]*""|-?\d+(?:\.\d+)?|TRUE|FALSE)$", RegexOptions.IgnoreCase);

    /// <summary>Runs the job's query and answers the page of its result from row `from`.</summary>
    static Reply Query(Req r, string pid, JsonObject job, int from, int? maxResults)
    {
        var sql = (string)job["query"] ?? "";
        var legacy = (bool)job["useLegacySql"];
        var m = Select.Match(sql);
        if (!m.Success)
            return Invalid("Syntax error: the query is not of the form SELECT ... FROM ... [WHERE ...] [ORDER BY ...] [LIMIT n].");
        var name = m.Groups["table"].Value;
        var reference = legacy ? Regex.Match(name, @"^\[(?:(?<p>[\w-]+):)?(?<d>\w+)\.(?<t>\w+)\]$") : Regex.Match(name, @"^`?(?:(?<p>[\w-]+)\.)?(?<d>\w+)\.(?<t>\w+)`?$");
        if (!reference.Success)
            return Invalid($"Invalid table name: {name}" + (legacy ? " [Try using standard SQL]." : ""));
        var project = reference.Groups["p"].Success ? reference.Groups["p"].Value : pid;
        var table = Projects.FirstOrDefault(p => (string)p["id"] == project)?["datasets"]?[reference.Groups["d"].Value]?[reference.Groups["t"].Value];
        if (table == null)
            return GoogleOAuth.Error(404, $"Not found: Table {project}:{reference.Groups["d"].Value}.{reference.Groups["t"].Value}", "notFound");

        var fields = table["schema"].AsArray().ToList();
        int Column(string col) => fields.FindIndex(f => string.Equals((string)f["name"], col, StringComparison.OrdinalIgnoreCase));
        var cols = m.Groups["cols"].Value.Trim() == "*" ? Enumerable.Range(0, fields.Count).ToList() : m.Groups["cols"].Value.Split(',').Select(c => Column(c.Trim())).ToList();
        if (cols.Contains(-1))
            return Invalid("Unrecognized name: " + m.Groups["cols"].Value.Split(',').Select(c => c.Trim()).First(c => Column(c) < 0));
        var rows = table["rows"].AsArray().Select(row => row.AsArray().Select(v => v?.ToString()).ToArray()).ToList();
        if (m.Groups["where"].Success)
            foreach (var part in Regex.Split(m.Groups["where"].Value.Trim(), @"\s+AND\s+", RegexOptions.IgnoreCase))
            {
                var c = Condition.Match(part.Trim());
                var i = c.Success ? Column(c.Groups["col"].Value) : -1;
                if (i < 0)
                    return Invalid("Unsupported or unrecognized condition: " + part.Trim());
                var value = c.Groups["value"].Value.Trim('\'', '"');
                rows = rows.Where(row => Holds(Compare(row[i], value), c.Groups["op"].Value)).ToList();
            }
        if (m.Groups["order"].Success)
        {
            var i = Column(m.Groups["order"].Value);
            if (i < 0)
                return Invalid("Unrecognized name: " + m.Groups["order"].Value);
            rows.Sort((a, b) => Compare(a[i], b[i]));
            if (m.Groups["dir"].Value.Equals("DESC", StringComparison.OrdinalIgnoreCase))
                rows.Reverse();
        }
        if (m.Groups["limit"].Success)
            rows = rows.Take(int.Parse(m.Groups["limit"].Value)).ToList();

        var size = Math.Min(maxResults ?? int.MaxValue, (int)Data["pageRowLimit"]);
        var jobId = "job_" + Convert.ToHexStringLower(Encoding.UTF8.GetBytes(job.ToJsonString()));
        var page = new JsonObject
        {
            ["kind"] = "bigquery#queryResponse",
            ["schema"] = new JsonObject { ["fields"] = new JsonArray(cols.Select(i => fields[i].DeepClone()).ToArray()) },
            ["jobReference"] = new JsonObject { ["projectId"] = pid, ["jobId"] = jobId },
            ["totalRows"] = rows.Count.ToString(),
            ["rows"] = new JsonArray(rows.Skip(from).Take(size).Select(row => (JsonNode)new JsonObject
            {
                ["f"] = new JsonArray(cols.Select(i => (JsonNode)new JsonObject { ["v"] = row[i] }).ToArray()),
            }).ToArray()),
            ["jobComplete"] = true,
            ["cacheHit"] = false,
        };
        if (from + size < rows.Count)
            page["pageToken"] = (from + size).ToString();
        return Reply.Json(page);
    }

    /// <summary>
    /// Two values that both parse as numbers are compared numerically, and all other values are
    /// compared without regard to case. So WHERE name = 'abc' also keeps a row whose name is 'ABC',
    /// whereas BigQuery compares STRING values case-sensitively.
    /// </summary>
    static int Compare(string a, string b) =>
        double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out var y)
            ? x.CompareTo(y) : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);

    static bool Holds(int cmp, string op) => op switch
    {
        "=" => cmp == 0, "!=" or "<>" => cmp != 0, "<" => cmp < 0, "<=" => cmp <= 0, ">" => cmp > 0, _ => cmp >= 0,
    };

    static Reply Invalid(string message) => GoogleOAuth.Error(400, message, "invalidQuery");
}
