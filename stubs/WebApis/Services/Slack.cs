// Stand-in for the Slack Web API methods that SlackConnector calls on slack.com: the code-for-
// token exchange of SlackOAuth2 (POST /api/oauth.access) and, with the token as the token argument,
// auth.test, users.list, channels.list, groups.list, im.list and channels/groups/im.history
// (channel, count, latest: the messages older than latest, newest first, with has_more). A token is
// derived from the code it was issued for. Answers come from data/slack.json; errors come as
// Slack's {"ok":false,"error":...}, which the connector checks.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace WebApis.Services;

static class Slack
{
    public static readonly string[] Hosts = { "slack.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "slack.json")));
    static readonly Dictionary<string, string> Lists = new() { ["channels"] = "channels", ["groups"] = "groups", ["im"] = "ims" };

    public static Reply Handle(Req r)
    {
        if (r.Path == "/api/oauth.access")
            return string.IsNullOrEmpty(r.Param("client_id")) || string.IsNullOrEmpty(r.Param("client_secret")) ? Error("invalid_client_id")
                : string.IsNullOrEmpty(r.Param("code")) ? Error("invalid_code")
                : Ok(new JsonObject { ["access_token"] = Sign(Convert.ToHexStringLower(Encoding.UTF8.GetBytes(r.Param("code")))), ["user_id"] = User["id"].DeepClone() });
        var token = r.Param("token") ?? "";
        var dot = token.LastIndexOf('.');
        if (dot < 0 || token != Sign(token[..dot]))
            return Error(token == "" ? "not_authed" : "invalid_auth");
        var method = r.Path.StartsWith("/api/") ? r.Path[5..] : "";
        var parts = method.Split('.');
        if (method == "auth.test")
            return Ok(new JsonObject { ["user"] = User["name"].DeepClone(), ["user_id"] = User["id"].DeepClone(), ["team_id"] = (string)Data["team"] });
        if (method == "users.list")
            return Ok(new JsonObject { ["members"] = new JsonArray(Data["users"].AsArray().Select(u => { var x = u.DeepClone(); x["team_id"] = (string)Data["team"]; return x; }).ToArray()) });
        if (parts.Length != 2 || !Lists.TryGetValue(parts[0], out var list))
            return Error("unknown_method");
        if (parts[1] == "list")
            return Ok(new JsonObject { [list] = new JsonArray(Data[list].AsArray().Select(c =>
            {
                var x = c.DeepClone().AsObject();
                x.Remove("messages");
                if (x["members"] is JsonArray members) x["num_members"] = members.Count;
                return (JsonNode)x;
            }).ToArray()) });
        if (parts[1] != "history")
            return Error("unknown_method");
        var conversation = Data[list].AsArray().FirstOrDefault(c => (string)c["id"] == r.Param("channel"));
        if (conversation == null)
            return Error("channel_not_found");
        var count = int.TryParse(r.Param("count"), out var n) ? Math.Clamp(n, 1, 1000) : 100;
        var older = conversation["messages"].AsArray()
            .Where(m => r.Param("latest") == null || decimal.Parse((string)m["ts"]) < decimal.Parse(r.Param("latest")))
            .OrderByDescending(m => decimal.Parse((string)m["ts"])).ToList();
        return Ok(new JsonObject { ["messages"] = new JsonArray(older.Take(count).Select(m => m.DeepClone()).ToArray()), ["has_more"] = older.Count > count });
    }

    static JsonNode User => Data["users"][0];

    static string Sign(string text) => text + "." + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("webapis-slack:" + text)))[..16];

    static Reply Ok(JsonObject data)
    {
        data["ok"] = true;
        return Reply.Json(data);
    }

    static Reply Error(string error) => Reply.Json(new { ok = false, error });
}
