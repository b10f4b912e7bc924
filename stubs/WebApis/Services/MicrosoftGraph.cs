// Stand-in for the Microsoft Graph API v1.0 (graph.microsoft.com) as OneDriveConnectorV2,
// Outlook365Connector and MSGraphOAuth2Implementation call it: /me and /users; the signed-in
// user's drives (/me/drives, children and content under /me/drive and /drives/{id}, as OneDrive
// serves them), /me/drive/search(q='...'), /me/drive/recent and /me/drive/sharedWithMe; Outlook's
// /me/mailFolders (and a folder's childFolders, by id or well-known name), /me/messages (all or a
// folder's, with $search), a message's attachments, /me/calendar/events and /me/contacts.
// Collections page by $top and $skip with @odata.nextLink, and give @odata.count for $count=true.
// Drives come from data/onedrive.json, the user from data/microsoft-login.json, the rest from
// data/microsoft-graph.json. A request needs an access token of MicrosoftLogin for graph.microsoft.com.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class MicrosoftGraph
{
    public static readonly string[] Hosts = { "graph.microsoft.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "microsoft-graph.json")));
    static IEnumerable<JsonNode> List(string name) => Data[name].AsArray();

    public static Reply Handle(Req r)
    {
        // Every failed token check gets the empty-token message here. Graph answers an invalid or
        // expired token with a different message under the same code.
        if (!MicrosoftLogin.Check(r, "graph.microsoft.com"))
            return Error(401, "InvalidAuthenticationToken", "Access token is empty.");
        var path = Uri.UnescapeDataString(r.Path.StartsWith("/v1.0") ? r.Path[5..] : r.Path).TrimEnd('/');
        bool count = r.Query["$count"] == "true";
        Match m;
        switch (path)
        {
            case "/me":
                return Reply.Json(MicrosoftLogin.User);
            case "/users":
                return OneDrive.Page(r, List("users").Select(u => u.DeepClone()), count);
            case "/me/drives":
                return OneDrive.Page(r, OneDrive.DriveData.Select(OneDrive.Drive), count);
            case "/me/drive/recent":
                return OneDrive.Page(r, OneDrive.Items.Where(i => i["lastAccessedDateTime"] != null).OrderByDescending(i => (string)i["lastAccessedDateTime"]).Select(i => Remote(i)), count);
            case "/me/drive/sharedWithMe":
                return OneDrive.Page(r, OneDrive.Items.Where(i => i["sharedDateTime"] != null).Select(i => Remote(i)), count);
            case "/me/mailFolders":
                return OneDrive.Page(r, List("mailFolders").Where(f => f["parentFolderId"] == null).Select(Folder), count);
            case "/me/messages":
                return Messages(r, List("messages"), count);
            case "/me/calendar/events":
                return OneDrive.Page(r, List("events").Select(Event), count);
            case "/me/contacts":
                return OneDrive.Page(r, List("contacts").Select(Contact), count);
        }
        if ((m = Regex.Match(path, @"^/me/drive/search\(q='(?<q>.*)'\)$")).Success)
        {
            var q = m.Groups["q"].Value;
            var drive = (string)OneDrive.DriveData.First()["id"];
            return OneDrive.Page(r, OneDrive.Items.Where(i => (string)i["drive"] == drive && i["parent"] != null && q.Length > 0
                && (((string)i["name"]).Contains(q, StringComparison.OrdinalIgnoreCase) || ((string)i["content"] ?? "").Contains(q, StringComparison.OrdinalIgnoreCase))).Select(OneDrive.Item), count);
        }
        if ((m = Regex.Match(path, @"^/me/mailFolders/(?<id>[^/]+)/(?<what>messages|childFolders)$")).Success)
        {
            var folder = List("mailFolders").FirstOrDefault(f => (string)f["id"] == m.Groups["id"].Value || string.Equals((string)f["wellKnownName"], m.Groups["id"].Value, StringComparison.OrdinalIgnoreCase));
            if (folder == null)
                return Error(404, "ErrorItemNotFound", "The specified object was not found in the store.");
            return m.Groups["what"].Value == "messages"
                ? Messages(r, List("messages").Where(x => (string)x["folder"] == (string)folder["id"]), count)
                : OneDrive.Page(r, List("mailFolders").Where(f => (string)f["parentFolderId"] == (string)folder["id"]).Select(Folder), count);
        }
        if ((m = Regex.Match(path, @"^/me/messages/(?<id>[^/]+)/attachments$")).Success)
        {
            var message = List("messages").FirstOrDefault(x => (string)x["id"] == m.Groups["id"].Value);
            if (message == null)
                return Error(404, "ErrorItemNotFound", "The specified object was not found in the store.");
            return OneDrive.Page(r, message["attachments"].AsArray().Select(a => { var at = a.DeepClone(); at["@odata.type"] = "#microsoft.graph.fileAttachment"; return at; }), count);
        }
        return OneDrive.Drives(r, path.StartsWith("/me/drive/") ? path[3..] : path)
               ?? Error(400, "BadRequest", $"Resource not found for the segment '{path.Split('/').Last()}'.");
    }

    /// <summary>A recent or shared item: the item as its own drive has it, under remoteItem.</summary>
    static JsonNode Remote(JsonNode i)
    {
        var item = OneDrive.Item(i).AsObject();
        var remote = OneDrive.Item(i).AsObject();
        foreach (var it in new[] { item, remote })
            if (i["lastAccessedDateTime"] != null)
                it["fileSystemInfo"]["lastAccessedDateTime"] = (string)i["lastAccessedDateTime"];
        if (i["sharedDateTime"] != null)
            remote["shared"] = new JsonObject { ["scope"] = "users", ["sharedDateTime"] = (string)i["sharedDateTime"] };
        item["remoteItem"] = remote;
        return item;
    }

    static JsonNode Folder(JsonNode f)
    {
        var all = List("messages").Where(x => (string)x["folder"] == (string)f["id"]).ToList();
        return new JsonObject
        {
            ["id"] = (string)f["id"], ["displayName"] = (string)f["displayName"], ["parentFolderId"] = (string)f["parentFolderId"] ?? "AAMkRoot",
            ["childFolderCount"] = List("mailFolders").Count(c => (string)c["parentFolderId"] == (string)f["id"]),
            ["totalItemCount"] = all.Count, ["unreadItemCount"] = all.Count(x => !(bool)x["isRead"]),
        };
    }

    /// <summary>Messages newest first; $search matches the subject, body or sender.</summary>
    static Reply Messages(Req r, IEnumerable<JsonNode> messages, bool count)
    {
        var search = r.Query["$search"]?.Trim('"');
        return OneDrive.Page(r, messages
            .Where(x => string.IsNullOrEmpty(search) || new[] { "subject", "body", "from" }.Any(k => ((string)x[k]).Contains(search, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(x => (string)x["receivedDateTime"]).Select(Message), count);
    }

    static JsonNode Address(string email) => new JsonObject { ["emailAddress"] = new JsonObject { ["name"] = email.Split('@')[0], ["address"] = email } };

    static JsonArray Addresses(JsonNode list) => new JsonArray((list?.AsArray() ?? new JsonArray()).Select(e => Address((string)e)).ToArray());

    /// <summary>
    /// bodyPreview here is the whole body, while Graph cuts it to at most 255 characters. The
    /// created, sent and last-modified times all copy receivedDateTime, and the sender's name is
    /// just the part of the address before the @.
    /// </summary>
    static JsonNode Message(JsonNode x) => new JsonObject
    {
        ["id"] = (string)x["id"], ["subject"] = (string)x["subject"], ["createdDateTime"] = (string)x["receivedDateTime"],
        ["receivedDateTime"] = (string)x["receivedDateTime"], ["sentDateTime"] = (string)x["receivedDateTime"], ["lastModifiedDateTime"] = (string)x["receivedDateTime"],
        ["parentFolderId"] = (string)x["folder"], ["bodyPreview"] = (string)x["body"], ["categories"] = x["categories"].DeepClone(),
        ["hasAttachments"] = x["attachments"].AsArray().Count > 0, ["importance"] = (string)x["importance"], ["isRead"] = (bool)x["isRead"],
        ["isDraft"] = false, ["isDeliveryReceiptRequested"] = false, ["isReadReceiptRequested"] = false, ["inferenceClassification"] = "focused",
        ["body"] = new JsonObject { ["contentType"] = "text", ["content"] = (string)x["body"] }, ["changeKey"] = "CQAAAB" + x["id"],
        ["conversationId"] = "AAQk" + Convert.ToHexStringLower(System.Text.Encoding.UTF8.GetBytes(((string)x["subject"]).Replace("Re: ", "")))[..12], ["internetMessageId"] = $"<{x["id"]}@garvo.test>",
        ["from"] = Address((string)x["from"]), ["sender"] = Address((string)x["from"]), ["toRecipients"] = Addresses(x["to"]), ["ccRecipients"] = Addresses(x["cc"]),
        ["bccRecipients"] = new JsonArray(), ["replyTo"] = new JsonArray(), ["webLink"] = "https://outlook.office365.com/owa/?ItemID=" + x["id"],
    };

    /// <summary>
    /// An event here has only bodyPreview (again the whole text) and no body object, unlike Graph,
    /// which includes the event body by default.
    /// </summary>
    static JsonNode Event(JsonNode e) => new JsonObject
    {
        ["id"] = (string)e["id"], ["subject"] = (string)e["subject"], ["bodyPreview"] = (string)e["body"], ["importance"] = (string)e["importance"],
        ["categories"] = e["categories"].DeepClone(), ["hasAttachments"] = (bool)e["hasAttachments"],
        ["start"] = new JsonObject { ["dateTime"] = (string)e["start"], ["timeZone"] = (string)e["timeZone"] },
        ["end"] = new JsonObject { ["dateTime"] = (string)e["end"], ["timeZone"] = (string)e["timeZone"] },
        ["location"] = new JsonObject { ["displayName"] = (string)e["location"] },
        ["attendees"] = new JsonArray(e["attendees"].AsArray().Select(a => { var at = Address((string)a).AsObject(); at["type"] = "required"; return (JsonNode)at; }).ToArray()),
        ["webLink"] = "https://outlook.office365.com/owa/?itemid=" + e["id"],
        ["recurrence"] = e["recurrence"]?.DeepClone(),
    };

    static JsonNode Contact(JsonNode c)
    {
        var contact = c.DeepClone().AsObject();
        contact["displayName"] = $"{c["givenName"]} {c["surname"]}";
        contact["fileAs"] = $"{c["surname"]}, {c["givenName"]}";
        contact["initials"] = $"{((string)c["givenName"])[0]}.{((string)c["surname"])[0]}.";
        contact["lastModifiedDateTime"] = (string)c["createdDateTime"];
        contact["parentFolderId"] = "AAMkContacts";
        return contact;
    }

    static Reply Error(int status, string code, string message) => Reply.Json(new { error = new { code, message } }, status);
}
