// Stand-in for the YouTube Data API v3 endpoints that YouTubeConnector and
// YouTubeAnalyticsConnector call on www.googleapis.com/youtube/v3: search (videos or channels
// by the words of q, forMine, publishedAfter/Before), videos (in the order of the ids asked, each
// time it is asked) and channels (by id, or mine=true),
// activities (home: the subscribed channels', mine, or a channelId's) and commentThreads (by
// videoId or channelId, filtered by searchTerms; by id with part=replies for the replies). Lists
// are paged by maxResults, capped at the data's pageSize, and pageToken; each item carries the parts
// asked. Requests need an access token from GoogleOAuth. Answers come from data/youtube.json.
using System.Text.Json.Nodes;

namespace WebApis.Services;

/// <summary>
/// Routes only on the path after /youtube/v3/ and never reads the HTTP method, so every request to
/// these resources is answered as a list, whereas the real API inserts, updates and deletes through
/// POST, PUT and DELETE on the same paths; any other resource gets a 404.
/// </summary>
static class YouTubeData
{
    public static readonly string[] Hosts = { "www.googleapis.com/youtube/v3" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "youtube.json")));
    static IEnumerable<JsonNode> All(string name) => Data[name].AsArray();
    /// <summary>A parameter's value, null when it is empty (the connector sends its empty ones).</summary>
    static string Arg(Req r, string name) => string.IsNullOrEmpty(r.Param(name)) ? null : r.Param(name);
    static JsonNode Channel(string id) => All("channels").FirstOrDefault(c => (string)c["id"] == id);

    public static Reply Handle(Req r)
    {
        if (GoogleOAuth.Check(r) is Reply refused)
            return refused;
        var parts = (Arg(r, "part") ?? "").Split(',');
        if (Arg(r, "part") == null)
            return GoogleOAuth.Error(400, "Required parameter: part", "required");
        var ids = Arg(r, "id")?.Split(',');
        var mine = (string)All("channels").First(c => (bool?)c["mine"] == true)["id"];
        switch (r.Path["/youtube/v3/".Length..])
        {
            case "search":
                // Every word of q must appear in the title or description, and results keep the
                // file's order; the real search ranks by its order parameter, which is ignored
                // here.
                var words = (Arg(r, "q") ?? "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                bool Matches(JsonNode x) => words.All(w => ((string)x["title"] + " " + x["description"]).ToLowerInvariant().Contains(w)) && Published(r, x);
                if (Arg(r, "type") == "channel")
                    return Page(r, All("channels").Where(Matches), c => Search(c, "channel", c));
                return Page(r, All("videos").Where(v => Matches(v) && (Arg(r, "forMine") != "true" || (string)v["channelId"] == mine)),
                    v => Search(v, "video", Channel((string)v["channelId"])));
            case "videos":
                return Page(r, (ids ?? new string[0]).Select(id => All("videos").FirstOrDefault(v => (string)v["id"] == id)).Where(v => v != null), v => Video(v, parts));
            case "channels":
                return Page(r, All("channels").Where(c => Arg(r, "mine") == "true" ? (string)c["id"] == mine : ids?.Contains((string)c["id"]) == true), c => ChannelItem(c, parts));
            case "activities":
                var from = Arg(r, "home") == "true" ? Data["subscriptions"].AsArray().Select(s => (string)s).ToArray()
                    : new[] { Arg(r, "mine") == "true" ? mine : Arg(r, "channelId") };
                return Page(r, All("activities").Where(a => from.Contains((string)a["channelId"]) && Published(r, a)), Activity);
            case "commentThreads":
                if (Arg(r, "part") == "replies")
                    return Page(r, All("commentThreads").Where(t => ids?.Contains((string)t["id"]) == true), t => new JsonObject
                    {
                        ["kind"] = "youtube#commentThread", ["id"] = (string)t["id"],
                        ["replies"] = new JsonObject { ["comments"] = new JsonArray(t["replies"].AsArray().Select(c => Comment(c, t, (string)t["id"])).ToArray()) },
                    });
                var video = All("videos").FirstOrDefault(v => (string)v["id"] == Arg(r, "videoId"));
                if (Arg(r, "videoId") != null && video == null)
                    return GoogleOAuth.Error(404, "The video identified by the videoId parameter could not be found.", "videoNotFound");
                if ((bool?)video?["commentsDisabled"] == true)
                    return GoogleOAuth.Error(403, "The video identified by the videoId parameter has disabled comments.", "commentsDisabled");
                var terms = (Arg(r, "searchTerms") ?? "").ToLowerInvariant();
                return Page(r, All("commentThreads").Where(t => (Arg(r, "videoId") == null || (string)t["videoId"] == Arg(r, "videoId"))
                        && (Arg(r, "channelId") == null || (string)t["channelId"] == Arg(r, "channelId")) && ((string)t["text"]).ToLowerInvariant().Contains(terms)),
                    t => new JsonObject
                    {
                        ["kind"] = "youtube#commentThread", ["id"] = (string)t["id"],
                        ["snippet"] = new JsonObject
                        {
                            ["channelId"] = (string)t["channelId"], ["videoId"] = (string)t["videoId"], ["topLevelComment"] = Comment(t, t, null),
                            ["canReply"] = true, ["totalReplyCount"] = t["replies"].AsArray().Count, ["isPublic"] = true,
                        },
                    });
        }
        return GoogleOAuth.Error(404, "Not Found", "notFound");
    }

    static bool Published(Req r, JsonNode x) =>
        string.CompareOrdinal((string)x["publishedAt"], Arg(r, "publishedAfter") ?? "") >= 0 && (Arg(r, "publishedBefore") == null || string.CompareOrdinal((string)x["publishedAt"], Arg(r, "publishedBefore")) < 0);

    /// <summary>One page of the items: maxResults of them (at most the data's pageSize) from pageToken on.</summary>
    static Reply Page(Req r, IEnumerable<JsonNode> items, Func<JsonNode, JsonNode> item)
    {
        var all = items.ToList();
        // pageToken is a plain item offset, so the next token is the start of the following page
        // and a non-numeric token starts at 0; real tokens are opaque strings, and prevPageToken
        // is never given here.
        int start = int.TryParse(Arg(r, "pageToken"), out var token) ? token : 0;
        int size = Math.Min(int.TryParse(Arg(r, "maxResults"), out var max) ? max : 5, (int)Data["pageSize"]);
        var page = new JsonObject
        {
            ["kind"] = "youtube#listResponse",
            ["pageInfo"] = new JsonObject { ["totalResults"] = all.Count, ["resultsPerPage"] = size },
            ["items"] = new JsonArray(all.Skip(start).Take(size).Select(item).ToArray()),
        };
        if (start + size < all.Count)
            page["nextPageToken"] = (start + size).ToString();
        return Reply.Json(page);
    }

    static JsonObject Snippet(JsonNode x, JsonNode channel) => new()
    {
        ["publishedAt"] = (string)x["publishedAt"], ["channelId"] = (string)channel["id"], ["channelTitle"] = (string)channel["title"],
        ["title"] = (string)x["title"], ["description"] = (string)x["description"],
        ["thumbnails"] = new JsonObject { ["default"] = new JsonObject { ["url"] = $"https://i.ytimg.com/vi/{x["id"]}/default.jpg" } },
    };

    static JsonNode Search(JsonNode x, string kind, JsonNode channel)
    {
        var snippet = Snippet(x, channel);
        snippet["liveBroadcastContent"] = "none";
        return new JsonObject { ["kind"] = "youtube#searchResult", ["id"] = new JsonObject { ["kind"] = "youtube#" + kind, [kind + "Id"] = (string)x["id"] }, ["snippet"] = snippet };
    }

    static JsonNode Video(JsonNode v, string[] parts)
    {
        var item = new JsonObject { ["kind"] = "youtube#video", ["id"] = (string)v["id"] };
        if (parts.Contains("snippet")) item["snippet"] = Snippet(v, Channel((string)v["channelId"]));
        if (parts.Contains("statistics")) item["statistics"] = v["statistics"].DeepClone();
        // Apart from duration and privacyStatus, contentDetails and status hold the same fixed
        // values for every video, unlike the real API, which reports each video's own.
        if (parts.Contains("contentDetails"))
            item["contentDetails"] = new JsonObject { ["duration"] = (string)v["duration"], ["dimension"] = "2d", ["definition"] = "hd", ["caption"] = "false", ["licensedContent"] = false };
        if (parts.Contains("status"))
            item["status"] = new JsonObject { ["uploadStatus"] = "processed", ["privacyStatus"] = (string)v["privacyStatus"], ["license"] = "youtube", ["embeddable"] = true, ["publicStatsViewable"] = true };
        return item;
    }

    static JsonNode ChannelItem(JsonNode c, string[] parts)
    {
        var item = new JsonObject { ["kind"] = "youtube#channel", ["etag"] = $"\"etag-{c["id"]}\"", ["id"] = (string)c["id"] };
        if (parts.Contains("snippet")) item["snippet"] = new JsonObject { ["title"] = (string)c["title"], ["description"] = (string)c["description"], ["publishedAt"] = (string)c["publishedAt"] };
        if (parts.Contains("statistics")) item["statistics"] = c["statistics"].DeepClone();
        return item;
    }

    static JsonNode Activity(JsonNode a)
    {
        var video = All("videos").First(v => (string)v["id"] == (string)a["videoId"]);
        var snippet = Snippet(video, Channel((string)a["channelId"]));
        snippet["publishedAt"] = (string)a["publishedAt"];
        snippet["type"] = (string)a["type"];
        var resource = new JsonObject { ["kind"] = "youtube#video", ["videoId"] = (string)video["id"] };
        var details = (string)a["type"] == "upload" ? new JsonObject { ["videoId"] = (string)video["id"] } : new JsonObject { ["resourceId"] = resource };
        return new JsonObject { ["kind"] = "youtube#activity", ["id"] = (string)a["id"], ["snippet"] = snippet, ["contentDetails"] = new JsonObject { [(string)a["type"]] = details } };
    }

    static JsonNode Comment(JsonNode c, JsonNode thread, string parentId)
    {
        // canRate, viewerRating and updatedAt (set to the publish time) are fixed, as are canReply
        // and isPublic on threads; the real API derives them from the viewer and from later edits.
        var snippet = new JsonObject
        {
            ["videoId"] = (string)thread["videoId"], ["textDisplay"] = (string)c["text"], ["authorDisplayName"] = (string)c["author"],
            ["canRate"] = true, ["viewerRating"] = "none", ["likeCount"] = (int)c["likeCount"], ["publishedAt"] = (string)c["publishedAt"], ["updatedAt"] = (string)c["publishedAt"],
        };
        if (parentId != null) snippet["parentId"] = parentId;
        return new JsonObject { ["kind"] = "youtube#comment", ["id"] = (string)c["id"], ["snippet"] = snippet };
    }
}
