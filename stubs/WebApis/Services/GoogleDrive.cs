// Stand-in for what GoogleDriveConnector calls of Google Drive and Sheets:
// - Drive API v2 on www.googleapis.com/drive/v2: files (paged by the data's pageSize with
//   nextLink; q of clauses joined by "and": title = / contains '..', mimeType = '..',
//   '<id>' in parents, trashed = false), files/{id} (PUT: new title and parents),
//   files/{id}?alt=media (the content) and files/{id}/revisions;
// - uploads on www.googleapis.com/upload/drive/v2: POST files (a new file) and PUT files/{id} (new
//   content); with convert=true a CSV becomes a spreadsheet of one sheet;
// - the Sheets feeds: spreadsheets.google.com/feeds/spreadsheets/private/full and
//   feeds/worksheets/{key}/private/full (Atom), a sheet as CSV by gid from
//   docs.google.com/spreadsheets/d/{key}/export, or by its place from
//   spreadsheets.google.com/feeds/download/spreadsheets/Export.
// Requests need an access token from GoogleOAuth. Files come from data/google-drive.json; those
// uploaded are kept while the stand-in runs.
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace WebApis.Services;

static class GoogleDrive
{
    public static readonly string[] Hosts = { "www.googleapis.com/drive/v2", "www.googleapis.com/upload/drive/v2", "spreadsheets.google.com", "docs.google.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "google-drive.json")));
    static readonly JsonArray Files = Data["files"].AsArray();
    const string Spreadsheet = "application/vnd.google-apps.spreadsheet";
    static readonly XNamespace Atom = "http://www.w3.org/2005/Atom", Gs = "http://schemas.google.com/spreadsheets/2006";
    static int made;

    public static Reply Handle(Req r)
    {
        if (GoogleOAuth.Check(r) is Reply refused)
            return refused;
        lock (Files)
        {
            var path = r.Url.Host + r.Path;
            Match m;
            if (path == "www.googleapis.com/drive/v2/files")
                return List(r);
            if ((m = Regex.Match(path, "^www.googleapis.com/(upload/)?drive/v2/files(?:/([^/]+))?(/revisions)?$")).Success)
            {
                var file = m.Groups[2].Success ? Files.FirstOrDefault(f => (string)f["id"] == m.Groups[2].Value) : null;
                if (m.Groups[2].Success && file == null)
                    return GoogleOAuth.Error(404, "File not found: " + m.Groups[2].Value, "notFound");
                if (m.Groups[1].Success)
                    return Upload(r, file);
                if (m.Groups[3].Success)
                    return Reply.Json(new { kind = "drive#revisionList", items = (file["revisions"]?.AsArray() ?? new JsonArray(new JsonObject { ["id"] = "1", ["modifiedDate"] = (string)file["modifiedDate"] }))
                        .Select(rev => Revision(file, rev)).ToArray() });
                if (r.Method == "PUT")
                    return Rename(r, file);
                if (r.Param("alt") != "media")
                    return Reply.Json(Item(file));
                return file["content"] == null
                    ? GoogleOAuth.Error(403, "Only files with binary content can be downloaded. Use Export with Google Docs files.", "fileNotDownloadable")
                    : new Reply(200, (string)file["mimeType"], (string)file["content"]);
            }
            if (path == "spreadsheets.google.com/feeds/spreadsheets/private/full")
                return Feed("https://spreadsheets.google.com/feeds/spreadsheets/private/full", "Available Spreadsheets",
                    Files.Where(f => (string)f["mimeType"] == Spreadsheet).Select(f => Entry("https://spreadsheets.google.com/feeds/spreadsheets/private/full/" + f["id"], f, (string)f["title"],
                        new XElement(Atom + "author", new XElement(Atom + "name", (string)Data["owner"]["displayName"]), new XElement(Atom + "email", (string)Data["owner"]["emailAddress"])))));
            if ((m = Regex.Match(path, "^spreadsheets.google.com/feeds/worksheets/([^/]+)/private/full$")).Success)
            {
                var sheets = Sheets(m.Groups[1].Value);
                if (sheets == null)
                    return Reply.Text(404, "Spreadsheet not found");
                var feed = "https://spreadsheets.google.com/feeds/worksheets/" + m.Groups[1].Value + "/private/full";
                var file = Files.First(f => (string)f["id"] == m.Groups[1].Value);
                return Feed(feed, (string)file["title"], sheets.Select((s, i) =>
                {
                    var rows = ((string)s["csv"]).TrimEnd('\n').Split('\n');
                    return Entry(feed + "/od" + (i + 6), file, (string)s["title"],
                        new XElement(Gs + "rowCount", rows.Length), new XElement(Gs + "colCount", rows[0].Split(',').Length),
                        new XElement(Atom + "link", new XAttribute("rel", "http://schemas.google.com/visualization/2008#visualizationApi"),
                            new XAttribute("href", $"https://docs.google.com/spreadsheets/d/{m.Groups[1].Value}/gviz/tq?gid={s["gid"]}")));
                }));
            }
            if ((m = Regex.Match(path, "^docs.google.com/spreadsheets/d/([^/]+)/export$")).Success)
                return Csv(Sheets(m.Groups[1].Value)?.FirstOrDefault(s => (string)s["gid"] == r.Param("gid")));
            if (path == "spreadsheets.google.com/feeds/download/spreadsheets/Export")
                return Csv(int.TryParse(r.Param("gid"), out var place) ? Sheets(r.Param("key"))?.ElementAtOrDefault(place) : null);
            return GoogleOAuth.Error(404, "Not Found", "notFound");
        }
    }

    static JsonArray Sheets(string key) => Files.FirstOrDefault(f => (string)f["id"] == key)?["sheets"]?.AsArray();

    static Reply Csv(JsonNode sheet) => sheet == null ? Reply.Text(404, "Not Found") : new Reply(200, "text/csv; charset=utf-8", (string)sheet["csv"]);

    static Reply List(Req r)
    {
        // Only the clause forms below are understood here, and any other Drive query term gives
        // the 400. "trashed = false" is accepted and ignored, since Item marks every file
        // untrashed.
        var clauses = Regex.Split(r.Param("q") ?? "", @"\s+and\s+", RegexOptions.IgnoreCase).Where(c => c.Trim().Length > 0).ToList();
        var tests = new List<Func<JsonNode, bool>>();
        foreach (var clause in clauses)
        {
            Match m;
            if ((m = Regex.Match(clause, @"^\s*(title|mimeType)\s*(=|!=|contains)\s*'([^']*)'\s*$")).Success)
            {
                var (field, op, value) = (m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value);
                tests.Add(f => op == "contains" ? ((string)f[field]).Contains(value, StringComparison.OrdinalIgnoreCase) : ((string)f[field] == value) == (op == "="));
            }
            else if ((m = Regex.Match(clause, @"^\s*'([^']*)'\s+in\s+parents\s*$")).Success)
                tests.Add(f => (string)f["parent"] == m.Groups[1].Value);
            else if (!Regex.IsMatch(clause, @"^\s*trashed\s*=\s*false\s*$"))
                return GoogleOAuth.Error(400, "Invalid Value", "invalid");
        }
        var found = Files.Where(f => tests.All(t => t(f))).ToList();
        // The page size is always the data's pageSize, and a maxResults parameter is ignored,
        // unlike Drive v2, which honours it. pageToken is a decimal offset: with 12 matches and
        // size 5, the nextLinks carry 5 and then 10.
        int start = int.TryParse(r.Param("pageToken"), out var token) ? token : 0, size = (int)Data["pageSize"];
        var page = new JsonObject { ["kind"] = "drive#fileList", ["items"] = new JsonArray(found.Skip(start).Take(size).Select(Item).ToArray()) };
        if (start + size < found.Count)
            page["nextLink"] = "https://www.googleapis.com/drive/v2/files?pageToken=" + (start + size) + (r.Param("q") == null ? "" : "&q=" + Uri.EscapeDataString(r.Param("q")));
        return Reply.Json(page);
    }

    static JsonNode Item(JsonNode f)
    {
        var id = (string)f["id"];
        // createdDate copies modifiedDate here, so it moves with every upload, where Drive keeps a
        // file's creation time.
        var item = new JsonObject
        {
            ["kind"] = "drive#file", ["id"] = id, ["title"] = (string)f["title"], ["mimeType"] = (string)f["mimeType"],
            ["createdDate"] = (string)f["modifiedDate"], ["modifiedDate"] = (string)f["modifiedDate"],
            ["labels"] = new JsonObject { ["starred"] = false, ["hidden"] = false, ["trashed"] = false, ["restricted"] = false, ["viewed"] = true },
            ["parents"] = new JsonArray(new JsonObject { ["kind"] = "drive#parentReference", ["id"] = (string)f["parent"], ["isRoot"] = (string)f["parent"] == "root" }),
            ["ownerNames"] = new JsonArray((string)Data["owner"]["displayName"]), ["owners"] = new JsonArray(Data["owner"].DeepClone()),
            ["editable"] = true, ["shared"] = false, ["webViewLink"] = "https://drive.google.com/file/d/" + id + "/view",
        };
        if (f["content"] != null)
        {
            item["downloadUrl"] = "https://www.googleapis.com/drive/v2/files/" + id + "?alt=media";
            item["fileSize"] = Encoding.UTF8.GetByteCount((string)f["content"]).ToString();
            item["fileExtension"] = Path.GetExtension((string)f["title"]).TrimStart('.');
        }
        return item;
    }

    static JsonNode Revision(JsonNode file, JsonNode rev) => new JsonObject
    {
        ["kind"] = "drive#revision", ["id"] = (string)rev["id"], ["mimeType"] = (string)file["mimeType"], ["modifiedDate"] = (string)rev["modifiedDate"],
        ["lastModifyingUserName"] = (string)Data["owner"]["displayName"], ["pinned"] = false,
        ["fileSize"] = rev["content"] == null ? null : Encoding.UTF8.GetByteCount((string)rev["content"]).ToString(),
    };

    /// <summary>POST: a new file of the body; PUT: the file's content replaced. convert=true makes a CSV one sheet of a spreadsheet.</summary>
    static Reply Upload(Req r, JsonNode file)
    {
        if ((r.Method == "POST") != (file == null))
            return GoogleOAuth.Error(405, "Method Not Allowed", "methodNotAllowed");
        if (file == null)
            Files.Add(file = new JsonObject { ["id"] = "1new" + ++made, ["title"] = "Untitled", ["parent"] = "root" });
        file["modifiedDate"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
        if (r.Param("convert") == "true" && r.Header("Content-Type")?.StartsWith("text/csv") == true)
        {
            file["mimeType"] = Spreadsheet;
            file["sheets"] = new JsonArray(new JsonObject { ["title"] = "Sheet1", ["gid"] = (++made * 7919).ToString(), ["csv"] = r.Body });
            file.AsObject().Remove("content");
        }
        else
        {
            file["mimeType"] = r.Header("Content-Type") ?? "application/octet-stream";
            file["content"] = r.Body;
        }
        return Reply.Json(Item(file));
    }

    static Reply Rename(Req r, JsonNode file)
    {
        // Only title and the first parent's id are applied here. Drive's update applies the other
        // metadata fields of the body too, and all listed parents.
        var change = JsonNode.Parse(r.Body);
        var parent = (string)change["parents"]?[0]?["id"];
        if (parent != null && !Files.Any(f => (string)f["id"] == parent && ((string)f["mimeType"]).EndsWith(".folder")))
            return GoogleOAuth.Error(404, "File not found: " + parent, "notFound");
        if (parent != null) file["parent"] = parent;
        if (change["title"] != null) file["title"] = (string)change["title"];
        return Reply.Json(Item(file));
    }

    static Reply Feed(string id, string title, IEnumerable<XElement> entries) => new(200, "application/atom+xml; charset=UTF-8",
        new XElement(Atom + "feed", new XAttribute(XNamespace.Xmlns + "gs", Gs.NamespaceName),
            new XElement(Atom + "id", id), new XElement(Atom + "title", title), entries).ToString(SaveOptions.DisableFormatting));

    static XElement Entry(string id, JsonNode file, string title, params XElement[] more) =>
        new(Atom + "entry", new XElement(Atom + "id", id), new XElement(Atom + "updated", (string)file["modifiedDate"]), new XElement(Atom + "title", title), more);
}
