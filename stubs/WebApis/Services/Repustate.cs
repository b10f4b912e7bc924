// Stand-in for the Repustate API v3 endpoints that TextAnalyser_RepustateConnector calls, with the
// API key in the path: GET /v3/{key}/usage.json and form POSTs (text, lang) to score.json,
// bulk-score.json (text1, text2... and lang1...), chunk.json, topic.json (topics), pos.json,
// categorize.json (niche), entities.json and detect-language.json. Keys and their monthly allowance,
// niches' categories, entities, themes and part-of-speech words are in data/repustate.json; scores
// come from the word lists of TextWords. Calls are counted per key while the stand-in runs.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class Repustate
{
    public static readonly string[] Hosts = { "api.repustate.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "repustate.json")));
    static readonly ConcurrentDictionary<string, int> Used = new();

    public static Reply Handle(Req r)
    {
        var m = Regex.Match(r.Path, @"^/v3/([^/]+)/([a-z-]+\.json)$");
        if (!m.Success)
            return Fail(404, "Not found");
        var key = m.Groups[1].Value;
        if (Data["keys"][key] is not JsonNode allowed)
            return Fail(403, "Invalid API key");
        var used = Used.AddOrUpdate(key, 1, (_, n) => n + 1);
        var method = m.Groups[2].Value;
        if (method == "usage.json")
            return Ok(new JsonObject { ["calls_used"] = used, ["max_calls_allowed"] = (int)allowed });
        if (method == "bulk-score.json")
            return Ok(new JsonObject { ["results"] = new JsonArray(r.Form.AllKeys.Where(k => k.StartsWith("text"))
                .Select(k => (JsonNode)new JsonObject { ["id"] = k, ["score"] = TextWords.Score(r.Form[k]) }).ToArray()) });
        var text = r.Param("text");
        if (string.IsNullOrEmpty(text))
            return Fail(400, "text is required");
        var sentences = TextWords.Sentences(text);
        switch (method)
        {
            case "score.json":
                return Ok(new JsonObject { ["score"] = TextWords.Score(text) });
            case "chunk.json":
                return Ok(new JsonObject { ["results"] = Array(sentences.Select(s => new JsonObject { ["chunk"] = s, ["score"] = TextWords.Score(s) })) });
            case "topic.json":
                return Ok(new JsonObject { ["results"] = Array((r.Param("topics") ?? "").Split(',').Select(t => t.Trim().ToLowerInvariant()).Where(t => t.Length > 0).Select(t =>
                {
                    var with = sentences.Where(s => TextWords.Tokens(s).Contains(t)).ToList();
                    return new JsonObject { ["topic"] = t, ["score"] = with.Count == 0 ? 0 : Math.Round(with.Average(TextWords.Score), 4), ["freq"] = TextWords.Tokens(text).Count(w => w == t) };
                })) });
            case "pos.json":
                return Ok(new JsonObject { ["tags"] = Array(Regex.Matches(text, @"[\p{L}']+|[^\s\p{L}]").Select(w => new JsonObject { ["word"] = w.Value, ["tag"] = Tag(w.Value) })) });
            case "categorize.json":
                if (Data["niches"][r.Param("niche") ?? ""] is not JsonObject niche)
                    return Fail(400, "niche must be one of hotel, airline, telecom, restaurant");
                var found = new JsonObject();
                foreach (var (category, keys) in niche)
                    if (sentences.FirstOrDefault(s => TextWords.Tokens(s).Any(w => keys.AsArray().Any(k => (string)k == w))) is string chunk)
                        found[category] = new JsonObject { ["chunk"] = chunk, ["score"] = TextWords.Score(chunk) };
                return Ok(found);
            case "entities.json":
                var tokens = Regex.Matches(text, @"\p{L}+").Select(t => t.Value).ToHashSet();
                var words = TextWords.Tokens(text);
                return Ok(new JsonObject
                {
                    ["themes"] = new JsonArray(Data["themes"].AsObject().Where(t => t.Value.AsArray().Any(k => words.Contains((string)k))).Select(t => (JsonNode)t.Key).ToArray()),
                    ["entities"] = new JsonObject(Data["entities"].AsObject().Where(e => tokens.Contains(e.Key)).Select(e => KeyValuePair.Create(e.Key, e.Value.DeepClone()))),
                });
            case "detect-language.json":
                return Ok(new JsonObject { ["language"] = TextWords.Language(text) });
        }
        return Fail(404, "Not found");
    }

    /// <summary>A tag from the word lists; else punctuation, a possessive, an adverb or verb by its ending, or a noun.</summary>
    static string Tag(string word)
    {
        var w = word.ToLowerInvariant();
        var listed = Data["pos"].AsObject().FirstOrDefault(t => t.Value.AsArray().Any(k => (string)k == w)).Key;
        // Tags here come only from the data file's word lists and then from word endings, where
        // the real service uses a trained tagger. For example, "bed" is in no list, ends in "ed"
        // and so is tagged VB.
        return listed ?? (!char.IsLetter(w[0]) ? "PUNC" : w.EndsWith("'s") ? "POSS" : w.EndsWith("ly") ? "ADV" : w.EndsWith("ing") || w.EndsWith("ed") ? "VB" : "NN");
    }

    static JsonArray Array(IEnumerable<JsonObject> items) => new(items.Cast<JsonNode>().ToArray());

    static Reply Ok(JsonObject body)
    {
        body["status"] = "OK";
        return new Reply(200, "application/json", body.ToJsonString());
    }

    static Reply Fail(int status, string description) => Reply.Json(new { status = "Fail", description }, status);
}
