// Stand-in for the OneDrive API v1.0 (api.onedrive.com) as OneDriveConnector calls it: /drives,
// the children of a drive's root or of a folder (/drive/root/children, /drive/items/{id}/children,
// /drives/{id}/root/children, /drives/{id}/items/{id}/children) and a file's content
// (/drive/items/{id}/content). The drives and their items come from data/onedrive.json; an item's
// size, hashes, child count, parent reference and web URL are computed from it, and its owner is
// the signed-in user of MicrosoftLogin. MicrosoftGraph serves the same drives under /me/drive. A
// request needs an access token of MicrosoftLogin for api.onedrive.com.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class OneDrive
{
    public static readonly string[] Hosts = { "api.onedrive.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "onedrive.json")));
    public static IEnumerable<JsonNode> Items => Data["items"].AsArray();
    public static IEnumerable<JsonNode> DriveData => Data["drives"].AsArray();

    public static Reply Handle(Req r)
    {
        if (!MicrosoftLogin.Check(r, "api.onedrive.com"))
            return Error(401, "unauthenticated", "Access token is empty or invalid.");
        var path = r.Path.StartsWith("/v1.0") ? r.Path[5..] : r.Path;
        return path == "/drives" ? Reply.Json(new { value = new JsonArray(DriveData.Select(Drive).ToArray()) }) : Drives(r, path) ?? Error(404, "itemNotFound", "Item does not exist");
    }

    /// <summary>The drive paths both APIs share (/drive/..., /drives/{id}/...); null when the path is none of them.</summary>
    public static Reply Drives(Req r, string path)
    {
        var m = Regex.Match(path, @"^/(?:drive|drives/(?<drive>[^/]+))/(?:root|items/(?<item>[^/]+))/(?<what>children|content)$");
        if (!m.Success)
            return null;
        var drive = m.Groups["drive"].Success ? Uri.UnescapeDataString(m.Groups["drive"].Value) : (string)DriveData.First()["id"];
        var item = m.Groups["item"].Success
            ? Items.FirstOrDefault(i => (string)i["id"] == Uri.UnescapeDataString(m.Groups["item"].Value) && (string)i["drive"] == drive)
            : Items.FirstOrDefault(i => i["parent"] == null && (string)i["drive"] == drive);
        if (item == null)
            return Error(404, "itemNotFound", "Item does not exist");
        if (m.Groups["what"].Value == "content")
            return item["content"] == null ? Error(400, "notSupported", "The item is a folder.") : new Reply(200, (string)item["mimeType"], (string)item["content"]);
        return Page(r, Items.Where(i => (string)i["parent"] == (string)item["id"]).Select(Item));
    }

    /// <summary>A page of values, $top (at most 200) from $skip, with an @odata.nextLink to the rest.</summary>
    public static Reply Page(Req r, IEnumerable<JsonNode> all, bool count = false)
    {
        var list = all.ToList();
        int top = Math.Min(int.TryParse(r.Query["$top"], out var t) ? t : 200, 200), skip = int.TryParse(r.Query["$skip"], out var s) ? s : 0;
        var page = new JsonObject();
        if (count)
            page["@odata.count"] = list.Count;
        page["value"] = new JsonArray(list.Skip(skip).Take(top).ToArray());
        if (skip + top < list.Count)
        {
            var q = System.Web.HttpUtility.ParseQueryString(r.Url.Query);
            q["$skip"] = (skip + top).ToString();
            page["@odata.nextLink"] = r.Url.GetLeftPart(UriPartial.Path) + "?" + q;
        }
        return new Reply(200, "application/json", page.ToJsonString());
    }

    static JsonNode Owner => new JsonObject { ["user"] = new JsonObject { ["id"] = (string)MicrosoftLogin.User["id"], ["displayName"] = (string)MicrosoftLogin.User["displayName"], ["email"] = (string)MicrosoftLogin.User["mail"] } };

    public static JsonNode Drive(JsonNode d)
    {
        var drive = d.DeepClone().AsObject();
        long used = Items.Where(i => (string)i["drive"] == (string)d["id"] && i["content"] != null).Sum(Size);
        drive["quota"]["used"] = used;
        drive["quota"]["remaining"] = (long)d["quota"]["total"] - used;
        drive["owner"] = Owner;
        drive["createdBy"] = Owner;
        drive["lastModifiedBy"] = Owner;
        drive["lastModifiedDateTime"] = Items.Where(i => (string)i["drive"] == (string)d["id"]).Max(i => (string)i["lastModifiedDateTime"]);
        return drive;
    }

    static long Size(JsonNode i) => i["content"] == null ? Items.Where(c => (string)c["parent"] == (string)i["id"]).Sum(Size) : Encoding.UTF8.GetByteCount((string)i["content"]);

    static string PathOf(JsonNode i) => i["parent"] == null ? "" : PathOf(Items.First(p => (string)p["id"] == (string)i["parent"])) + "/" + (string)i["name"];

    /// <summary>A driveItem as the APIs answer it.</summary>
    public static JsonNode Item(JsonNode i)
    {
        var drive = DriveData.First(d => (string)d["id"] == (string)i["drive"]);
        var item = new JsonObject
        {
            ["id"] = (string)i["id"], ["name"] = (string)i["name"], ["size"] = Size(i),
            ["eTag"] = $"\"{{{i["id"]},1}}\"", ["cTag"] = $"\"c:{{{i["id"]},1}}\"",
            ["createdDateTime"] = (string)i["createdDateTime"], ["lastModifiedDateTime"] = (string)i["lastModifiedDateTime"],
            ["webUrl"] = (string)drive["webUrl"] + PathOf(i), ["createdBy"] = Owner, ["lastModifiedBy"] = Owner,
            ["fileSystemInfo"] = new JsonObject { ["createdDateTime"] = (string)i["createdDateTime"], ["lastModifiedDateTime"] = (string)i["lastModifiedDateTime"] },
        };
        if (i["parent"] != null)
        {
            var parent = Items.First(p => (string)p["id"] == (string)i["parent"]);
            item["parentReference"] = new JsonObject { ["driveId"] = (string)drive["id"], ["driveType"] = (string)drive["driveType"], ["id"] = (string)parent["id"], ["path"] = "/drive/root:" + PathOf(parent) };
        }
        if (i["content"] == null)
            item["folder"] = new JsonObject { ["childCount"] = Items.Count(c => (string)c["parent"] == (string)i["id"]) };
        else
            item["file"] = new JsonObject { ["mimeType"] = (string)i["mimeType"], ["hashes"] = new JsonObject { ["sha1Hash"] = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes((string)i["content"]))) } };
        return item;
    }

    static Reply Error(int status, string code, string message) => Reply.Json(new { error = new { code, message } }, status);
}
