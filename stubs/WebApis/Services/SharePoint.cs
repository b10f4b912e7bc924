// Stand-in for SharePoint Online's REST API (/_api) on the team site garvo.sharepoint.com, as
// Office365Connector and its sign-in Office365OAuth2 call it: web/currentuser (JSON), and as
// OData Atom feeds web/webinfos, web/lists, a list (web/lists('id') or Web/Lists(guid'id')) and its
// items, paged by $top with a $skiptoken next link, a folder's Folders and Files
// (web/GetFolderByServerRelativeUrl('...')) and a file's content (web/GetFileById('id')/$value).
// A sub-site's path comes before /_api. Entries link their related feeds (a list's Items, a web's
// Lists) as SharePoint does, so those links work as GetDataFeed values. Webs, lists, folders and
// files come from data/sharepoint.json. A request needs a MicrosoftLogin access token issued for
// this site (the resource of the token request); errors come as SharePoint's m:error XML.
using System.Security;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class SharePoint
{
    public static readonly string[] Hosts = { "garvo.sharepoint.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "sharepoint.json")));
    static IEnumerable<JsonNode> All(string name) => Data[name].AsArray();
    const string Related = "http://schemas.microsoft.com/ado/2007/08/dataservices/related/";

    public static Reply Handle(Req r)
    {
        if (!MicrosoftLogin.Check(r, r.Url.Host))
            return Reply.Json(new { error_description = "Invalid JWT token. The token is not valid for this site." }, 401);
        var path = Uri.UnescapeDataString(r.Path);
        var at = path.IndexOf("/_api/", StringComparison.OrdinalIgnoreCase);
        var web = at < 0 ? null : All("webs").FirstOrDefault(w => string.Equals((string)w["url"], path[..at].TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
        if (web == null)
            return Error(404, "-2147024894, System.IO.FileNotFoundException", "File Not Found.");
        var site = $"https://{r.Url.Host}{web["url"]}/_api/";
        var api = path[(at + 6)..].TrimEnd('/');
        Match m;
        // The Accept header is never read. This stub always answers currentuser with JSON and
        // every other route with Atom XML, while SharePoint Online returns JSON for any of these
        // routes when the request asks for it with an Accept header of application/json.
        if (Is(api, "web/currentuser"))
            return Reply.Json(Data["user"]);
        if (Is(api, "web/webinfos"))
            return Feed(site, All("webs").Where(w => ((string)w["url"]).Length > 0 && Parent((string)w["url"]) == (string)web["url"]).Select(w =>
                Entry(site, $"Web/Webs(guid'{w["id"]}')", "SP.WebInformation", [], ("Id", (string)w["id"], "Edm.Guid"), ("Title", (string)w["title"], null),
                      ("ServerRelativeUrl", (string)w["url"], null), ("Created", (string)w["created"], "Edm.DateTime"), ("WebTemplate", "STS", null))), null);
        if (Is(api, "web/lists"))
            return Feed(site, web["lists"].AsArray().Select(l => List(site, l)), null);
        if ((m = Match(api, @"^web/lists\((?:guid)?'(?<id>[^']*)'\)(?<items>/items)?$")).Success)
        {
            var list = web["lists"].AsArray().FirstOrDefault(l => string.Equals((string)l["id"], m.Groups["id"].Value, StringComparison.OrdinalIgnoreCase));
            if (list == null)
                return Error(404, "-2147024809, System.ArgumentException", "Value does not fall within the expected range.");
            return m.Groups["items"].Success ? Items(r, site, list) : Feed(site, [List(site, list)], null, single: true);
        }
        if ((m = Match(api, @"^web/GetFolderByServerRelativeUrl\('(?<f>[^']*)'\)/(?<what>Folders|Files)$")).Success)
        {
            var folder = (string)web["url"] + "/" + m.Groups["f"].Value.Trim('/');
            folder = folder.TrimEnd('/');
            if (folder.Length > ((string)web["url"]).Length && !All("folders").Any(f => string.Equals((string)f["url"], folder, StringComparison.OrdinalIgnoreCase)))
                return Error(404, "-2147024894, System.IO.FileNotFoundException", "File Not Found.");
            if (m.Groups["what"].Value.Equals("Folders", StringComparison.OrdinalIgnoreCase))
                return Feed(site, All("folders").Where(f => string.Equals(Parent((string)f["url"]), folder, StringComparison.OrdinalIgnoreCase)).Select(f =>
                    Entry(site, $"Web/GetFolderByServerRelativeUrl('{f["url"]}')", "SP.Folder", [("Files", $"Web/GetFolderByServerRelativeUrl('{f["url"]}')/Files", true)],
                          ("Name", ((string)f["url"]).Split('/')[^1], null), ("ServerRelativeUrl", (string)f["url"], null), ("UniqueId", (string)f["id"], "Edm.Guid"),
                          ("ItemCount", All("files").Count(x => (string)x["folder"] == (string)f["url"]).ToString(), "Edm.Int32"))), null);
            return Feed(site, All("files").Where(x => string.Equals((string)x["folder"], folder, StringComparison.OrdinalIgnoreCase)).Select(x =>
                Entry(site, $"Web/GetFileById('{x["id"]}')", "SP.File", [],
                      ("Name", (string)x["name"], null), ("Title", (string)x["title"], null), ("UniqueId", (string)x["id"], "Edm.Guid"),
                      ("ServerRelativeUrl", $"{x["folder"]}/{x["name"]}", null), ("Length", Encoding.UTF8.GetByteCount((string)x["content"]).ToString(), "Edm.Int64"))), null);
        }
        if ((m = Match(api, @"^web/GetFileById\('(?<id>[^']*)'\)/\$value$")).Success)
        {
            var file = All("files").FirstOrDefault(x => string.Equals((string)x["id"], m.Groups["id"].Value, StringComparison.OrdinalIgnoreCase));
            return file == null ? Error(404, "-2147024894, System.IO.FileNotFoundException", "File Not Found.") : new Reply(200, "application/octet-stream", (string)file["content"]);
        }
        return Error(400, "-1, Microsoft.SharePoint.Client.InvalidClientQueryException", $"The expression \"{api}\" is not valid.");
    }

    static bool Is(string api, string route) => string.Equals(api, route, StringComparison.OrdinalIgnoreCase);

    static Match Match(string api, string pattern) => Regex.Match(api, pattern, RegexOptions.IgnoreCase);

    static string Parent(string url) => url.Contains('/') ? url[..url.LastIndexOf('/')] : "";

    static string List(string site, JsonNode l) => Entry(site, $"Web/Lists(guid'{l["id"]}')", "SP.List", [("Items", $"Web/Lists(guid'{l["id"]}')/Items", true)],
        ("Id", (string)l["id"], "Edm.Guid"), ("Title", (string)l["title"], null), ("ItemCount", l["items"].AsArray().Count.ToString(), "Edm.Int32"),
        ("Created", (string)l["created"], "Edm.DateTime"), ("BaseTemplate", "100", "Edm.Int32"), ("Hidden", "false", "Edm.Boolean"));

    /// <summary>A list's items from $skiptoken's p_ID on, $top (100 by default) a page, with a next link while more remain.</summary>
    static Reply Items(Req r, string site, JsonNode list)
    {
        var items = list["items"].AsArray();
        // Only $top and $skiptoken are read from the query. Other OData options, such as $select,
        // $filter and $orderby, are ignored here, whereas SharePoint applies them to the items it
        // returns.
        var top = int.TryParse(r.Query["$top"], out var t) && t > 0 ? t : 100;
        var after = Regex.Match(r.Query["$skiptoken"] ?? "", @"p_ID=(\d+)") is { Success: true } s ? int.Parse(s.Groups[1].Value) : 0;
        var href = $"Web/Lists(guid'{list["id"]}')/Items";
        // Each item's Id and ID come from its position in the list plus one, so they never skip a
        // number. In SharePoint an item keeps its stored ID, so deleted items leave gaps in the
        // numbering.
        var entries = items.Select((item, i) => (item, id: i + 1)).Where(x => x.id > after).Take(top).Select(x =>
            Entry(site, $"{href}({x.id})", "SP.Data.ListItem", [("ParentList", $"Web/Lists(guid'{list["id"]}')", false)],
                  new[] { ("Id", x.id.ToString(), "Edm.Int32"), ("ID", x.id.ToString(), "Edm.Int32") }
                      .Concat(x.item.AsObject().Select(p => (p.Key, p.Value?.ToString(), p.Value is JsonValue v && v.TryGetValue<int>(out _) ? "Edm.Double" : null))).ToArray())).ToList();
        var last = after + entries.Count;
        var next = last < items.Count ? $"{site}{href}?%24skiptoken=Paged%3dTRUE%26p_ID%3d{last}&%24top={top}" : null;
        return Feed(site, entries, next);
    }

    /// <summary>An Atom entry: its id and edit link, links to related resources (title, href, a feed or an entry) and m:properties.</summary>
    static string Entry(string site, string href, string type, (string title, string href, bool feed)[] links, params (string name, string value, string edm)[] props) =>
        $"<entry><id>{X(site + href)}</id><category term=\"{type}\" scheme=\"http://schemas.microsoft.com/ado/2007/08/dataservices/scheme\" />" +
        $"<link rel=\"edit\" href=\"{X(href)}\" />" +
        string.Concat(links.Select(l => $"<link rel=\"{Related}{l.title}\" type=\"application/atom+xml;type={(l.feed ? "feed" : "entry")}\" title=\"{l.title}\" href=\"{X(l.href)}\" />")) +
        "<title /><updated>2017-06-12T00:00:00Z</updated><author><name /></author><content type=\"application/xml\"><m:properties>" +
        string.Concat(props.Select(p => p.value == null ? $"<d:{p.name} m:null=\"true\" />" : $"<d:{p.name}{(p.edm == null ? "" : $" m:type=\"{p.edm}\"")}>{X(p.value)}</d:{p.name}>")) +
        "</m:properties></content></entry>";

    static Reply Feed(string site, IEnumerable<string> entries, string next, bool single = false)
    {
        const string ns = "xmlns=\"http://www.w3.org/2005/Atom\" xmlns:d=\"http://schemas.microsoft.com/ado/2007/08/dataservices\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\"";
        var body = single
            ? entries.Single().Replace("<entry>", $"<entry xml:base=\"{X(site)}\" {ns}>")
            : $"<feed xml:base=\"{X(site)}\" {ns}><id>{X(site)}</id><title /><updated>2017-06-12T00:00:00Z</updated>" + string.Concat(entries) +
              (next == null ? "" : $"<link rel=\"next\" href=\"{X(next)}\" />") + "</feed>";
        return new Reply(200, "application/atom+xml;type=" + (single ? "entry" : "feed") + ";charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + body);
    }

    static string X(string text) => SecurityElement.Escape(text);

    static Reply Error(int status, string code, string message) => new(status, "application/xml;charset=utf-8",
        $"<?xml version=\"1.0\" encoding=\"utf-8\"?><m:error xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\"><m:code>{code}</m:code><m:message xml:lang=\"en-US\">{X(message)}</m:message></m:error>");
}
