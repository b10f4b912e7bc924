// Stand-in for the GitHub v3 endpoints that GitHubConnector calls: the code-for-token exchange
// of GitHubOAuth2 (POST github.com/login/oauth/access_token) and, on api.github.com with the token
// as access_token (or an Authorization header), the root, user, user/repos, orgs/:org/repos,
// repos/:repo/branches, commits (sha: a branch or commit, whose ancestors are listed; since),
// commits/:sha (with stats and files), issues (state, since) and rate_limit. Lists are paged by
// page and per_page, at most data/github.json's maxPerPage a page, with a Link header to the next
// page. Answers are computed from data/github.json; errors come as GitHub's {"message": ...}.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class GitHub
{
    public static readonly string[] Hosts = { "github.com", "api.github.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "github.json")));
    static readonly ConcurrentDictionary<string, int> Calls = new();
    static IEnumerable<JsonNode> Repos => Data["repos"].AsArray();

    public static Reply Handle(Req r)
    {
        // Always answers the exchange as JSON and accepts any non-empty code, issuing a token
        // derived from that code, so the same code yields the same token again; GitHub answers
        // form-encoded unless JSON is asked for in Accept, and a code works only once.
        if (r.Url.Host == "github.com")
            return r.Path != "/login/oauth/access_token" ? Error(404, "Not Found")
                : string.IsNullOrEmpty(r.Param("client_id")) || string.IsNullOrEmpty(r.Param("client_secret")) ? Reply.Json(new { error = "incorrect_client_credentials" })
                : string.IsNullOrEmpty(r.Param("code")) ? Reply.Json(new { error = "bad_verification_code" })
                : Reply.Json(new { access_token = Sign(Convert.ToHexStringLower(Encoding.UTF8.GetBytes(r.Param("code")))), token_type = "bearer", scope = "repo" });
        var token = r.Param("access_token") ?? r.Header("Authorization")?.Split(' ').Last() ?? "";
        var dot = token.LastIndexOf('.');
        if (dot < 0 || token != Sign(token[..dot]))
            return Error(401, "Bad credentials");
        // Calls only count up: remaining is never reset at the reset time, requests are never
        // refused when it runs out, and no X-RateLimit headers are sent, unlike GitHub, which
        // refuses with 403 and sends those headers on each response.
        var calls = Calls.AddOrUpdate(token, 1, (_, n) => n + 1);
        var me = (string)Data["me"];
        var path = r.Path.TrimEnd('/');
        if (path == "")
            return Reply.Json(new { current_user_url = "https://api.github.com/user" });
        if (path == "/user")
            return Ok(Person(me, true));
        if (path == "/rate_limit")
        {
            var core = new JsonObject { ["limit"] = (int)Data["rateLimit"], ["remaining"] = (int)Data["rateLimit"] - calls, ["reset"] = (long)Data["rateReset"] };
            return Ok(new JsonObject { ["resources"] = new JsonObject { ["core"] = core }, ["rate"] = core.DeepClone() });
        }
        var org = Regex.Match(path, "^/orgs/([^/]+)/repos$");
        // /user/repos lists only repositories the user owns; GitHub also lists those reached as
        // collaborator or organization member.
        if (path == "/user/repos" || org.Success)
        {
            var owner = org.Success ? org.Groups[1].Value : me;
            var owned = Repos.Where(x => Owner(x) == owner).ToList();
            return owned.Count == 0 && owner != me ? Error(404, "Not Found") : Page(r, owned.Select(x => RepoJson(x, me)));
        }
        var m = Regex.Match(path, "^/repos/([^/]+/[^/]+)/(branches|commits|issues)(?:/([^/]+))?$");
        var repo = m.Success ? Repos.FirstOrDefault(x => (string)x["full_name"] == m.Groups[1].Value) : null;
        if (repo == null)
            return Error(404, "Not Found");
        var commits = repo["commits"].AsArray();
        switch (m.Groups[2].Value, m.Groups[3].Success)
        {
            case ("branches", false):
                return Page(r, repo["branches"].AsObject().Select(b => (JsonNode)new JsonObject { ["name"] = b.Key, ["commit"] = new JsonObject { ["sha"] = (string)b.Value } }));
            // Only an exact full SHA is found here; GitHub also takes a branch name or a short
            // SHA.
            case ("commits", true):
                var commit = commits.FirstOrDefault(c => (string)c["sha"] == m.Groups[3].Value);
                return commit == null ? Error(422, "No commit found for SHA: " + m.Groups[3].Value) : Ok(CommitJson(commit, true));
            case ("commits", false):
                var head = r.Param("sha") ?? (string)repo["default_branch"];
                head = (string)repo["branches"][head] ?? head;
                var bySha = commits.ToDictionary(c => (string)c["sha"]);
                if (!bySha.ContainsKey(head))
                    return Error(404, "No commit found for SHA: " + head);
                var reachable = new HashSet<string>();
                for (var todo = new Stack<string>(new[] { head }); todo.Count > 0;)
                    if (bySha.TryGetValue(todo.Pop(), out var c) && reachable.Add((string)c["sha"]))
                        foreach (var parent in c["parents"].AsArray()) todo.Push((string)parent);
                return Page(r, commits.Where(c => reachable.Contains((string)c["sha"]) && After(c["date"], r.Param("since")))
                    .OrderByDescending(c => (string)c["date"]).Select(c => CommitJson(c, false)));
            case ("issues", false):
                var state = r.Param("state") ?? "open";
                return Page(r, repo["issues"].AsArray().Where(i => (state == "all" || (string)i["state"] == state) && After(i["updated_at"], r.Param("since")))
                    .OrderByDescending(i => (string)i["created_at"]).Select(i =>
                    {
                        var x = i.DeepClone();
                        x["assignee"] = i["assignee"] == null ? null : Person((string)i["assignee"], false);
                        x["html_url"] = $"https://github.com/{repo["full_name"]}/issues/{i["number"]}";
                        return x;
                    }));
        }
        return Error(404, "Not Found");
    }

    static string Owner(JsonNode repo) => ((string)repo["full_name"]).Split('/')[0];

    static bool After(JsonNode date, string since) => since == null || DateTimeOffset.Parse((string)date) >= DateTimeOffset.Parse(since);

    static JsonObject Person(string login, bool full)
    {
        var p = new JsonObject { ["login"] = login, ["id"] = (string)Data["users"][login]?["id"], ["avatar_url"] = $"https://avatars.example.com/{login}.png" };
        if (full) p["name"] = (string)Data["users"][login]?["name"];
        return p;
    }

    static JsonNode RepoJson(JsonNode repo, string me)
    {
        var x = new JsonObject();
        foreach (var field in new[] { "full_name", "description", "private", "language", "size", "forks_count", "created_at", "updated_at", "pushed_at", "default_branch" })
            x[field] = repo[field]?.DeepClone();
        x["owner"] = new JsonObject { ["login"] = Owner(repo) };
        x["open_issues_count"] = repo["issues"].AsArray().Count(i => (string)i["state"] == "open");
        x["permissions"] = repo["permissions"]?.DeepClone() ?? new JsonObject { ["admin"] = Owner(repo) == me, ["push"] = Owner(repo) == me, ["pull"] = true };
        return x;
    }

    /// <summary>A commit as the list shows it; with its stats and files when asked for alone.</summary>
    static JsonNode CommitJson(JsonNode c, bool detail)
    {
        var author = (string)c["author"];
        var who = new JsonObject { ["name"] = (string)Data["users"][author]?["name"], ["email"] = author + "@example.com", ["date"] = (string)c["date"] };
        var x = new JsonObject
        {
            ["sha"] = (string)c["sha"],
            ["commit"] = new JsonObject { ["author"] = who, ["committer"] = who.DeepClone(), ["message"] = (string)c["message"] },
            ["author"] = Person(author, false),
            ["committer"] = Person(author, false),
            ["parents"] = new JsonArray(c["parents"].AsArray().Select(p => (JsonNode)new JsonObject { ["sha"] = (string)p }).ToArray()),
        };
        if (!detail) return x;
        var files = c["files"].AsArray().Select(f => new JsonObject
        {
            ["filename"] = (string)f[0],
            ["sha"] = Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(c["sha"] + ":" + f[0])))[..12],
            ["status"] = (string)f[1],
            ["additions"] = (int)f[2],
            ["deletions"] = (int)f[3],
            ["changes"] = (int)f[2] + (int)f[3],
        }).ToList();
        x["stats"] = new JsonObject { ["additions"] = files.Sum(f => (int)f["additions"]), ["deletions"] = files.Sum(f => (int)f["deletions"]), ["total"] = files.Sum(f => (int)f["changes"]) };
        x["files"] = new JsonArray(files.ToArray());
        return x;
    }

    /// <summary>One page of items, with a Link header to the next page when there is one.</summary>
    static Reply Page(Req r, IEnumerable<JsonNode> items)
    {
        int page = int.TryParse(r.Param("page"), out var p) && p > 0 ? p : 1;
        int perPage = Math.Min(int.TryParse(r.Param("per_page"), out var pp) && pp > 0 ? pp : 30, (int)Data["maxPerPage"]);
        var all = items.ToList();
        var reply = Reply.Json(new JsonArray(all.Skip((page - 1) * perPage).Take(perPage).ToArray()));
        // Only a next link is written; GitHub's Link header also carries last, first and prev.
        if (page * perPage < all.Count)
        {
            var query = System.Web.HttpUtility.ParseQueryString(r.Url.Query);
            query["page"] = (page + 1).ToString();
            reply.Headers.Add(new("Link", $"<{r.Url.GetLeftPart(UriPartial.Path)}?{query}>; rel=\"next\""));
        }
        return reply;
    }

    static string Sign(string text) => text + "." + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("webapis-github:" + text)))[..16];

    static Reply Ok(JsonNode data) => Reply.Json(data);

    static Reply Error(int status, string message) => Reply.Json(new { message, documentation_url = "https://developer.github.com/v3" }, status);
}
