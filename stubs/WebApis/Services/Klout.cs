// Stand-in for the Klout v2 endpoints that KloutConnector calls on api.klout.com, each with a
// key argument (any non-empty key is let in): identity.json/twitter?screenName=, identity.json/
// gp|ig|fb/:id and identity.json/klout/:id/tw (identity lookups), and user.json/:kloutId/score,
// /topics and /influence. Answers are computed from data/klout.json: the score bucket from the
// score, influencees from the other users' influencers. An unknown id or name gets a 404.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class Klout
{
    public static readonly string[] Hosts = { "api.klout.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "klout.json")));
    static IEnumerable<JsonNode> Users => Data["users"].AsArray();

    public static Reply Handle(Req r)
    {
        if (string.IsNullOrEmpty(r.Param("key")))
            return Reply.Json(new { error = "Developer Inactive" }, 403);
        var path = Regex.Match(r.Path, "^/v2/(identity|user)\\.json/([^/]+)(?:/([^/]+))?(?:/([^/]+))?$");
        if (!path.Success)
            return NotFound();
        string kind = path.Groups[1].Value, first = path.Groups[2].Value, second = path.Groups[3].Value, third = path.Groups[4].Value;
        if (kind == "identity")
        {
            var (field, value) = first switch
            {
                "twitter" => ("nick", r.Param("screenName")),
                "gp" or "ig" => (first, second),
                "klout" when third == "tw" => ("kloutId", second),
                _ => (null, null),
            };
            var found = Users.FirstOrDefault(u => field != null && string.Equals((string)u[field], value, StringComparison.OrdinalIgnoreCase));
            return found == null ? NotFound()
                : Reply.Json(first == "klout" ? new { id = (string)found["twitterId"], network = "tw" } : new { id = (string)found["kloutId"], network = "ks" });
        }
        var user = Users.FirstOrDefault(u => (string)u["kloutId"] == first);
        if (user == null)
            return NotFound();
        return second switch
        {
            "score" => Reply.Json(new JsonObject { ["score"] = (double)user["score"], ["scoreDelta"] = user["deltas"].DeepClone(), ["bucket"] = Bucket(user) }),
            "topics" => Reply.Json(new JsonArray(user["topics"].AsArray().Select(t => (string)t).Select(slug => (JsonNode)new JsonObject
            {
                ["id"] = (string)Data["topics"][slug]["id"],
                ["displayName"] = (string)Data["topics"][slug]["displayName"],
                ["name"] = (string)Data["topics"][slug]["displayName"],
                ["slug"] = slug,
                ["imageUrl"] = $"https://kcdn.example.com/topics/{slug}.png",
            }).ToArray())),
            "influence" => Influence(user),
            _ => NotFound(),
        };
    }

    static string Bucket(JsonNode user) => (int)((double)user["score"] / 10) * 10 + "-" + ((int)((double)user["score"] / 10) * 10 + 9);

    /// <summary>Who influences the user (from the user's list), and whom the user influences (from everyone else's).</summary>
    static Reply Influence(JsonNode user)
    {
        var id = (string)user["kloutId"];
        var influencers = user["influencers"].AsArray().Select(i => Users.First(u => (string)u["kloutId"] == (string)i)).ToList();
        var influencees = Users.Where(u => u["influencers"].AsArray().Any(i => (string)i == id)).ToList();
        JsonArray Entities(List<JsonNode> users) => new(users.Select(u => (JsonNode)new JsonObject
        {
            ["entity"] = new JsonObject
            {
                ["id"] = (string)u["kloutId"],
                ["payload"] = new JsonObject
                {
                    ["kloutId"] = (string)u["kloutId"],
                    ["nick"] = (string)u["nick"],
                    ["score"] = new JsonObject { ["score"] = (double)u["score"], ["bucket"] = Bucket(u) },
                    ["scoreDeltas"] = u["deltas"].DeepClone(),
                },
            },
        }).ToArray());
        return Reply.Json(new JsonObject
        {
            ["myInfluencers"] = Entities(influencers),
            ["myInfluencees"] = Entities(influencees),
            ["myInfluencersCount"] = influencers.Count,
            ["myInfluenceesCount"] = influencees.Count,
        });
    }

    static Reply NotFound() => Reply.Json(new { description = "Not Found", validationErrors = Array.Empty<string>() }, 404);
}
