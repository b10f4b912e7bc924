// Stand-in for Microsoft's sign-in as the Microsoft connectors call it: the token endpoints of
// login.microsoftonline.com (Azure AD v1 /common/oauth2/token with a resource, as Office365OAuth2
// calls it for a SharePoint site; v2.0 /common/oauth2/v2.0/token with a scope, as
// MSGraphOAuth2Implementation calls it for graph.microsoft.com) and of login.live.com
// (/oauth20_token.srf, as OneDriveOAuth2 calls it for api.onedrive.com), plus the Live user
// profile apis.live.net/v5.0/me. Each exchanges a code (grant_type=authorization_code) or a refresh
// token issued here (grant_type=refresh_token) for an access token to one audience and a new
// refresh token, for a client of data/microsoft-login.json. Tokens are signed here; the other
// Microsoft stand-ins let a request in with Check(r, audience). Errors come as Azure AD's
// {"error", "error_description"}.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace WebApis.Services;

static class MicrosoftLogin
{
    public static readonly string[] Hosts = { "login.microsoftonline.com", "login.live.com", "apis.live.net" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "microsoft-login.json")));
    public static JsonNode User => Data["user"];
    const int Lifetime = 3600;

    public static Reply Handle(Req r)
    {
        if (r.Method == "POST" && r.Url.Host == "login.microsoftonline.com" && r.Path == "/common/oauth2/token")
            return Token(r, r.Param("resource") is string resource && Uri.TryCreate(resource, UriKind.Absolute, out var site) ? site.Host : null);
        if (r.Method == "POST" && r.Url.Host == "login.microsoftonline.com" && r.Path == "/common/oauth2/v2.0/token")
            return Token(r, "graph.microsoft.com");
        if (r.Method == "POST" && r.Path == "/oauth20_token.srf")
            return Token(r, "api.onedrive.com");
        if (r.Path == "/v5.0/me")
            return !Check(r, "api.onedrive.com")
                ? Reply.Json(new { error = new { code = "request_token_invalid", message = "The access token isn't valid." } }, 401)
                : Reply.Json(new { id = (string)User["id"], name = (string)User["displayName"], first_name = (string)User["givenName"], last_name = (string)User["surname"] });
        return Refuse(404, "invalid_request", $"AADSTS90011: No endpoint {r.Path}.");
    }

    /// <summary>True when the request carries a live access token issued here for the audience (a host), as a Bearer header or access_token.</summary>
    public static bool Check(Req r, string audience)
    {
        var auth = r.Header("Authorization") ?? "";
        var token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim() : r.Query["access_token"] ?? "";
        var fields = token.StartsWith("EwB.") ? Open(token[4..]) : null;
        return fields?.Length == 2 && fields[0] == audience && long.Parse(fields[1]) > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    static Reply Token(Req r, string audience)
    {
        var clientId = r.Param("client_id") ?? "";
        var client = Data["clients"].AsArray().FirstOrDefault(c => (string)c["client_id"] == clientId);
        if (client == null || (string)client["client_secret"] != r.Param("client_secret"))
            return Refuse(401, "invalid_client", "AADSTS7000215: Invalid client secret is provided.");
        if (audience == null)
            return Refuse(400, "invalid_resource", "AADSTS50001: The resource is not a site URL.");
        var grant = r.Param("grant_type");
        if (grant == "authorization_code" && string.IsNullOrEmpty(r.Param("code")))
            return Refuse(400, "invalid_request", "AADSTS900144: The request body must contain the parameter 'code'.");
        if (grant == "refresh_token" && Open((r.Param("refresh_token") ?? "").Replace("M.R3.", ""))?[0] != clientId)
            return Refuse(400, "invalid_grant", "AADSTS70000: The provided refresh token is malformed or not valid.");
        if (grant != "authorization_code" && grant != "refresh_token")
            return Refuse(400, "unsupported_grant_type", "AADSTS70003: The app requested an unsupported grant type.");
        var access = "EwB." + Seal(audience, DateTimeOffset.UtcNow.AddSeconds(Lifetime).ToUnixTimeSeconds().ToString());
        // Each refresh token is new (a random part), as Azure AD rotates them.
        var refresh = "M.R3." + Seal(clientId, Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(6)));
        return Reply.Json(new { token_type = "Bearer", scope = r.Param("scope") ?? "user_impersonation", expires_in = Lifetime, access_token = access, refresh_token = refresh, resource = r.Param("resource") });
    }

    static Reply Refuse(int status, string error, string description) => Reply.Json(new { error, error_description = description }, status);

    static string Seal(params string[] fields)
    {
        var text = Convert.ToHexStringLower(Encoding.UTF8.GetBytes(string.Join("\n", fields)));
        return text + "." + Mac(text);
    }

    static string[] Open(string sealedText)
    {
        var dot = sealedText.LastIndexOf('.');
        if (dot < 0 || Mac(sealedText[..dot]) != sealedText[(dot + 1)..])
            return null;
        return Encoding.UTF8.GetString(Convert.FromHexString(sealedText[..dot])).Split('\n');
    }

    static string Mac(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("webapis-microsoft:" + text)))[..24];
}
