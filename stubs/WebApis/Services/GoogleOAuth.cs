// Stand-in for Google's OAuth2 sign-in as GoogleOAuth2Implementation (APIConnectorInterfaces) calls it:
// POST accounts.google.com/o/oauth2/token exchanges a code (grant_type=authorization_code, with
// redirect_uri) for an access token and a refresh token, or a refresh token it issued
// (grant_type=refresh_token) for a new access token; GET www.googleapis.com/oauth2/v2/userinfo
// answers the signed-in user for an access token. Clients and the user come from
// data/google-oauth.json. Tokens are signed here: an access token names its client and expiry
// (an hour), a refresh token its client and code. The other Google stand-ins let a request in with
// Check(r) and answer Google's error JSON with Error(...).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace WebApis.Services;

static class GoogleOAuth
{
    public static readonly string[] Hosts = { "accounts.google.com", "www.googleapis.com/oauth2" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "google-oauth.json")));
    const int Lifetime = 3600;

    public static Reply Handle(Req r)
    {
        if (r.Path == "/o/oauth2/token" && r.Method == "POST")
            return Token(r);
        if (r.Path == "/oauth2/v2/userinfo")
            return Check(r) ?? Reply.Json(Data["user"]);
        return Error(404, "Not Found", "notFound");
    }

    /// <summary>Null when the request carries a live access token issued here (Bearer header or access_token), else Google's 401.</summary>
    public static Reply Check(Req r)
    {
        var auth = r.Header("Authorization") ?? "";
        var token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim() : r.Query["access_token"] ?? "";
        var fields = token.StartsWith("ya29.") ? Open(token[5..]) : null;
        return fields?.Length == 2 && long.TryParse(fields[1], out var expires) && expires > DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            ? null : Error(401, "Invalid Credentials", "authError");
    }

    /// <summary>Google's API error body: {"error": {"errors": [...], "code", "message"}}.</summary>
    public static Reply Error(int code, string message, string reason) => Reply.Json(new
    {
        error = new { errors = new[] { new { domain = "global", reason, message } }, code, message },
    }, code);

    static Reply Token(Req r)
    {
        var clientId = r.Param("client_id") ?? "";
        var client = Data["clients"].AsArray().FirstOrDefault(c => (string)c["client_id"] == clientId);
        if (client == null || (string)client["client_secret"] != r.Param("client_secret"))
            return Refuse(401, "invalid_client", "The OAuth client was not found.");
        switch (r.Param("grant_type"))
        {
            case "authorization_code":
                if (string.IsNullOrEmpty(r.Param("code")) || string.IsNullOrEmpty(r.Param("redirect_uri")))
                    return Refuse(400, "invalid_request", "Missing required parameter: " + (string.IsNullOrEmpty(r.Param("code")) ? "code" : "redirect_uri"));
                return Reply.Json(new { access_token = Access(clientId), expires_in = Lifetime, token_type = "Bearer", refresh_token = "1/" + Seal(clientId, r.Param("code")) });
            case "refresh_token":
                var fields = (r.Param("refresh_token") ?? "").StartsWith("1/") ? Open(r.Param("refresh_token")[2..]) : null;
                if (fields?.Length != 2 || fields[0] != clientId)
                    return Refuse(400, "invalid_grant", "Bad Request");
                return Reply.Json(new { access_token = Access(clientId), expires_in = Lifetime, token_type = "Bearer" });
            default:
                return Refuse(400, "unsupported_grant_type", "Invalid grant_type: " + r.Param("grant_type"));
        }
    }

    static string Access(string clientId) => "ya29." + Seal(clientId, DateTimeOffset.UtcNow.AddSeconds(Lifetime).ToUnixTimeSeconds().ToString());

    static Reply Refuse(int status, string error, string description) => Reply.Json(new { error, error_description = description }, status);

    /// <summary>hex(fields joined by newlines).mac</summary>
    static string Seal(params string[] fields)
    {
        var text = Convert.ToHexStringLower(Encoding.UTF8.GetBytes(string.Join("\n", fields)));
        return text + "." + Mac(text);
    }

    /// <summary>The fields of a sealed value, or null when it was not sealed here.</summary>
    static string[] Open(string sealedText)
    {
        var dot = sealedText.LastIndexOf('.');
        if (dot < 0 || Mac(sealedText[..dot]) != sealedText[(dot + 1)..])
            return null;
        return Encoding.UTF8.GetString(Convert.FromHexString(sealedText[..dot])).Split('\n');
    }

    static string Mac(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("webapis-google:" + text)))[..24];
}
