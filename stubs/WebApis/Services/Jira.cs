// Stand-in for a JIRA server's REST API v2 as JIRAConnector calls it, on the host name
// jira.garvo.test: myself, project, search (jql with startAt/maxResults paging), issue/{key}/worklog,
// issue/{key}/comment and issue/{key}?expand=changelog. Basic auth is checked against the users of
// data/jira.json. The JQL evaluated is clauses joined by AND, each "field op value" with op one of
// = != > < >= <= and field one of project, key, status, assignee, created, updated (dates as
// "yyyy/MM/dd" or "yyyy-MM-dd"). Lists come in pages of maxResults (2 by default).
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

/// <summary>
/// Authenticates every call by matching the decoded Basic header to a user, then routes the
/// request. Issue paths, given by key or id with an optional worklog or comment suffix, resolve to
/// the stored issue first. search fails the whole request on the first JQL clause that Matches
/// can't read, and every list is paged through PageOf.
/// </summary>
static class Jira
{
    public static readonly string[] Hosts = { "jira.garvo.test" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "jira.json")));
    static IEnumerable<JsonNode> Issues => Data["issues"].AsArray();

    public static Reply Handle(Req r)
    {
        var auth = r.Header("Authorization") ?? "";
        var pair = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])).Split(':', 2) : null;
        var user = Data["users"].AsArray().FirstOrDefault(u => pair?.Length == 2 && (string)u["name"] == pair[0] && (string)u["password"] == pair[1]);
        if (user == null)
            return Reply.Json(new { errorMessages = new[] { "You are not authenticated. Authentication required to perform this operation." }, errors = new { } }, 401);
        var m = Regex.Match(r.Path, "^/rest/api/2/issue/([^/]+)(/worklog|/comment)?$");
        var issue = m.Success ? Issues.FirstOrDefault(i => (string)i["key"] == m.Groups[1].Value || (string)i["id"] == m.Groups[1].Value) : null;
        if (m.Success && issue == null)
            return Reply.Json(new { errorMessages = new[] { "Issue Does Not Exist" }, errors = new { } }, 404);
        switch (m.Success ? "issue" + m.Groups[2].Value : r.Path)
        {
            case "/rest/api/2/myself":
                return Reply.Json(new { name = (string)user["name"], key = (string)user["name"], displayName = (string)user["displayName"], emailAddress = (string)user["emailAddress"], active = true });
            case "/rest/api/2/project":
                return Reply.Json(Data["projects"].AsArray().Select(p => new
                {
                    id = (string)p["id"], key = (string)p["key"], name = (string)p["name"], projectTypeKey = (string)p["projectTypeKey"],
                    self = $"https://{r.Url.Host}/rest/api/2/project/{p["id"]}",
                }));
            case "/rest/api/2/search":
                var found = new List<JsonNode>();
                foreach (var i in Issues)
                {
                    var match = Matches(i, r.Param("jql") ?? "");
                    if (match == null)
                        return Reply.Json(new { errorMessages = new[] { "Error in the JQL Query: " + r.Param("jql") }, errors = new { } }, 400);
                    if (match.Value) found.Add(Issue(r, i));
                }
                return Page(r, "issues", found, new JsonObject { ["expand"] = "names,schema" });
            case "issue/worklog":
                return Page(r, "worklogs", issue["worklogs"].AsArray().Select((w, n) => (JsonNode)new JsonObject
                {
                    // timeSpent comes out as decimal hours such as 1.5h, where JIRA writes units
                    // such as 1h 30m.
                    ["id"] = $"{issue["id"]}{n}", ["author"] = Person((string)w["author"]), ["comment"] = (string)w["comment"], ["started"] = Time(w["started"]),
                    ["timeSpentSeconds"] = (int)w["timeSpentSeconds"], ["timeSpent"] = $"{(int)w["timeSpentSeconds"] / 3600.0:0.##}h", ["issueId"] = (string)issue["id"],
                }).ToList());
            case "issue/comment":
                return Page(r, "comments", issue["comments"].AsArray().Select((c, n) => (JsonNode)new JsonObject
                {
                    ["id"] = $"{issue["id"]}{n}", ["author"] = Person((string)c["author"]), ["body"] = (string)c["body"], ["created"] = Time(c["created"]),
                }).ToList());
            case "issue":
                var one = Issue(r, issue);
                if (r.Param("expand")?.Contains("changelog") == true)
                    one["changelog"] = PageOf(r, "histories", issue["histories"].AsArray().Select(h => (JsonNode)new JsonObject
                    {
                        ["id"] = (string)h["id"], ["author"] = Person((string)h["author"]), ["created"] = Time(h["created"]),
                        ["items"] = new JsonArray(h["items"].AsArray().Select(x => x.DeepClone()).ToArray()),
                    }).ToList(), new JsonObject());
                return Reply.Json(one);
        }
        return Reply.Json(new { errorMessages = new[] { "null for uri: " + r.Url }, errors = new { } }, 404);
    }

    static string Time(JsonNode t) => (string)t + ".000+0000";

    static JsonObject Person(string name) => new() { ["name"] = name, ["displayName"] = (string)Data["users"].AsArray().First(u => (string)u["name"] == name)["displayName"] };

    static JsonObject Issue(Req r, JsonNode i)
    {
        var fields = new JsonObject { ["summary"] = (string)i["summary"] };
        // Only the exact value summary trims the fields. JIRA also honours comma-separated lists
        // such as summary,status, which this stub answers with every field.
        if (r.Param("fields") != "summary")
        {
            fields["status"] = new JsonObject { ["name"] = (string)i["status"] };
            fields["project"] = new JsonObject { ["key"] = (string)i["project"] };
            fields["assignee"] = Person((string)i["assignee"]);
            fields["created"] = Time(i["created"]);
            fields["updated"] = Time(i["updated"]);
        }
        return new JsonObject { ["id"] = (string)i["id"], ["key"] = (string)i["key"], ["self"] = $"https://{r.Url.Host}/rest/api/2/issue/{i["id"]}", ["fields"] = fields };
    }

    /// <summary>Whether the issue meets every clause of the JQL; null when a clause can't be read.</summary>
    static bool? Matches(JsonNode issue, string jql)
    {
        foreach (var clause in Regex.Split(jql.Trim(), @"\s+and\s+", RegexOptions.IgnoreCase).Where(c => c.Length > 0))
        {
            var m = Regex.Match(clause, @"^\s*(\w+)\s*(!=|>=|<=|=|>|<)\s*(?:""([^""]*)""|(\S+))\s*$");
            if (!m.Success) return null;
            var field = m.Groups[1].Value.ToLowerInvariant();
            var value = m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value;
            if (field == "project")
                value = (string)Data["projects"].AsArray().FirstOrDefault(p => (string)p["id"] == value)?["key"] ?? value;
            if (field is not ("project" or "key" or "status" or "assignee" or "created" or "updated")) return null;
            var actual = (string)issue[field];
            int cmp = field is "created" or "updated"
                ? string.CompareOrdinal(actual[..10], value.Replace('/', '-'))
                : string.Compare(actual, value, StringComparison.OrdinalIgnoreCase);
            var ok = m.Groups[2].Value switch { "=" => cmp == 0, "!=" => cmp != 0, ">" => cmp > 0, "<" => cmp < 0, ">=" => cmp >= 0, _ => cmp <= 0 };
            if (!ok) return false;
        }
        return true;
    }

    static Reply Page(Req r, string name, List<JsonNode> all, JsonObject head = null) => Reply.Json(PageOf(r, name, all, head ?? new JsonObject()));

    /// <summary>head with startAt, maxResults, total and the page of items under name.</summary>
    static JsonObject PageOf(Req r, string name, List<JsonNode> all, JsonObject head)
    {
        // maxResults falls back to 2 here, whereas JIRA's search defaults to 50.
        int startAt = int.TryParse(r.Param("startAt"), out var s) && s > 0 ? s : 0, max = int.TryParse(r.Param("maxResults"), out var n) && n > 0 ? n : 2;
        head["startAt"] = startAt;
        head["maxResults"] = max;
        head["total"] = all.Count;
        head[name] = new JsonArray(all.Skip(startAt).Take(max).ToArray());
        return head;
    }
}
