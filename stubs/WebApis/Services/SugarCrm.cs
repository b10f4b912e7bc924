// Stand-in for a SugarCRM server's REST API v10 as SugarCRMConnector calls it, on a host of its
// own, sugarcrm.garvo.test: the password sign-in (POST /rest/v10/oauth2/token, JSON body) gives an
// access token for an hour, which every other call must carry in the OAuth-Token header (401
// otherwise, as for an expired or unknown token); /rest/v10/<Module> lists a module's records of
// data/sugarcrm.json paged by offset and max_num, at most 2 a page (next_offset -1 on the last page), sorted by
// order_by ("field:DESC,field2:ASC"); /rest/v10/<Module>/count and /rest/v10/ping answer as SugarCRM does.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WebApis.Services;

static class SugarCrm
{
    public static readonly string[] Hosts = { "sugarcrm.garvo.test" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "sugarcrm.json")));
    static readonly byte[] Key = RandomNumberGenerator.GetBytes(32);

    public static Reply Handle(Req r)
    {
        var path = r.Path.TrimEnd('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (path is ["rest", "v10", "oauth2", "token"])
            return Token(r);
        if (!Valid(r.Header("OAuth-Token")))
            return Error(401, "invalid_grant", "The access token provided is invalid.");
        return path switch
        {
            ["rest", "v10", "ping"] => Reply.Json("pong"),
            ["rest", "v10", var module, "count"] when Records(module) is JsonArray records => Reply.Json(new { record_count = records.Count }),
            ["rest", "v10", var module] when Records(module) is JsonArray records => List(r, records),
            _ => Error(404, "not_found", "Could not find record: " + r.Path),
        };
    }

    static JsonArray Records(string module) => Data["modules"][module] as JsonArray;

    static Reply Error(int status, string error, string message) => Reply.Json(new { error, error_message = message }, status);

    static Reply Token(Req r)
    {
        var body = JsonNode.Parse(r.Body);
        var user = (string)body["username"];
        if ((string)body["grant_type"] != "password" || user == null || (string)Data["users"][user] != (string)body["password"])
            return Error(401, "need_login", "You must specify a valid username and password.");
        var expires = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
        var token = $"{user}.{expires}";
        return Reply.Json(new { access_token = token + "." + Mac(token), expires_in = 3600, token_type = "bearer", scope = (string)null, refresh_token = Guid.NewGuid().ToString(), refresh_expires_in = 1209600, download_token = Guid.NewGuid().ToString() });
    }

    static string Mac(string text) => Convert.ToHexStringLower(HMACSHA256.HashData(Key, Encoding.UTF8.GetBytes(text)))[..20];

    /// <summary>A token this stand-in issued (with its own key, so not one of an earlier run) and not yet expired.</summary>
    static bool Valid(string token)
    {
        var parts = token?.Split('.');
        return parts is [var user, var expires, var mac] && Mac(user + "." + expires) == mac && long.Parse(expires) > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    static Reply List(Req r, JsonArray records)
    {
        IEnumerable<JsonNode> rows = records;
        foreach (var order in (r.Query["order_by"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Reverse())
        {
            var (field, desc) = (order.Split(':')[0], order.EndsWith(":DESC", StringComparison.OrdinalIgnoreCase));
            rows = desc ? rows.OrderByDescending(x => (string)x[field], StringComparer.Ordinal) : rows.OrderBy(x => (string)x[field], StringComparer.Ordinal);
        }
        // At most 2 records a page, as a server set to small pages, so that the small data set pages.
        int offset = int.TryParse(r.Query["offset"], out var o) ? o : 0, max = Math.Min(int.TryParse(r.Query["max_num"], out var m) ? m : 20, 2);
        var page = rows.Skip(offset).Take(max).Select(x => x.DeepClone()).ToArray();
        return Reply.Json(new { next_offset = offset + page.Length < records.Count ? offset + page.Length : -1, records = page });
    }
}
