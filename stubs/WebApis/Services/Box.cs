// Stand-in for the Box Content API 2.0 endpoints that BoxConnector calls on api.box.com: the
// token endpoint of BoxOAuth2 (POST /oauth2/token: a code for an access and refresh token, and a
// refresh token for a new pair), and, with the access token as a Bearer header (or access_token in the
// query), users/me, folders/<id> (info), folders/<id>/items (paged by offset and limit, only the
// fields asked), folders/<id>/collaborations, files/<id> (info, versions, comments, tasks, content),
// events (the user's stream, or stream_type=admin_logs with event_type and created_after/before,
// paged by stream_position), search (query, file_extensions), users, groups and
// folders/trash/items. Users, folders, files and events come from data/box.json; sizes and sha1
// hashes are computed from the files' contents. Enterprise tables need an admin. Errors come as
// Box's error JSON.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class Box
{
    public static readonly string[] Hosts = { "api.box.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "box.json")));
    static IEnumerable<JsonNode> Folders => Data["folders"].AsArray();
    static IEnumerable<JsonNode> Files => Data["files"].AsArray();

    public static Reply Handle(Req r)
    {
        if (r.Path == "/oauth2/token")
            return Token(r);
        var token = Regex.Match(r.Header("Authorization") ?? "", "^Bearer (.+)$").Groups[1].Value;
        if (!Valid(token != "" ? token : r.Param("access_token"), "a", out _))
            return Error(401, "unauthorized", "Unauthorized");
        // The user is always the data's "me" here, whoever the token was issued for; Box answers
        // as the token's own user.
        var me = Data["users"].AsArray().First(u => (string)u["id"] == (string)Data["me"]);
        var admin = (string)me["role"] == "admin";
        var p = r.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (p.Length < 2 || p[0] != "2.0")
            return Error(404, "not_found", "Not Found");
        var folder = p[1] == "folders" && p.Length > 2 ? Folders.FirstOrDefault(f => (string)f["id"] == p[2] && f["trashed"] == null) : null;
        var file = p[1] == "files" && p.Length > 2 ? Files.FirstOrDefault(f => (string)f["id"] == p[2] && f["trashed"] == null) : null;
        return (p[1], p.Length > 2 ? p[2] : null, p.Length > 3 ? p[3] : null) switch
        {
            ("users", "me", null) => Reply.Json(User(me)),
            ("users", null, null) => admin ? Page(r, Data["users"].AsArray().Select(User)) : Denied(),
            ("groups", null, null) => Page(r, Data["groups"].AsArray().Select(g => (JsonNode)new JsonObject { ["type"] = "group", ["id"] = (string)g["id"], ["name"] = (string)g["name"] })),
            ("folders", "trash", "items") => Page(r, Folders.Where(f => f["trashed"] != null).Select(FolderInfo).Concat(Files.Where(f => f["trashed"] != null).Select(FileInfo))),
            ("folders", _, null) when folder != null => Reply.Json(FolderInfo(folder)),
            ("folders", _, "items") when folder != null => Page(r, Children(folder).Select(i => Fields(r, i))),
            ("folders", _, "collaborations") when folder != null => Page(r, Data["collaborations"].AsArray().Where(c => (string)c["folder"] == (string)folder["id"]).Select(c => (JsonNode)new JsonObject
            {
                ["type"] = "collaboration", ["id"] = (string)c["id"], ["created_by"] = MiniUser((string)Data["me"]),
                ["created_at"] = (string)c["created"], ["modified_at"] = (string)c["created"], ["expires_at"] = null,
                ["status"] = (string)c["status"], ["accessible_by"] = MiniUser((string)c["user"]), ["role"] = (string)c["role"],
                ["acknowledged_at"] = (string)c["status"] == "accepted" ? (string)c["created"] : null, ["item"] = Mini(folder),
            })),
            ("files", _, null) when file != null => Reply.Json(FileInfo(file)),
            ("files", _, "versions") when file != null => Page(r, (file["versions"]?.AsArray() ?? []).Select(v => (JsonNode)new JsonObject
            {
                ["type"] = "file_version", ["id"] = (string)v["id"], ["sha1"] = Sha1((string)v["content"]), ["name"] = (string)file["name"],
                ["size"] = Size((string)v["content"]), ["created_at"] = (string)v["created"], ["modified_at"] = (string)v["created"], ["modified_by"] = MiniUser((string)Data["me"]),
            })),
            ("files", _, "comments") when file != null => Page(r, (file["comments"]?.AsArray() ?? []).Select(c => (JsonNode)new JsonObject
            {
                ["type"] = "comment", ["id"] = (string)c["id"], ["is_reply_comment"] = false, ["message"] = (string)c["message"],
                ["created_by"] = MiniUser((string)c["by"]), ["created_at"] = (string)c["at"], ["modified_at"] = (string)c["at"], ["item"] = Mini(file),
            })),
            ("files", _, "tasks") when file != null => Page(r, (file["tasks"]?.AsArray() ?? []).Select(t => (JsonNode)new JsonObject
            {
                ["type"] = "task", ["id"] = (string)t["id"], ["item"] = Mini(file), ["due_at"] = (string)t["due"], ["action"] = "review",
                ["message"] = (string)t["message"], ["is_completed"] = (bool)t["completed"], ["created_by"] = MiniUser((string)t["by"]), ["created_at"] = (string)t["at"],
            })),
            ("files", _, "content") when file != null => new Reply(200, "application/octet-stream", (string)file["content"]),
            ("events", null, null) => r.Param("stream_type") == "admin_logs" && !admin ? Denied() : Events(r),
            ("search", null, null) => Search(r),
            _ => Error(404, "not_found", "Not Found"),
        };
    }

    /// <summary>
    /// A code gets refresh token r + hex(code)-0 and a matching access token; refresh token ...-n gets
    /// ...-(n+1): a new pair every time, all of them signed, none lapsing.
    /// </summary>
    static Reply Token(Req r)
    {
        // Only the presence of client_id and client_secret is checked here; Box refuses values
        // that do not belong to a registered application.
        if (string.IsNullOrEmpty(r.Param("client_id")) || string.IsNullOrEmpty(r.Param("client_secret")))
            return Reply.Json(new { error = "invalid_client", error_description = "The client credentials are invalid" }, 400);
        string grant;
        // Any non-empty code is accepted here, as often as it is sent; Box accepts only a code it
        // issued, once, and within about thirty seconds.
        if (r.Param("grant_type") == "authorization_code" && !string.IsNullOrEmpty(r.Param("code")))
            grant = Convert.ToHexStringLower(Encoding.UTF8.GetBytes(r.Param("code"))) + "-0";
        else if (r.Param("grant_type") == "refresh_token" && Valid(r.Param("refresh_token"), "r", out var old))
            grant = Regex.Replace(old, @"\d+$", m => (int.Parse(m.Value) + 1).ToString());
        else
            return Reply.Json(new { error = "invalid_grant", error_description = "Invalid grant" }, 400);
        // expires_in says 3600, but Valid never looks at time, so these tokens never lapse, unlike
        // Box access tokens, which expire after about an hour.
        return Reply.Json(new { access_token = Sign("a" + grant), expires_in = 3600, restricted_to = Array.Empty<object>(), refresh_token = Sign("r" + grant), token_type = "bearer" });
    }

    static string Sign(string text) => text + "." + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("webapis-box:" + text)))[..16];

    /// <summary>True for a token this stand-in signed, of the kind (a: access, r: refresh); grant is what follows the kind.</summary>
    static bool Valid(string token, string kind, out string grant)
    {
        var dot = token?.LastIndexOf('.') ?? -1;
        grant = dot > 0 ? token[1..dot] : null;
        return dot > 0 && token.StartsWith(kind) && token == Sign(token[..dot]);
    }

    /// <summary>offset and limit (100 by default, at most 1000) over the items, with their total_count.</summary>
    static Reply Page(Req r, IEnumerable<JsonNode> items)
    {
        var all = items.ToList();
        int offset = Int(r, "offset", 0), limit = Math.Min(Int(r, "limit", 100), 1000);
        return Reply.Json(new JsonObject
        {
            ["total_count"] = all.Count, ["entries"] = new JsonArray(all.Skip(offset).Take(limit).ToArray()), ["offset"] = offset, ["limit"] = limit,
        });
    }

    /// <summary>The user's events in time order from stream_position (an index) on, at most limit; chunk_size 0 at the end of the stream.</summary>
    static Reply Events(Req r)
    {
        var types = (r.Param("event_type") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
        DateTimeOffset? after = Date(r.Param("created_after")), before = Date(r.Param("created_before"));
        var events = Data["events"].AsArray().OrderBy(e => DateTimeOffset.Parse((string)e["at"], CultureInfo.InvariantCulture))
            .Where(e => r.Param("stream_type") != "admin_logs" || ((types.Length == 0 || types.Contains((string)e["type"]))
                && (after == null || DateTimeOffset.Parse((string)e["at"], CultureInfo.InvariantCulture) >= after)
                && (before == null || DateTimeOffset.Parse((string)e["at"], CultureInfo.InvariantCulture) <= before)))
            .ToList();
        // stream_position=now, which Box answers with the current end of the stream, is not a
        // number and so reads as 0 here, the start of the stream.
        var position = Int(r, "stream_position", 0);
        // The limit is not capped here; Box returns at most 500 events a call.
        var chunk = events.Skip(position).Take(Int(r, "limit", 100)).Select(e => (JsonNode)new JsonObject
        {
            ["type"] = "event", ["event_id"] = (string)e["id"], ["event_type"] = (string)e["type"], ["created_by"] = MiniUser((string)e["by"]),
            ["created_at"] = (string)e["at"], ["recorded_at"] = (string)e["at"], ["source"] = FileInfo(Files.First(f => (string)f["id"] == (string)e["source"])),
        }).ToArray();
        return Reply.Json(new JsonObject { ["chunk_size"] = chunk.Length, ["next_stream_position"] = (position + chunk.Length).ToString(), ["entries"] = new JsonArray(chunk) });
    }

    /// <summary>Folders and files (not in the trash) whose name, description or content holds every word of query, files limited to file_extensions.</summary>
    static Reply Search(Req r)
    {
        var words = (r.Param("query") ?? "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return Error(400, "bad_request", "Bad Request");
        var extensions = (r.Param("file_extensions") ?? "").ToLowerInvariant().Split(',', StringSplitOptions.RemoveEmptyEntries);
        bool Holds(JsonNode item) => words.All(w => ((string)item["name"] + " " + (string)item["description"] + " " + (string)item["content"]).ToLowerInvariant().Contains(w));
        var found = (extensions.Length == 0 ? Folders.Where(f => f["parent"] != null && f["trashed"] == null && Holds(f)).Select(FolderInfo) : [])
            .Concat(Files.Where(f => f["trashed"] == null && Holds(f) && (extensions.Length == 0 || extensions.Contains(Path.GetExtension((string)f["name"]).TrimStart('.').ToLowerInvariant()))).Select(FileInfo));
        return Page(r, found);
    }

    /// <summary>The folder's subfolders then files, by name.</summary>
    static IEnumerable<JsonNode> Children(JsonNode folder) =>
        Folders.Where(f => (string)f["parent"] == (string)folder["id"] && f["trashed"] == null).OrderBy(f => (string)f["name"]).Select(Mini)
            .Concat(Files.Where(f => (string)f["parent"] == (string)folder["id"] && f["trashed"] == null).OrderBy(f => (string)f["name"]).Select(Mini));

    /// <summary>Only type, id and the fields the request asks for, when it names any.</summary>
    static JsonNode Fields(Req r, JsonNode item)
    {
        if (r.Param("fields") is not string fields)
            return item;
        var asked = fields.Split(',').Append("type").Append("id").ToHashSet();
        var full = (string)item["type"] == "file" ? FileInfo(Files.First(f => (string)f["id"] == (string)item["id"])) : FolderInfo(Folders.First(f => (string)f["id"] == (string)item["id"]));
        var picked = new JsonObject();
        foreach (var (key, value) in full.AsObject().Where(kv => asked.Contains(kv.Key)).ToList())
            picked[key] = value?.DeepClone();
        return picked;
    }

    static JsonObject Mini(JsonNode item)
    {
        var isFile = item["content"] != null;
        var mini = new JsonObject { ["type"] = isFile ? "file" : "folder", ["id"] = (string)item["id"] };
        if (isFile)
            mini["file_version"] = new JsonObject { ["type"] = "file_version", ["id"] = "v" + (string)item["id"], ["sha1"] = Sha1((string)item["content"]) };
        mini["sequence_id"] = (string)item["id"] == "0" ? null : "1";
        mini["etag"] = (string)item["id"] == "0" ? null : "1";
        if (isFile)
            mini["sha1"] = Sha1((string)item["content"]);
        mini["name"] = (string)item["name"];
        return mini;
    }

    static JsonObject FolderInfo(JsonNode folder)
    {
        var info = Item(folder);
        info["item_collection"] = new JsonObject { ["total_count"] = Children(folder).Count(), ["entries"] = new JsonArray(Children(folder).ToArray()), ["offset"] = 0, ["limit"] = 100 };
        info["has_collaborations"] = Data["collaborations"].AsArray().Any(c => (string)c["folder"] == (string)folder["id"]);
        return info;
    }

    static JsonObject FileInfo(JsonNode file) => Item(file);

    /// <summary>The full object of a folder or file: its path from All Files, owner, size (a folder's: all files in it), shared link and status.</summary>
    static JsonObject Item(JsonNode item)
    {
        var info = Mini(item);
        var path = new List<JsonNode>();
        for (var parent = (string)item["parent"]; parent != null; parent = (string)Folders.First(f => (string)f["id"] == parent)["parent"])
            path.Insert(0, Mini(Folders.First(f => (string)f["id"] == parent)));
        info["description"] = (string)item["description"] ?? "";
        info["size"] = item["content"] != null ? Size((string)item["content"]) : Within(item).Sum(f => Size((string)f["content"]));
        info["path_collection"] = new JsonObject { ["total_count"] = path.Count, ["entries"] = new JsonArray(path.ToArray()) };
        // All four timestamps are the item's creation time here, where Box reports when the item
        // and its content were last modified.
        foreach (var field in new[] { "created_at", "modified_at", "content_created_at", "content_modified_at" })
            info[field] = (string)item["created"];
        info["trashed_at"] = (string)item["trashed"];
        info["purged_at"] = null;
        // created_by, modified_by and owned_by are always the data's "me" in this stub, whichever
        // user actually made or owns the item in Box.
        info["created_by"] = MiniUser((string)Data["me"]);
        info["modified_by"] = MiniUser((string)Data["me"]);
        info["owned_by"] = MiniUser((string)Data["me"]);
        info["shared_link"] = (bool?)item["shared"] == true ? new JsonObject
        {
            ["url"] = "https://app.box.com/s/" + Sha1((string)item["id"])[..32], ["download_url"] = null, ["vanity_url"] = null,
            ["effective_access"] = "open", ["effective_permission"] = "can_preview", ["is_password_enabled"] = false, ["unshared_at"] = null,
            ["download_count"] = 0, ["preview_count"] = 0, ["access"] = "open", ["permissions"] = new JsonObject { ["can_download"] = true, ["can_preview"] = true },
        } : null;
        info["parent"] = item["parent"] != null ? path[^1].DeepClone() : null;
        info["item_status"] = item["trashed"] != null ? "trashed" : "active";
        return info;
    }

    static IEnumerable<JsonNode> Within(JsonNode folder) => Files.Where(f => f["trashed"] == null && (string)f["parent"] == (string)folder["id"])
        .Concat(Folders.Where(f => f["trashed"] == null && (string)f["parent"] == (string)folder["id"]).SelectMany(Within));

    static JsonNode User(JsonNode u) => new JsonObject
    {
        ["type"] = "user", ["id"] = (string)u["id"], ["name"] = (string)u["name"], ["login"] = (string)u["login"],
        ["role"] = (string)u["role"], ["status"] = "active", ["language"] = "en", ["timezone"] = "America/Los_Angeles",
    };

    static JsonObject MiniUser(string id)
    {
        var u = Data["users"].AsArray().First(x => (string)x["id"] == id);
        return new JsonObject { ["type"] = "user", ["id"] = id, ["name"] = (string)u["name"], ["login"] = (string)u["login"] };
    }

    static string Sha1(string text) => Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));

    static long Size(string text) => Encoding.UTF8.GetByteCount(text);

    static DateTimeOffset? Date(string text) => DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    static int Int(Req r, string name, int fallback) => int.TryParse(r.Param(name), out var value) && value >= 0 ? value : fallback;

    static Reply Denied() => Error(403, "access_denied_insufficient_permissions", "Access denied - insufficient permission");

    static Reply Error(int status, string code, string message) => Reply.Json(new JsonObject
    {
        ["type"] = "error", ["status"] = status, ["code"] = code, ["help_url"] = "http://developers.box.com/docs/#errors", ["message"] = message, ["request_id"] = "8532c1e40575b3b4e8f84a",
    }, status);
}
