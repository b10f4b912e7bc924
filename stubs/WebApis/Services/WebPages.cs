// Stand-in for the web sites that WebConnector (the general web connector) reads, on a host of
// its own, webpages.test: a price list from data/webpages.json as JSON (/products.json, optionally
// ?category=, and /products-array.json as a bare array), as XML (/products.xml) and as a plain page
// (/price-list.txt); /login sets a session cookie for a user of the data file, /account answers
// only with that cookie or with basic authentication; /echo answers any verb with what it got
// (verb, headers, cookies, body).
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace WebApis.Services;

static class WebPages
{
    public static readonly string[] Hosts = { "webpages.test" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "webpages.json")));

    public static Reply Handle(Req r)
    {
        return r.Path switch
        {
            "/products.json" => Reply.Json(new { title = (string)Data["title"], products = Products(r) }),
            "/products-array.json" => Reply.Json(Products(r)),
            "/products.xml" => new Reply(200, "application/xml; charset=utf-8", new XElement("catalog", new XAttribute("title", (string)Data["title"]),
                Products(r).Select(p => new XElement("product", new XAttribute("id", (int)p["id"]), new XElement("name", (string)p["name"]),
                    new XElement("category", (string)p["category"]), new XElement("price", (decimal)p["price"])))).ToString()),
            "/price-list.txt" => Reply.Text(200, (string)Data["title"] + "\n" + string.Concat(Products(r).Select(p => $"{p["name"]}: {(decimal)p["price"]:0.00}\n"))),
            "/login" => Login(r),
            "/account" => Account(r),
            "/echo" => Reply.Json(new
            {
                verb = r.Method,
                headers = r.Headers.Where(h => h.Key != "Cookie").ToDictionary(h => h.Key, h => h.Value),
                cookies = Cookies(r),
                body = r.Body,
            }),
            _ => Reply.Text(404, "Not found: " + r.Path),
        };
    }

    static JsonNode[] Products(Req r) => Data["products"].AsArray()
        .Where(p => r.Query["category"] is not string c || (string)p["category"] == c)
        .Select(p => p.DeepClone()).ToArray();

    static Dictionary<string, string> Cookies(Req r) => (r.Header("Cookie") ?? "")
        .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(c => c.Split('=', 2)).Where(c => c.Length == 2).ToDictionary(c => c[0], c => c[1]);

    /// <summary>The session of a user is the user's name signed with the password.</summary>
    static string Session(string user) => user + "." + Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(user + ":" + (string)Data["users"][user])))[..12];

    static Reply Login(Req r)
    {
        var user = r.Param("user");
        if (r.Method != "POST" || user == null || (string)Data["users"][user] != r.Param("password"))
            return Reply.Text(403, "Wrong user or password");
        var reply = Reply.Text(200, "Welcome " + user);
        reply.Headers.Add(new("Set-Cookie", $"session={Session(user)}; Path=/"));
        reply.Headers.Add(new("Set-Cookie", "theme=green; Path=/"));
        return reply;
    }

    static Reply Account(Req r)
    {
        string user = null;
        if (Cookies(r).TryGetValue("session", out var session) && session.Split('.')[0] is var u && Data["users"][u] != null && Session(u) == session)
            user = u;
        var auth = r.Header("Authorization");
        if (auth?.StartsWith("Basic ") == true && Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])).Split(':', 2) is [var name, var pwd]
            && (string)Data["users"][name] == pwd)
            user = name;
        return user == null
            ? Reply.Text((int)HttpStatusCode.Unauthorized, "Sign in first")
            : new Reply(200, "application/xml; charset=utf-8", new XElement("account", new XElement("user", user), new XElement("orders", 3)).ToString());
    }
}
