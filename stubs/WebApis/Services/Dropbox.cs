// Stand-in for the Dropbox API v2 endpoints that DropboxConnector calls: the code-for-token
// exchange of DropboxOAuth2 (POST api.dropboxapi.com/1/oauth2/token) and, with the token as a Bearer
// header, users/get_current_account, users/get_space_usage, files/get_metadata (a path or id:),
// files/list_folder and list_folder/continue (paged by a cursor, "pageSize" entries at most),
// files/list_revisions, files/search (filename, filename_and_content, deleted_filename) on
// api.dropboxapi.com, and files/download (the Dropbox-API-Result header holds the metadata) and
// files/upload (mode add or overwrite, autorename) on content.dropboxapi.com. Files come from
// data/dropbox.json; uploads are kept in memory while the stand-in runs. Ids, revisions and content
// hashes are computed from paths and contents. Errors come as Dropbox's error_summary JSON.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class Dropbox
{
    public static readonly string[] Hosts = { "api.dropboxapi.com", "content.dropboxapi.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "dropbox.json")));

    record Entry(string Path, bool Folder, string Modified, string Content, bool Deleted, JsonArray Revisions);

    static readonly ConcurrentDictionary<string, Entry> Files = new(Data["files"].AsArray().Select(f => new Entry((string)f["path"], f["content"] == null, (string)f["modified"],
        (string)f["content"], (bool?)f["deleted"] == true, f["revisions"]?.AsArray())).ToDictionary(e => e.Path.ToLowerInvariant()));

    public static Reply Handle(Req r)
    {
        if (r.Path == "/1/oauth2/token")
            return Token(r);
        var token = Regex.Match(r.Header("Authorization") ?? "", "^Bearer (.+)$").Groups[1].Value;
        var dot = token.LastIndexOf('.');
        if (dot < 0 || token != Sign(token[..dot]))
            return Error(401, "invalid_access_token", null);
        JsonNode arg;
        try
        {
            arg = JsonNode.Parse(r.Header("Dropbox-API-Arg") ?? (r.Body.Length > 0 && r.Header("Content-Type")?.StartsWith("application/json") == true ? r.Body : "{}"));
        }
        catch (JsonException e)
        {
            return Reply.Text(400, $"Error in call to API function \"{r.Path[3..]}\": could not decode input as JSON: {e.Message}");
        }
        return (r.Url.Host, r.Path) switch
        {
            ("api.dropboxapi.com", "/2/users/get_current_account") => Reply.Json(Data["account"]),
            ("api.dropboxapi.com", "/2/users/get_space_usage") => Reply.Json(new JsonObject
            {
                ["used"] = Files.Values.Where(f => !f.Folder && !f.Deleted).Sum(f => Size(f.Content)),
                ["allocation"] = new JsonObject { [".tag"] = "individual", ["allocated"] = (long)Data["allocated"] },
            }),
            ("api.dropboxapi.com", "/2/files/get_metadata") => Find(arg, out var e) ?? Reply.Json(Metadata(e)),
            ("api.dropboxapi.com", "/2/files/list_folder") => ListFolder(arg),
            ("api.dropboxapi.com", "/2/files/list_folder/continue") => Continue(arg),
            ("api.dropboxapi.com", "/2/files/list_revisions") => Revisions(arg),
            ("api.dropboxapi.com", "/2/files/search") => Search(arg),
            ("content.dropboxapi.com", "/2/files/download") => Find(arg, out var f) ?? (f.Folder ? Error(409, "path", "not_file")
                : new Reply(200, "application/octet-stream", f.Content) { Headers = { new("Dropbox-API-Result", Metadata(f).ToJsonString()) } }),
            ("content.dropboxapi.com", "/2/files/upload") => Upload(r, arg),
            _ => Reply.Text(404, "Unknown API function"),
        };
    }

    /// <summary>Issues hex(code).mac for an authorization code: the same code always gets the same token.</summary>
    static Reply Token(Req r)
    {
        if (r.Param("grant_type") != "authorization_code")
            return Reply.Json(new { error = "unsupported_grant_type" }, 400);
        var missing = new[] { "client_id", "client_secret", "code" }.FirstOrDefault(k => string.IsNullOrEmpty(r.Param(k)));
        if (missing != null)
            return Reply.Json(new { error = "invalid_request", error_description = "No \"" + missing + "\" specified." }, 400);
        // The same code always gets the same token here, any number of times, with a fixed uid;
        // Dropbox accepts a code only once.
        return Reply.Json(new { access_token = Sign(Convert.ToHexStringLower(Encoding.UTF8.GetBytes(r.Param("code")))), token_type = "bearer", uid = "12345", account_id = (string)Data["account"]["account_id"] });
    }

    static string Mac(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("webapis-dropbox:" + text)))[..16];

    static string Sign(string text) => text + "." + Mac(text);

    /// <summary>The live entry at arg's path (or id:), else a path/not_found error.</summary>
    static Reply Find(JsonNode arg, out Entry entry)
    {
        var path = (string)arg["path"] ?? "";
        entry = path.StartsWith("id:") ? Files.Values.FirstOrDefault(e => Id(e) == path) : Files.GetValueOrDefault(path.ToLowerInvariant());
        if (entry == null || entry.Deleted)
            return Error(409, "path", "not_found");
        return null;
    }

    static Reply ListFolder(JsonNode arg)
    {
        var path = ((string)arg["path"] ?? "").ToLowerInvariant();
        if (path != "" && (Find(arg, out var folder) is Reply notFound || !folder.Folder))
            return Error(409, "path", path == "" || Files.GetValueOrDefault(path) is { Deleted: false } ? "not_folder" : "not_found");
        var cursor = new JsonObject { ["path"] = path, ["recursive"] = (bool?)arg["recursive"] == true, ["deleted"] = (bool?)arg["include_deleted"] == true, ["limit"] = (int?)arg["limit"] ?? 2000, ["offset"] = 0 };
        return Page(cursor);
    }

    static Reply Continue(JsonNode arg)
    {
        try
        {
            return Page(JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)arg["cursor"]))));
        }
        catch (Exception e) when (e is FormatException or JsonException or ArgumentNullException)
        {
            return Error(409, "reset", null);
        }
    }

    /// <summary>The entries under the cursor's folder from its offset on, at most "pageSize" (or the limit asked) a page.</summary>
    static Reply Page(JsonNode cursor)
    {
        var path = (string)cursor["path"];
        var all = Files.Values.Where(e => e.Path.ToLowerInvariant().StartsWith(path + "/") && ((bool)cursor["deleted"] || !e.Deleted)
                && ((bool)cursor["recursive"] || !e.Path[(path.Length + 1)..].Contains('/')))
            .OrderBy(e => e.Path.ToLowerInvariant(), StringComparer.Ordinal).ToList();
        int offset = (int)cursor["offset"], size = Math.Min((int)cursor["limit"], (int)Data["pageSize"]);
        // The cursor only holds an offset, so continuing past the end always gives no entries; a
        // Dropbox cursor instead reports the changes made under the folder since it was issued.
        cursor["offset"] = offset + size;
        return Reply.Json(new JsonObject
        {
            ["entries"] = new JsonArray(all.Skip(offset).Take(size).Select(e => (JsonNode)Metadata(e)).ToArray()),
            ["cursor"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(cursor.ToJsonString())),
            ["has_more"] = offset + size < all.Count,
        });
    }

    /// <summary>The file as it is now, then its earlier revisions, newest first.</summary>
    static Reply Revisions(JsonNode arg)
    {
        if (Find(arg, out var file) is Reply notFound)
            return notFound;
        if (file.Folder)
            return Error(409, "path", "not_file");
        var versions = new[] { file }.Concat((file.Revisions ?? []).Select(v => file with { Modified = (string)v["modified"], Content = (string)v["content"] }));
        return Reply.Json(new JsonObject
        {
            ["is_deleted"] = false,
            ["entries"] = new JsonArray(versions.Take((int?)arg["limit"] ?? 10).Select(v => (JsonNode)Metadata(v)).ToArray()),
        });
    }

    /// <summary>
    /// Files and folders under path whose name (and content, in filename_and_content mode) holds every
    /// token of the query as a word, the last one as a word's beginning: "bat c" finds "bat cave".
    /// </summary>
    static Reply Search(JsonNode arg)
    {
        string path = ((string)arg["path"] ?? "").ToLowerInvariant(), mode = (string)arg["mode"] ?? "filename";
        var tokens = ((string)arg["query"] ?? "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length == 0)
            return Reply.Text(400, "Error in call to API function \"files/search\": query: must not be empty");
        bool Matches(string text)
        {
            var words = Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{N}]+");
            return tokens[..^1].All(words.Contains) && words.Any(w => w.StartsWith(tokens[^1]));
        }
        var found = Files.Values.Where(e => e.Path.ToLowerInvariant().StartsWith(path + "/") && e.Deleted == (mode == "deleted_filename"))
            .Select(e => (e, type: Matches(e.Path[(e.Path.LastIndexOf('/') + 1)..]) ? "filename" : mode == "filename_and_content" && !e.Folder && Matches(e.Content) ? "content" : null))
            .Where(m => m.type != null).OrderBy(m => m.e.Path, StringComparer.OrdinalIgnoreCase).ToList();
        int start = (int?)arg["start"] ?? 0, max = (int?)arg["max_results"] ?? 100;
        return Reply.Json(new JsonObject
        {
            ["matches"] = new JsonArray(found.Skip(start).Take(max).Select(m => (JsonNode)new JsonObject
            {
                ["match_type"] = new JsonObject { [".tag"] = m.type },
                ["metadata"] = Metadata(m.e),
            }).ToArray()),
            ["more"] = found.Count > start + max,
            ["start"] = Math.Min(found.Count, start + max),
        });
    }

    /// <summary>Stores the body at path: overwrite replaces a file, add refuses a taken path or, with autorename, numbers the name.</summary>
    static Reply Upload(Req r, JsonNode arg)
    {
        if (r.Header("Content-Type") != "application/octet-stream")
            return Reply.Text(400, "Error in call to API function \"files/upload\": Bad HTTP \"Content-Type\" header. Expecting \"application/octet-stream\".");
        var path = (string)arg["path"] ?? "";
        if (!path.StartsWith('/') || path.EndsWith('/'))
            return Error(409, "path", "malformed_path");
        var parent = path[..path.LastIndexOf('/')];
        // A missing or deleted parent folder gives not_found here, whereas Dropbox creates the
        // missing folders of an upload's path.
        if (parent != "" && Files.GetValueOrDefault(parent.ToLowerInvariant()) is not { Folder: true, Deleted: false })
            return Error(409, "path", "not_found");
        // Any mode but overwrite, update included, acts as add here, without the rev check Dropbox
        // makes for update; client_modified and strict_conflict are ignored, the time always being
        // now.
        if ((string)arg["mode"] != "overwrite")
        {
            var (stem, ext) = (Path.GetFileNameWithoutExtension(path), Path.GetExtension(path));
            for (var n = 1; Files.GetValueOrDefault(path.ToLowerInvariant()) is { Deleted: false }; n++)
            {
                if ((bool?)arg["autorename"] != true)
                    return Error(409, "path", "conflict");
                path = $"{parent}/{stem} ({n}){ext}";
            }
        }
        var file = new Entry(path, false, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"), r.Body, false, null);
        Files[path.ToLowerInvariant()] = file;
        return Reply.Json(Metadata(file));
    }

    static JsonObject Metadata(Entry e)
    {
        var name = e.Path[(e.Path.LastIndexOf('/') + 1)..];
        if (e.Deleted)
            return new JsonObject { [".tag"] = "deleted", ["name"] = name, ["path_lower"] = e.Path.ToLowerInvariant(), ["path_display"] = e.Path };
        var m = new JsonObject { [".tag"] = e.Folder ? "folder" : "file", ["name"] = name, ["id"] = Id(e), ["path_lower"] = e.Path.ToLowerInvariant(), ["path_display"] = e.Path };
        if (!e.Folder)
        {
            m["client_modified"] = e.Modified;
            m["server_modified"] = e.Modified;
            m["rev"] = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(e.Path + e.Modified)))[..12];
            m["size"] = Size(e.Content);
            // Dropbox hashes content in 4 MB blocks and then hashes the joined block hashes;
            // treating the whole content as one block, as here, gives the same value only for
            // content of at most one block.
            m["content_hash"] = Convert.ToHexStringLower(SHA256.HashData(SHA256.HashData(Encoding.UTF8.GetBytes(e.Content))));
            m["has_explicit_shared_members"] = false;
        }
        return m;
    }

    static string Id(Entry e) => "id:" + Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(e.Path.ToLowerInvariant())))[..22].Replace('+', '-').Replace('/', '_');

    static long Size(string content) => Encoding.UTF8.GetByteCount(content);

    /// <summary>Dropbox's error answer, e.g. path/not_found/.. for tag "path" and subtag "not_found".</summary>
    static Reply Error(int status, string tag, string subtag)
    {
        var error = new JsonObject { [".tag"] = tag };
        if (subtag != null)
            error[tag] = new JsonObject { [".tag"] = subtag };
        return Reply.Json(new JsonObject { ["error_summary"] = tag + "/" + (subtag != null ? subtag + "/" : "") + "..", ["error"] = error }, status);
    }
}
