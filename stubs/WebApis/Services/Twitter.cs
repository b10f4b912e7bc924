// Stand-in for the Twitter REST API v1.1 on api.twitter.com that TwitterConnector calls, with
// its OAuth 1.0a sign-in: POST /oauth/request_token (oauth_callback in the header), GET /oauth/authenticate
// (the page where the data's "me" user approves, showing a PIN in <code>), POST /oauth/access_token
// (oauth_verifier in the body). Every call must carry an HMAC-SHA1 signature (RFC 5849: method, URL, oauth_*,
// query and form parameters) made with the consumer secret of an app in data/twitter.json and the secret
// of the token issued here; tokens, their secrets and PINs are HMACs of what they were issued for, so only
// the calls are kept: each access token has data "limits" calls per resource in 15 minutes from its first
// call (followers/ids is set low so that a paged load reaches it); past that the answer is 429 with
// x-rate-limit-reset. Answers are computed from data/twitter.json's users, tweets, direct messages and
// locations: timelines and search page by max_id/since_id (search also by next_results), follower and
// friend lists by cursor, users/search by page; entities come from the text, trends from the hashtags of
// a place's users. A page holds at most data "page_size" items, so that the small data pages.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;

namespace WebApis.Services;

/// <summary>
/// Handle either serves the PIN page or verifies the OAuth header (known app, token of the right
/// kind, HMAC-SHA1, timestamp within 300 seconds, signature), then issues a request or access
/// token, or counts the call in its 15-minute window and passes it to Api, which builds each reply
/// from data/twitter.json through Tweet, User and Entities.
/// </summary>
static class Twitter
{
    public static readonly string[] Hosts = { "api.twitter.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "twitter.json")));
    static readonly int PageSize = (int)Data["page_size"];
    static IEnumerable<JsonNode> Users => Data["users"].AsArray();
    static IEnumerable<JsonNode> Tweets => Data["tweets"].AsArray();
    static JsonNode Me => UserById((long)Data["me"]);
    /// <summary>Per access token and resource: when its window began and the calls in it.</summary>
    static readonly ConcurrentDictionary<string, (long start, int used)> Calls = new();

    public static Reply Handle(Req r)
    {
        if (r.Path == "/oauth/authenticate")
            return Authenticate(r);
        var oauth = Regex.Matches(r.Header("Authorization") ?? "", "(\\w+)=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => Uri.UnescapeDataString(m.Groups[2].Value));
        var app = Data["apps"].AsArray().FirstOrDefault(a => (string)a["consumer_key"] == oauth.GetValueOrDefault("oauth_consumer_key"));
        var ck = oauth.GetValueOrDefault("oauth_consumer_key");
        var token = oauth.GetValueOrDefault("oauth_token") ?? "";
        var kind = r.Path == "/oauth/request_token" ? "" : r.Path == "/oauth/access_token" ? "rt" : "at";
        // oauth_nonce is never checked, so a repeated request with the same nonce and timestamp is
        // accepted here, where Twitter rejects a reused nonce.
        if (app == null || token != (kind == "" ? "" : Issued(kind, ck, token)) || oauth.GetValueOrDefault("oauth_signature_method") != "HMAC-SHA1" || !long.TryParse(oauth.GetValueOrDefault("oauth_timestamp"), out var ts)
            || Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - ts) > 300 || oauth.GetValueOrDefault("oauth_signature") != Signature(r, oauth, (string)app["consumer_secret"], Secret(ck, token)))
            return Error(401, 32, "Could not authenticate you.");
        if (kind == "")
        {
            var issued = Issue("rt", ck, RandomNumberGenerator.GetHexString(16, true));
            return Form($"oauth_token={issued}&oauth_token_secret={Secret(ck, issued)}&oauth_callback_confirmed=true");
        }
        if (kind == "rt")
        {
            if ((r.Form["oauth_verifier"] ?? HttpUtility.ParseQueryString(r.Body)["oauth_verifier"]) != Pin(token))
                return Error(401, 32, "Invalid oauth_verifier parameter");
            var access = Issue("at", ck, Me["id"] + "-" + Mac("at|" + token)[..16]);
            return Form($"oauth_token={access}&oauth_token_secret={Secret(ck, access)}&user_id={Me["id"]}&screen_name={Me["screen_name"]}");
        }
        var resource = Regex.Replace(r.Path, "^/1\\.1(/.*?)(\\.json)?$", "$1");
        if (Data["limits"][resource] is not JsonNode limitNode)
            return Error(404, 34, "Sorry, that page does not exist.");
        int limit = (int)limitNode;
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var call = Calls.AddOrUpdate(token + resource, _ => (now, 1), (_, c) => now - c.start < 900 ? (c.start, c.used + 1) : (now, 1));
        var headers = new Dictionary<string, string> { ["x-rate-limit-limit"] = $"{limit}", ["x-rate-limit-remaining"] = $"{Math.Max(0, limit - call.used)}", ["x-rate-limit-reset"] = $"{call.start + 900}" };
        var reply = call.used > limit ? Error(429, 88, "Rate limit exceeded") : Api(r, resource, token);
        reply.Headers.AddRange(headers);
        return reply;
    }

    static Reply Api(Req r, string resource, string token)
    {
        var me = Me;
        long Id(JsonNode n) => (long)n["id"];
        List<long> Ids(JsonNode u, string list) => u[list].AsArray().Select(i => (long)i).ToList();
        switch (resource)
        {
            case "/account/verify_credentials": return Reply.Json(User(me, true));
            case "/application/rate_limit_status":
                var resources = new JsonObject();
                foreach (var (name, limit) in Data["limits"].AsObject())
                {
                    var used = Calls.TryGetValue(token + name, out var c) && DateTimeOffset.UtcNow.ToUnixTimeSeconds() - c.start < 900 ? c : (start: DateTimeOffset.UtcNow.ToUnixTimeSeconds(), used: 0);
                    var family = name.Split('/')[1];
                    if (resources[family] == null) resources[family] = new JsonObject();
                    resources[family][name] = new JsonObject { ["limit"] = (int)limit, ["remaining"] = Math.Max(0, (int)limit - used.used), ["reset"] = used.start + 900 };
                }
                return Reply.Json(new JsonObject { ["rate_limit_context"] = new JsonObject { ["access_token"] = token }, ["resources"] = resources });
            case "/search/tweets": return Search(r);
            case "/users/search":
                var q = r.Param("q") ?? "";
                var found = Users.Where(u => new[] { "screen_name", "name", "description" }.Any(f => ((string)u[f])?.Contains(q, StringComparison.OrdinalIgnoreCase) == true));
                var size = Math.Min(Int(r, "count", 20), PageSize);
                return Reply.Json(new JsonArray(found.Skip((Int(r, "page", 1) - 1) * size).Take(size).Select(u => (JsonNode)User(u, true)).ToArray()));
            case "/statuses/lookup":
                var ids = (r.Param("id") ?? "").Split(',').Select(s => s.Trim()).ToHashSet();
                return Reply.Json(new JsonArray(Tweets.Where(t => ids.Contains($"{t["id"]}")).Select(t => (JsonNode)Tweet(t)).ToArray()));
            case "/users/lookup":
                var names = (r.Param("screen_name") ?? r.Param("user_id") ?? "").Split(',').Select(s => s.Trim());
                var users = names.Select(n => Users.FirstOrDefault(u => string.Equals(r.Param("screen_name") != null ? (string)u["screen_name"] : $"{u["id"]}", n, StringComparison.OrdinalIgnoreCase))).Where(u => u != null).ToList();
                return users.Count == 0 ? Error(404, 17, "No user matches for specified terms.") : Reply.Json(new JsonArray(users.Select(u => (JsonNode)User(u, true)).ToArray()));
            case "/followers/ids" or "/friends/ids" or "/followers/list" or "/friends/list":
                var user = Asked(r, me);
                if (user == null) return Error(404, 50, "User not found.");
                var all = Ids(user, resource.Split('/')[1]);
                var asUsers = resource.EndsWith("list");
                var items = asUsers ? all.Select(i => UserById(i)).Where(u => u != null).Select(u => (JsonNode)User(u, true)).ToList() : all.Select(i => (JsonNode)i).ToList();
                var cursor = long.TryParse(r.Param("cursor"), out var cur) && cur > 0 ? (int)cur : 0;
                var pageSize = Math.Min(Int(r, "count", asUsers ? 20 : 5000), PageSize);
                var next = cursor + pageSize < items.Count ? cursor + pageSize : 0;
                return Reply.Json(new JsonObject
                {
                    [asUsers ? "users" : "ids"] = new JsonArray(items.Skip(cursor).Take(pageSize).Select(i => i.DeepClone()).ToArray()),
                    ["next_cursor"] = next, ["next_cursor_str"] = $"{next}", ["previous_cursor"] = -cursor, ["previous_cursor_str"] = $"{-cursor}",
                });
            case "/statuses/user_timeline":
                var author = Asked(r, null);
                if (author == null) return Error(404, 34, "Sorry, that page does not exist.");
                return Timeline(r, Tweets.Where(t => (long)t["user"] == Id(author) && (r.Param("include_rts") != "false" || t["retweet_of"] == null)).Select(t => Tweet(t)));
            case "/statuses/home_timeline":
                return Timeline(r, Tweets.Where(t => (long)t["user"] == Id(me) || Ids(me, "friends").Contains((long)t["user"])).Select(t => Tweet(t)));
            case "/statuses/mentions_timeline":
                return Timeline(r, Tweets.Where(t => Regex.IsMatch((string)t["text"], $"@{me["screen_name"]}\\b", RegexOptions.IgnoreCase)).Select(t => Tweet(t)));
            case "/statuses/retweets_of_me":
                return Timeline(r, Tweets.Where(t => (long)t["user"] == Id(me) && (int)t["retweet_count"] > 0).Select(t => Tweet(t)));
            case "/favorites/list":
                var fan = Asked(r, me);
                return fan == null ? Error(404, 34, "Sorry, that page does not exist.") : Timeline(r, Tweets.Where(t => Ids(fan, "favorites").Contains(Id(t))).Select(t => Tweet(t)));
            case "/direct_messages" or "/direct_messages/sent":
                var side = resource.EndsWith("sent") ? "sender" : "recipient";
                return Timeline(r, Data["direct_messages"].AsArray().Where(d => (long)d[side] == Id(me)).Select(d => new JsonObject
                {
                    ["id"] = Id(d), ["id_str"] = $"{d["id"]}", ["created_at"] = (string)d["created_at"], ["text"] = (string)d["text"], ["entities"] = Entities((string)d["text"]),
                    ["sender"] = User(UserById((long)d["sender"]), false), ["recipient"] = User(UserById((long)d["recipient"]), false),
                    ["sender_screen_name"] = (string)UserById((long)d["sender"])["screen_name"], ["recipient_screen_name"] = (string)UserById((long)d["recipient"])["screen_name"],
                }));
            case "/trends/available":
                return Reply.Json(new JsonArray(Data["locations"].AsArray().Select(Location).ToArray()));
            case "/trends/closest":
                if (!double.TryParse(r.Param("lat"), out var lat) || !double.TryParse(r.Param("long"), out var lon))
                    return Error(400, 3, "Invalid coordinates.");
                var closest = Data["locations"].AsArray().Where(l => (int)l["woeid"] != 1).OrderBy(l => Math.Pow((double)l["lat"] - lat, 2) + Math.Pow((double)l["long"] - lon, 2)).First();
                return Reply.Json(new JsonArray(Location(closest)));
            case "/trends/place":
                var place = Data["locations"].AsArray().FirstOrDefault(l => $"{l["woeid"]}" == r.Param("id"));
                if (place == null) return Error(404, 34, "Sorry, that page does not exist.");
                var local = Tweets.Where(t => (int)place["woeid"] == 1 || (string)UserById((long)t["user"])["location"] == (string)place["name"]);
                var trends = local.SelectMany(t => Regex.Matches((string)t["text"], "#\\w+").Select(m => m.Value)).GroupBy(h => h, StringComparer.OrdinalIgnoreCase)
                    .OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Take(10)
                    .Select(g => (JsonNode)new JsonObject { ["name"] = g.Key, ["url"] = "http://twitter.com/search?q=" + Uri.EscapeDataString(g.Key), ["promoted_content"] = null, ["query"] = Uri.EscapeDataString(g.Key), ["tweet_volume"] = g.Count() });
                return Reply.Json(new JsonArray(new JsonObject
                {
                    ["trends"] = new JsonArray(trends.ToArray()), ["as_of"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"), ["created_at"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                    ["locations"] = new JsonArray(new JsonObject { ["name"] = (string)place["name"], ["woeid"] = (int)place["woeid"] }),
                }));
        }
        return Error(404, 34, "Sorry, that page does not exist.");
    }

    /// <summary>Tweets matching every term of q (from:name for an author), newest first by max_id, with next_results while more remain.</summary>
    static Reply Search(Req r)
    {
        var q = r.Param("q") ?? "";
        if (q.Trim().Length == 0)
            return Error(400, 25, "Query parameters are missing.");
        var terms = q.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var matching = Tweets.Where(t => terms.All(term => term.StartsWith("from:")
                ? string.Equals((string)UserById((long)t["user"])["screen_name"], term[5..], StringComparison.OrdinalIgnoreCase)
                : ((string)t["text"]).Contains(term, StringComparison.OrdinalIgnoreCase)))
            .Where(t => r.Param("lang") == null || (string)t["lang"] == r.Param("lang"));
        var page = Page(r, matching.Select(t => Tweet(t)), Math.Min(Int(r, "count", 15), PageSize) + 1);
        var more = page.Count > Math.Min(Int(r, "count", 15), PageSize);
        if (more) page.RemoveAt(page.Count - 1);
        // search_metadata here holds only count, query, since_id and next_results; Twitter also
        // gives max_id, refresh_url and completed_in.
        var metadata = new JsonObject { ["count"] = page.Count, ["query"] = Uri.EscapeDataString(q), ["since_id"] = Long(r, "since_id") ?? 0 };
        if (more)
            metadata["next_results"] = $"?max_id={(long)page[^1]["id"] - 1}&q={Uri.EscapeDataString(q)}&count={r.Param("count") ?? "15"}&include_entities=1&result_type={r.Param("result_type") ?? "mixed"}"
                + string.Concat(new[] { "lang", "geocode", "since_id" }.Where(k => r.Param(k) != null).Select(k => $"&{k}={Uri.EscapeDataString(r.Param(k))}"));
        return Reply.Json(new JsonObject { ["statuses"] = new JsonArray(page.ToArray()), ["search_metadata"] = metadata });
    }

    static Reply Timeline(Req r, IEnumerable<JsonObject> items) => Reply.Json(new JsonArray(Page(r, items, Math.Min(Int(r, "count", 20), PageSize)).ToArray()));

    /// <summary>The newest items with since_id &lt; id &lt;= max_id.</summary>
    static List<JsonNode> Page(Req r, IEnumerable<JsonObject> items, int size)
    {
        long? max = Long(r, "max_id"), since = Long(r, "since_id");
        return items.Where(i => (max == null || (long)i["id"] <= max) && (since == null || (long)i["id"] > since))
            .OrderByDescending(i => (long)i["id"]).Take(size).Select(i => (JsonNode)i).ToList();
    }

    static JsonObject Tweet(JsonNode t, bool withUser = true)
    {
        var text = (string)t["text"];
        var reply = t["reply_to"] is JsonNode to ? Tweets.First(x => (long)x["id"] == (long)to) : null;
        var fans = Users.Where(u => u["favorites"].AsArray().Any(f => (long)f == (long)t["id"]));
        // retweeted is always false even when the signed-in user retweeted the tweet, and geo,
        // coordinates and place are always null, where Twitter fills these from the tweet and the
        // signed-in user.
        var o = new JsonObject
        {
            ["created_at"] = (string)t["created_at"], ["id"] = (long)t["id"], ["id_str"] = $"{t["id"]}", ["text"] = text, ["truncated"] = false,
            ["entities"] = Entities(text), ["metadata"] = new JsonObject { ["iso_language_code"] = (string)t["lang"], ["result_type"] = "recent" },
            ["source"] = "<a href=\"https://example.com\" rel=\"nofollow\">Garvo App</a>",
            ["in_reply_to_status_id"] = reply?["id"]?.DeepClone(), ["in_reply_to_user_id"] = reply?["user"]?.DeepClone(),
            ["in_reply_to_screen_name"] = reply == null ? null : (string)UserById((long)reply["user"])["screen_name"],
            ["geo"] = null, ["coordinates"] = null, ["place"] = null,
            ["retweet_count"] = (int)t["retweet_count"], ["favorite_count"] = (int)t["favorite_count"],
            ["favorited"] = fans.Any(u => u == Me), ["retweeted"] = false, ["possibly_sensitive"] = false, ["lang"] = (string)t["lang"],
        };
        if (withUser)
            o["user"] = User(UserById((long)t["user"]), false);
        if (t["retweet_of"] is JsonNode of)
            o["retweeted_status"] = Tweet(Tweets.First(x => (long)x["id"] == (long)of));
        return o;
    }

    static JsonObject User(JsonNode u, bool withStatus)
    {
        var o = new JsonObject();
        foreach (var (k, v) in u.AsObject().Where(p => p.Key is not ("followers" or "friends" or "favorites")))
            o[k] = v?.DeepClone();
        o["id_str"] = $"{u["id"]}";
        o["followers_count"] = u["followers"].AsArray().Count;
        o["friends_count"] = u["friends"].AsArray().Count;
        o["favourites_count"] = u["favorites"].AsArray().Count;
        o["statuses_count"] = Tweets.Count(t => (long)t["user"] == (long)u["id"]);
        // listed_count is always 0, protected and geo_enabled always false and lang always en
        // here, where Twitter reports each user's own values.
        o["listed_count"] = 0;
        o["protected"] = false;
        o["geo_enabled"] = false;
        o["lang"] = "en";
        o["following"] = Me["friends"].AsArray().Any(f => (long)f == (long)u["id"]);
        var latest = Tweets.Where(t => (long)t["user"] == (long)u["id"]).MaxBy(t => (long)t["id"]);
        if (withStatus && latest != null)
            o["status"] = Tweet(latest, false);
        return o;
    }

    /// <summary>
    /// symbols is always empty, where Twitter lists the $cashtags in the text, and user_mentions
    /// carry no indices, which Twitter gives for each mention.
    /// </summary>
    static JsonObject Entities(string text) => new()
    {
        ["hashtags"] = new JsonArray(Regex.Matches(text, "#(\\w+)").Select(m => (JsonNode)new JsonObject { ["text"] = m.Groups[1].Value, ["indices"] = new JsonArray(m.Index, m.Index + m.Length) }).ToArray()),
        ["symbols"] = new JsonArray(),
        ["user_mentions"] = new JsonArray(Regex.Matches(text, "@(\\w+)").Select(m => UserByName(m.Groups[1].Value)).Where(u => u != null)
            .Select(u => (JsonNode)new JsonObject { ["screen_name"] = (string)u["screen_name"], ["name"] = (string)u["name"], ["id"] = (long)u["id"], ["id_str"] = $"{u["id"]}" }).ToArray()),
        ["urls"] = new JsonArray(Regex.Matches(text, "https?://\\S+").Select(m => (JsonNode)new JsonObject { ["url"] = "https://t.co/" + Mac(m.Value)[..10], ["expanded_url"] = m.Value, ["display_url"] = Regex.Replace(m.Value, "^https?://", "") }).ToArray()),
    };

    static JsonNode Location(JsonNode l)
    {
        var o = l.DeepClone().AsObject();
        o.Remove("lat");
        o.Remove("long");
        o["url"] = $"http://where.yahooapis.com/v1/place/{l["woeid"]}";
        return o;
    }

    /// <summary>The user named by screen_name or user_id; fallback when neither is given.</summary>
    static JsonNode Asked(Req r, JsonNode fallback) =>
        r.Param("screen_name") is string name ? UserByName(name) : long.TryParse(r.Param("user_id"), out var id) ? UserById(id) : fallback;

    static JsonNode UserById(long id) => Users.FirstOrDefault(u => (long)u["id"] == id);

    static JsonNode UserByName(string name) => Users.FirstOrDefault(u => string.Equals((string)u["screen_name"], name, StringComparison.OrdinalIgnoreCase));

    /// <summary>RFC 5849 section 3.4: the signature of the request under consumer secret and token secret.</summary>
    static string Signature(Req r, Dictionary<string, string> oauth, string consumerSecret, string tokenSecret)
    {
        static IEnumerable<KeyValuePair<string, string>> Pairs(System.Collections.Specialized.NameValueCollection c) =>
            c.AllKeys.Where(k => k != null).SelectMany(k => c.GetValues(k).Select(v => KeyValuePair.Create(k, v)));
        var pairs = oauth.Where(p => p.Key is not ("oauth_signature" or "realm")).Concat(Pairs(r.Query)).Concat(Pairs(r.Form))
            .Select(p => (k: Uri.EscapeDataString(p.Key), v: Uri.EscapeDataString(p.Value))).OrderBy(p => p.k, StringComparer.Ordinal).ThenBy(p => p.v, StringComparer.Ordinal);
        var url = $"{r.Url.Scheme}://{r.Url.Host}{(r.Url.IsDefaultPort ? "" : ":" + r.Url.Port)}{r.Url.AbsolutePath}";
        var text = $"{r.Method.ToUpperInvariant()}&{Uri.EscapeDataString(url)}&{Uri.EscapeDataString(string.Join("&", pairs.Select(p => p.k + "=" + p.v)))}";
        var key = Encoding.ASCII.GetBytes(Uri.EscapeDataString(consumerSecret) + "&" + Uri.EscapeDataString(tokenSecret));
        return Convert.ToBase64String(HMACSHA1.HashData(key, Encoding.ASCII.GetBytes(text)));
    }

    static string Mac(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("webapis-twitter:" + text)));

    /// <summary>A token of a kind (rt: request, at: access) for a consumer key: its body and a MAC of all three.</summary>
    static string Issue(string kind, string ck, string body) => $"{body}-{Mac($"{kind}|{ck}|{body}")[..10]}";

    /// <summary>The token again when it was issued for this kind and consumer key, else null.</summary>
    static string Issued(string kind, string ck, string token)
    {
        var dash = token.LastIndexOf('-');
        return dash > 0 && Issue(kind, ck, token[..dash]) == token ? token : null;
    }

    static string Secret(string ck, string token) => token == "" ? "" : Mac($"secret|{ck}|{token}")[..32];

    static string Pin(string requestToken) => $"{Convert.ToUInt64(Mac("pin|" + requestToken)[..12], 16) % 10_000_000:D7}";

    /// <summary>The page shown after the data's "me" user signs in and approves the app: the PIN to enter.</summary>
    static Reply Authenticate(Req r)
    {
        var token = r.Param("oauth_token") ?? "";
        var known = Data["apps"].AsArray().Any(a => Issued("rt", (string)a["consumer_key"], token) != null);
        // The PIN page is always shown, as Twitter does for an oob callback; with a callback URL
        // Twitter instead redirects the browser there with oauth_token and oauth_verifier, and the
        // callback given to request_token is never used here.
        return known
            ? new Reply(200, "text/html; charset=utf-8", $"<html><body><p>{Me["screen_name"]} authorised the app. Enter this PIN to complete the authorisation process:</p><code>{Pin(token)}</code></body></html>")
            : new Reply(403, "text/html; charset=utf-8", "<html><body><p>This page is no longer valid: the request token is invalid or has expired.</p></body></html>");
    }

    static Reply Form(string body) => new(200, "application/x-www-form-urlencoded", body);

    static Reply Error(int status, int code, string message) => Reply.Json(new { errors = new[] { new { code, message } } }, status);

    static int Int(Req r, string name, int fallback) => int.TryParse(r.Param(name), out var value) ? value : fallback;

    static long? Long(Req r, string name) => long.TryParse(r.Param(name), out var value) ? value : null;
}
