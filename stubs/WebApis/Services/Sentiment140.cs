// Stand-in for the Sentiment140 API that TextAnalyser_Sentiment140Connector calls on
// api.sentiment140.com: GET /api/classify (text, query) and POST /api/bulkClassifyJson, whose JSON
// body holds "data" (each item a text, and an id and query when sent) and an optional "language"
// (en, es or auto). Both need an appid. Each text is scored with the word lists of
// data/sentiment140.txt (words of its query left out) and answered with Sentiment140's polarity:
// 0 negative, 2 neutral, 4 positive, and meta.language (auto picks es when Spanish words are found).
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class Sentiment140
{
    public static readonly string[] Hosts = { "api.sentiment140.com" };
    static readonly Dictionary<string, HashSet<string>> Words = File
        .ReadLines(Path.Combine(AppContext.BaseDirectory, "data", "sentiment140.txt"))
        .Where(l => l.Length > 0 && l[0] != '#')
        .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        .ToDictionary(w => w[0], w => w.Skip(1).ToHashSet());

    public static Reply Handle(Req r)
    {
        if (string.IsNullOrEmpty(r.Query["appid"]))
            return Reply.Text(403, "appid required");
        if (r.Path == "/api/classify")
            return Reply.Json(new JsonObject { ["results"] = Classify(new JsonObject { ["text"] = r.Query["text"], ["query"] = r.Query["query"] }, r.Query["language"]) });
        if (r.Path != "/api/bulkClassifyJson" || r.Method != "POST")
            return Reply.Text(404, "Not Found");
        JsonNode body;
        try { body = JsonNode.Parse(r.Body); } catch (Exception) { body = null; }
        if (body?["data"] is not JsonArray data)
            return Reply.Text(400, "Invalid JSON: a data array is required");
        var language = (string)body["language"];
        return Reply.Json(new JsonObject { ["data"] = new JsonArray(data.Select(item => (JsonNode)Classify(item.DeepClone().AsObject(), language)).ToArray()) });
    }

    /// <summary>The item with its polarity and meta.language added.</summary>
    static JsonObject Classify(JsonObject item, string language)
    {
        var words = Tokens((string)item["text"]);
        var query = Tokens((string)item["query"]).ToHashSet();
        var counted = words.Where(w => !query.Contains(w)).ToList();
        int score = counted.Count(Words["positive"].Contains) - counted.Count(Words["negative"].Contains);
        if (language is null or "" or "auto")
            language = language == "auto" && words.Any(Words["es"].Contains) ? "es" : "en";
        item["polarity"] = score > 0 ? 4 : score < 0 ? 0 : 2;
        item["meta"] = new JsonObject { ["language"] = language };
        return item;
    }

    static List<string> Tokens(string text) => Regex.Matches((text ?? "").ToLowerInvariant(), @"[\p{L}']+").Select(m => m.Value).ToList();
}
