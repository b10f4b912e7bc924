// Stand-in for the Bitly API v3 endpoints that BitlyConnector calls on api-ssl.bitly.com: the
// code-for-token exchange of BitlyOAuth2 (POST /oauth/access_token) and, under /v3, user/info,
// user/link_history (offset, limit, link), link/clicks (a total, or one count per day with
// unit=day&rollup=false), link/countries, link/referrers, expand and info (shortUrl or hash); its
// CustomRequest table reaches the same ones. A token is derived from the code it was issued for and
// checked on every /v3 call. Answers are computed from data/bitly.json, whose "now" is the day the
// click windows end on. Errors come as Bitly's status_code/status_txt, which the connector checks.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class Bitly
{
    public static readonly string[] Hosts = { "api-ssl.bitly.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "bitly.json")));
    static readonly DateOnly Today = Data["now"] is JsonNode now ? DateOnly.Parse((string)now) : DateOnly.FromDateTime(DateTime.UtcNow);
    static IEnumerable<JsonNode> Links => Data["links"].AsArray();

    public static Reply Handle(Req r)
    {
        if (r.Path == "/oauth/access_token")
            return Token(r);
        var token = r.Param("access_token") ?? "";
        var dot = token.LastIndexOf('.');
        if (dot < 0 || token != Sign(token[..dot]))
            return Status(500, "INVALID_ACCESS_TOKEN");
        return r.Path switch
        {
            "/v3/user/info" => Ok(Data["user"].DeepClone()),
            "/v3/user/link_history" => History(r),
            "/v3/link/clicks" or "/v3/link/countries" or "/v3/link/referrers" => Metrics(r, r.Path[9..]),
            "/v3/expand" or "/v3/info" => Lookup(r, r.Path[4..]),
            _ => Status(404, "NOT_FOUND"),
        };
    }

    /// <summary>Issues hex(code).mac: the same code always gets the same token.</summary>
    static Reply Token(Req r)
    {
        var missing = new[] { "client_id", "client_secret", "code" }.FirstOrDefault(k => string.IsNullOrEmpty(r.Param(k)));
        if (missing != null)
            return Status(500, "MISSING_ARG_" + missing.ToUpperInvariant());
        var token = Sign(Convert.ToHexStringLower(Encoding.UTF8.GetBytes(r.Param("code"))));
        var login = (string)Data["user"]["login"];
        return r.Accepts("json")
            ? Reply.Json(new { access_token = token, login, apiKey = "R_" + Mac(login) })
            : new Reply(200, "application/x-www-form-urlencoded", $"access_token={token}&login={login}&apiKey=R_{Mac(login)}");
    }

    static string Mac(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("webapis-bitly:" + text)))[..16];

    static string Sign(string text) => text + "." + Mac(text);

    /// <summary>Links newest first, paged by offset and limit, optionally just the one asked for.</summary>
    static Reply History(Req r)
    {
        int offset = Int(r, "offset", 0), limit = Int(r, "limit", 50);
        if (offset < 0 || limit < 1 || limit > 100)
            return Status(500, "INVALID_ARG_LIMIT");
        var all = Links.Where(l => r.Param("link") == null || Same(l, r.Param("link"))).OrderByDescending(l => (long)l["created_at"]).ToList();
        var page = all.Skip(offset).Take(limit).Select(l =>
        {
            var item = l.DeepClone().AsObject();
            item.Remove("clicks");
            item["user_ts"] = (long)l["created_at"];
            item["aggregate_link"] = "http://bit.ly/" + l["global_hash"];
            return (JsonNode)item;
        });
        return Ok(new JsonObject { ["link_history"] = new JsonArray(page.ToArray()), ["result_count"] = all.Count });
    }

    /// <summary>link/clicks, countries or referrers of one link over the last `units` days (all by default).</summary>
    static Reply Metrics(Req r, string kind)
    {
        if (r.Param("link") == null)
            return Status(500, "MISSING_ARG_LINK");
        var link = Links.FirstOrDefault(l => Same(l, r.Param("link")));
        if (link == null)
            return Status(404, "NOT_FOUND");
        if ((r.Param("unit") ?? "day") != "day")
            return Status(500, "INVALID_ARG_UNIT");
        var units = Int(r, "units", -1);
        var clicks = link["clicks"].AsArray()
            .Select(c => (day: DateOnly.Parse((string)c[0]), country: (string)c[1], referrer: (string)c[2], n: (int)c[3]))
            .Where(c => c.day <= Today && (units <= 0 || c.day > Today.AddDays(-units))).ToList();
        var data = new JsonObject { ["unit"] = "day", ["units"] = units, ["tz_offset"] = 0 };
        if (kind == "clicks" && r.Param("rollup") == "false")
        {
            var days = units > 0 ? units : clicks.Count == 0 ? 0 : Today.DayNumber - clicks.Min(c => c.day).DayNumber + 1;
            data["link_clicks"] = new JsonArray(Enumerable.Range(0, days).Select(i => Today.AddDays(-i)).Select(d => (JsonNode)new JsonObject
            {
                ["clicks"] = clicks.Where(c => c.day == d).Sum(c => c.n),
                ["dt"] = new DateTimeOffset(d.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero).ToUnixTimeSeconds(),
            }).ToArray());
        }
        else if (kind == "clicks")
            data["link_clicks"] = clicks.Sum(c => c.n);
        else
            data[kind] = new JsonArray(clicks
                .GroupBy(c => kind == "countries" ? c.country : c.referrer, c => c.n)
                .OrderByDescending(g => g.Sum()).ThenBy(g => g.Key).Take(Int(r, "limit", 100))
                .Select(g => (JsonNode)(kind == "countries"
                    ? new JsonObject { ["clicks"] = g.Sum(), ["country"] = g.Key }
                    : Uri.TryCreate(g.Key, UriKind.Absolute, out var from)
                        ? new JsonObject { ["clicks"] = g.Sum(), ["referrer"] = g.Key, ["referrer_app"] = Regex.Replace(from.Host, "^www\\.", ""), ["url"] = g.Key }
                        : new JsonObject { ["clicks"] = g.Sum(), ["referrer"] = g.Key }))
                .ToArray());
        return Ok(data);
    }

    /// <summary>expand or info for each shortUrl and hash asked; an unknown one gets error NOT_FOUND.</summary>
    static Reply Lookup(Req r, string kind)
    {
        var asked = (r.Query.GetValues("shortUrl") ?? []).Select(v => (key: "short_url", value: v))
            .Concat((r.Query.GetValues("hash") ?? []).Select(v => (key: "hash", value: v))).ToList();
        if (asked.Count == 0)
            return Status(500, "MISSING_ARG_SHORTURL_OR_HASH");
        var items = asked.Select(a =>
        {
            var link = Links.FirstOrDefault(l => a.key == "hash" ? Hash(l) == a.value || (string)l["global_hash"] == a.value : Same(l, a.value));
            var item = new JsonObject { [a.key] = a.value };
            if (link == null)
                item["error"] = "NOT_FOUND";
            else
            {
                item["user_hash"] = Hash(link);
                foreach (var field in kind == "expand" ? new[] { "long_url", "global_hash" } : ["title", "created_at", "created_by", "global_hash"])
                    item[field] = link[field].DeepClone();
            }
            return (JsonNode)item;
        });
        return Ok(new JsonObject { [kind] = new JsonArray(items.ToArray()) });
    }

    static bool Same(JsonNode link, string asked) => Bare((string)link["link"]) == Bare(asked);

    static string Bare(string url) => Regex.Replace(url, "^https?://", "").TrimEnd('/');

    static string Hash(JsonNode link) => ((string)link["link"]).Split('/')[^1];

    static int Int(Req r, string name, int fallback) => int.TryParse(r.Param(name), out var value) ? value : fallback;

    static Reply Ok(JsonNode data) => Reply.Json(new { status_code = 200, status_txt = "OK", data });

    static Reply Status(int code, string text) => Reply.Json(new { status_code = code, status_txt = text, data = (object)null });
}
