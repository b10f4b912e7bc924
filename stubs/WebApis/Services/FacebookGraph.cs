// Stand-in for the Facebook Graph API on graph.facebook.com that FacebookFanPagesConnector,
// FacebookInsightsConnector and the framework's FacebookOAuth2Implementation call: the
// code-for-token exchange (GET /oauth/access_token, checking the app's id and secret) and, under an
// optional version (/v2.8, /v2.9), /me and /{id} with fields (metadata=1 adds the node's type), the
// edges /{id}/feed (since), /{id}/likes and /{id}/comments (filter toplevel or stream), paged by
// limit and after with a paging.next link, /{id}/insights/{metric} (period, since, until) and
// /{id}/app_insights/{metric} (period, since, until, breakdowns[n]). The fields asked are checked
// against the node type's list in the data, an unknown one getting the Graph API's "nonexisting
// field" error. A token is derived from the code it was issued for and checked on every call. An
// object with fail_once answers the first request of each URL that names it with that Graph error
// (status 500 when it is transient), as the service does now and then. Answers are computed from
// data/facebook-graph.json.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;

namespace WebApis.Services;

static class FacebookGraph
{
    public static readonly string[] Hosts = { "graph.facebook.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "facebook-graph.json")));
    static readonly JsonObject Objects = Data["objects"].AsObject();
    static readonly ConcurrentDictionary<string, bool> FailedOnce = new();
    static readonly TimeZoneInfo Pacific = TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles");
    static readonly string[] ProfileFields = { "name", "link", "username", "picture", "profile_type" };

    sealed class GraphError(int status, int code, string message) : Exception(message)
    {
        public Reply Reply => Reply.Json(new { error = new { message = Message, type = "OAuthException", code, fbtrace_id = "webapis" } }, status);
    }

    public static Reply Handle(Req r)
    {
        try
        {
            return Answer(r);
        }
        catch (GraphError e)
        {
            return e.Reply;
        }
    }

    static Reply Answer(Req r)
    {
        var parts = r.Path.Trim('/').Split('/').SkipWhile(p => Regex.IsMatch(p, @"^v\d+\.\d+$")).ToArray();
        if (parts is ["oauth", "access_token"])
            return Token(r);
        var tokens = r.Query.GetValues("access_token") ?? [];
        if (tokens.Length == 0 || tokens.Distinct().Count() > 1 || tokens[0] != Sign(tokens[0].Split('.')[0]))
            throw new GraphError(400, 190, "Invalid OAuth access token.");
        var id = parts[0] == "me" ? (string)Data["me"] : parts[0];
        if (Objects[id] is not JsonObject obj)
            throw new GraphError(400, 803, $"(#803) Some of the aliases you requested do not exist: {id}");
        if (obj["fail_once"] is JsonNode fail && FailedOnce.TryAdd(r.Url.PathAndQuery, true))
            return Reply.Json(new JsonObject { ["error"] = fail.DeepClone() }, (bool?)fail["is_transient"] == true ? 500 : 400);
        var fields = r.Param("fields");
        return (parts.Length, parts.ElementAtOrDefault(1)) switch
        {
            (1, _) => Reply.Json(Render(id, fields)),
            (2, "feed") => Page(r, Ids(o => Is(o, "post") && (string)o["page"] == id && Since(o, r.Param("since"))).OrderByDescending(i => (string)Objects[i]["created_time"]), i => Render(i, fields)),
            (2, "likes") => Page(r, Likes(obj), i => Render(i, fields, profile: true)),
            (2, "comments") => Page(r, Comments(id, r.Param("filter") != "stream"), i => Render(i, fields ?? "created_time,from,message")),
            (3, "insights") => Insights(r, id, obj, parts[2]),
            (3, "app_insights") => AppInsights(r, obj, parts[2]),
            _ => throw new GraphError(400, 2500, $"Unknown path components: /{string.Join("/", parts.Skip(1))}"),
        };
    }

    /// <summary>Issues hex(code).mac for the data's app: the same code always gets the same token.</summary>
    static Reply Token(Req r)
    {
        if (r.Param("client_id") != (string)Data["app"]["id"])
            throw new GraphError(400, 101, "Error validating application. Invalid application ID.");
        if (r.Param("client_secret") != (string)Data["app"]["secret"])
            throw new GraphError(400, 1, "Error validating client secret.");
        if (string.IsNullOrEmpty(r.Param("redirect_uri")))
            throw new GraphError(400, 191, "Missing redirect_uri parameter.");
        if (string.IsNullOrEmpty(r.Param("code")))
            throw new GraphError(400, 100, "Missing code parameter.");
        return Reply.Json(new { access_token = Sign(Convert.ToHexStringLower(Encoding.UTF8.GetBytes(r.Param("code")))), token_type = "bearer", expires_in = 5183944 });
    }

    static string Sign(string text) => text + "." + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("webapis-facebook:" + text)))[..16];

    /// <summary>The node with the fields asked (its name when none are), as the Graph API gives them.</summary>
    static JsonObject Render(string id, string fields, bool profile = false)
    {
        var obj = Objects[id].AsObject();
        var type = (string)obj["node"];
        var allowed = profile ? ProfileFields : Data["fields"][type].AsArray().Select(f => (string)f).ToArray();
        var result = new JsonObject { ["id"] = id };
        foreach (var (name, modifiers) in Fields(fields ?? "name"))
        {
            if (name == "id")
                continue;
            if (name == "metadata")
            {
                result[name] = new JsonObject { ["type"] = type };
                continue;
            }
            if (name is "likes" or "comments" or "reactions")
            {
                var edge = name == "comments" ? Comments(id, true) : Likes(obj);
                var limit = Regex.Match(modifiers, @"limit\((\d+)\)") is { Success: true } m ? int.Parse(m.Groups[1].Value) : 25;
                result[name] = new JsonObject
                {
                    ["data"] = new JsonArray(edge.Take(limit).Select(i => (JsonNode)Render(i, name == "comments" ? "created_time,from,message" : "name")).ToArray()),
                    ["summary"] = modifiers.Contains("summary(true)") ? new JsonObject { ["total_count"] = edge.Count } : null,
                };
                continue;
            }
            if (!allowed.Contains(name))
                throw new GraphError(400, 100, $"(#100) Tried accessing nonexisting field ({name}) on node type ({char.ToUpperInvariant(type[0]) + type[1..]})");
            JsonNode value = name switch
            {
                "from" => Render((string)obj["from"], "name"),
                "to" => obj["to"] is JsonArray to ? new JsonObject { ["data"] = new JsonArray(to.Select(t => (JsonNode)Render((string)t, "name")).ToArray()) } : null,
                "picture" => obj["picture"] is JsonNode url ? new JsonObject { ["data"] = new JsonObject { ["url"] = url.DeepClone(), ["is_silhouette"] = false } } : null,
                "cover" => obj["cover"] is JsonNode source ? new JsonObject { ["source"] = source.DeepClone() } : null,
                "parent" => obj["parent"] is JsonNode parent ? Render((string)parent, "created_time,from,message") : null,
                "comment_count" => Ids(o => (string)o["parent"] == id).Count(),
                "like_count" => Likes(obj).Count,
                "profile_type" => type,
                _ => obj[name]?.DeepClone(),
            };
            if (value != null)
                result[name] = value;
        }
        return result;
    }

    /// <summary>The fields of a fields parameter: name and modifiers, e.g. likes.summary(true).limit(0) or picture{url}.</summary>
    static IEnumerable<(string name, string modifiers)> Fields(string spec)
    {
        int depth = 0, start = 0;
        for (var i = 0; i <= spec.Length; i++)
        {
            if (i == spec.Length || (spec[i] == ',' && depth == 0))
            {
                var m = Regex.Match(spec[start..i].Trim(), @"^(\w+)(.*)$");
                if (m.Success)
                    yield return (m.Groups[1].Value, m.Groups[2].Value);
                start = i + 1;
            }
            else if (spec[i] is '{' or '(')
                depth++;
            else if (spec[i] is '}' or ')')
                depth--;
        }
    }

    static IEnumerable<string> Ids(Func<JsonNode, bool> where) => Objects.Where(o => where(o.Value)).Select(o => o.Key);

    static bool Is(JsonNode o, string node) => (string)o["node"] == node;

    static List<string> Likes(JsonNode obj) => (obj["likes"]?.AsArray() ?? []).Select(l => (string)l).ToList();

    /// <summary>The comments on a post, or the replies to a comment, oldest first; toplevel leaves replies out.</summary>
    static List<string> Comments(string id, bool toplevel) => Ids(o => Is(o, "comment") &&
            ((string)o["parent"] == id || ((string)o["post"] == id && (!toplevel || o["parent"] == null))))
        .OrderBy(i => (string)Objects[i]["created_time"]).ToList();

    static DateTime Time(string graphTime) => DateTime.SpecifyKind(DateTime.Parse(graphTime[..19]), DateTimeKind.Utc);

    /// <summary>Posts created or updated at or after since (Unix seconds).</summary>
    static bool Since(JsonNode post, string since) => since == null ||
        new DateTimeOffset(Time((string)(post["updated_time"] ?? post["created_time"]))).ToUnixTimeSeconds() >= long.Parse(since);

    static Reply Page(Req r, IEnumerable<string> ids, Func<string, JsonNode> render)
    {
        var all = ids.ToList();
        int limit = int.TryParse(r.Param("limit"), out var l) ? l : (int)Data["page_size"];
        int after = r.Param("after") is string a ? int.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(a))) : 0;
        var result = new JsonObject { ["data"] = new JsonArray(all.Skip(after).Take(limit).Select(render).ToArray()) };
        if (after + limit < all.Count)
        {
            var query = HttpUtility.ParseQueryString(r.Url.Query);
            query["after"] = Convert.ToBase64String(Encoding.UTF8.GetBytes((after + limit).ToString()));
            result["paging"] = new JsonObject { ["cursors"] = new JsonObject { ["after"] = query["after"] }, ["next"] = $"https://graph.facebook.com{r.Path}?{query}" };
        }
        return Reply.Json(result);
    }

    /// <summary>The days from since to before until (yyyy-MM-dd), as the Graph API reads them.</summary>
    static Func<JsonNode, bool> InRange(Req r)
    {
        var since = DateOnly.TryParse(r.Param("since"), out var s) ? s : DateOnly.MinValue;
        var until = DateOnly.TryParse(r.Param("until"), out var u) ? u : DateOnly.MaxValue;
        return v => DateOnly.Parse((string)v[0]) is var day && day >= since && day < until;
    }

    /// <summary>A Pacific day's start in UTC, in the Graph API's form.</summary>
    static string PacificMidnight(DateOnly day) =>
        TimeZoneInfo.ConvertTimeToUtc(day.ToDateTime(TimeOnly.MinValue), Pacific).ToString("yyyy-MM-dd'T'HH:mm:ss") + "+0000";

    /// <summary>One metric's values in the period asked, each ending at the end of its Pacific day.</summary>
    static Reply Insights(Req r, string id, JsonNode obj, string metric)
    {
        var period = r.Param("period");
        if (obj["insights"]?[metric] is not JsonNode m)
            throw new GraphError(400, 100, "(#100) The value must be a valid insights metric");
        if (m[period ?? ""] is not JsonArray series)
            throw new GraphError(400, 100, $"(#100) Period {period} is not available for {metric}");
        var values = series.Where(InRange(r)).Select(v => (JsonNode)new JsonObject
        {
            ["value"] = v[1].DeepClone(),
            ["end_time"] = PacificMidnight(DateOnly.Parse((string)v[0]).AddDays(1)),
        });
        return Reply.Json(new JsonObject
        {
            ["data"] = new JsonArray(new JsonObject
            {
                ["name"] = metric, ["period"] = period, ["values"] = new JsonArray(values.ToArray()),
                ["title"] = m["title"].DeepClone(), ["description"] = m["description"].DeepClone(), ["id"] = $"{id}/insights/{metric}/{period}",
            }),
        });
    }

    /// <summary>An app metric's daily counts, by country when breakdowns[n]=country is asked, else summed.</summary>
    static Reply AppInsights(Req r, JsonNode obj, string metric)
    {
        if (obj["app_insights"]?[metric] is not JsonNode m)
            throw new GraphError(400, 100, $"(#100) Unsupported metric: {metric}");
        if (m[r.Param("period") ?? ""] is not JsonArray series)
            throw new GraphError(400, 100, $"(#100) Period {r.Param("period")} is not available for {metric}");
        var breakdowns = r.Query.AllKeys.Where(k => k?.StartsWith("breakdowns[") == true).Select(k => r.Query[k]).ToList();
        if (breakdowns.Any(b => b != "country"))
            throw new GraphError(400, 100, $"(#100) Unsupported breakdown: {breakdowns.First(b => b != "country")}");
        var rows = series.Where(InRange(r)).SelectMany(v =>
        {
            var time = PacificMidnight(DateOnly.Parse((string)v[0]));
            var byCountry = v[1].AsObject().Select(c => (country: c.Key, n: (int)c.Value)).ToList();
            return breakdowns.Count == 0
                ? [new JsonObject { ["time"] = time, ["value"] = byCountry.Sum(c => c.n).ToString() }]
                : byCountry.Select(c => new JsonObject { ["time"] = time, ["value"] = c.n.ToString(), ["breakdowns"] = new JsonObject { ["country"] = c.country } });
        });
        return Reply.Json(new JsonObject { ["data"] = new JsonArray(rows.Select(x => (JsonNode)x).ToArray()) });
    }
}
