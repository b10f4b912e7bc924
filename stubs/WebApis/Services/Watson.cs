// Stand-in for the Watson Natural Language Understanding endpoint that TextAnalyser_WatsonConnector
// calls: POST gateway.watsonplatform.net/natural-language-understanding/api/v1/analyze with HTTP basic
// authentication (users in data/text-knowledge.json, watson_users) and a JSON body of text, html or url
// and the features asked for: categories, concepts (limit), emotion and sentiment (document or
// targets), entities and keywords (limit, with sentiment and emotion), metadata and semantic_roles
// (limit, keywords). Answers are computed from the text (TextWords and the entities, concepts and
// categories of data/text-knowledge.json); html is read without its tags, and a url is not fetched:
// the words of its path stand for the page's text and title.
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class Watson
{
    public static readonly string[] Hosts = { "gateway.watsonplatform.net" };

    public static Reply Handle(Req r)
    {
        var auth = r.Header("Authorization") ?? "";
        var user = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])).Split(':', 2) : new[] { "" };
        if (user.Length != 2 || (string)TextWords.Knowledge["watson_users"][user[0]] != user[1])
            return Error(401, "Unauthorized");
        if (r.Method != "POST" || r.Path != "/natural-language-understanding/api/v1/analyze")
            return Error(404, "Not found");
        var body = JsonNode.Parse(r.Body);
        string html = (string)body["html"], url = (string)body["url"];
        var text = (string)body["text"] ?? (html != null ? WebUtility(Regex.Replace(html, @"<(script|style|title)[^>]*>.*?</\1>|<[^>]+>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            : url != null && Uri.TryCreate(url, UriKind.Absolute, out var u) ? Regex.Replace(Uri.UnescapeDataString(u.AbsolutePath), @"[^\p{L}\p{N}]+", " ").Trim() + "." : null);
        if (string.IsNullOrWhiteSpace(text))
            return Error(400, "no text, html or url to analyze");
        if (body["features"] is not JsonObject features || features.Count == 0)
            return Error(400, "no features given");
        var answer = new JsonObject { ["language"] = TextWords.Language(text) };
        foreach (var (feature, options) in features)
        {
            int Limit(int max) => (int?)options["limit"] ?? max;
            answer[feature] = feature switch
            {
                "categories" => Array(TextWords.Matches(text, TextWords.Knowledge["categories"].AsArray().Select(c => ((string)c["label"], c))).Take(3)
                    .Select(c => new JsonObject { ["label"] = c.Name, ["score"] = c.Relevance })),
                "concepts" => Array(TextWords.Matches(text, TextWords.Knowledge["concepts"].AsObject().Select(c => (c.Key, c.Value))).Take(Limit(8))
                    .Select(c => new JsonObject { ["text"] = c.Name, ["relevance"] = c.Relevance, ["dbpedia_resource"] = "http://dbpedia.org/resource/" + c.Name })),
                "emotion" => Targeted(text, options, t => new JsonObject { ["emotion"] = Emotion(t) }),
                "sentiment" => Targeted(text, options, Sentiment),
                "entities" => Array(TextWords.Entities(text).Take(Limit(50)).Select(e => Described(text, e.Text, options, new JsonObject
                {
                    ["type"] = (string)e.Entity["type"], ["text"] = e.Text, ["relevance"] = Math.Round(e.Count / (double)TextWords.Entities(text).Max(x => x.Count), 4), ["count"] = e.Count,
                    ["disambiguation"] = new JsonObject { ["subtype"] = e.Entity["subtype"].DeepClone(), ["name"] = (string)e.Entity["name"], ["dbpedia_resource"] = (string)e.Entity["dbpedia"] },
                }))),
                "keywords" => Array(TextWords.Keywords(text).Take(Limit(50)).Select(k => Described(text, k.Text, options, new JsonObject { ["text"] = k.Text, ["relevance"] = k.Relevance, ["count"] = k.Count }))),
                "metadata" => Metadata(html, url),
                "semantic_roles" => Array(TextWords.Roles(text).Take(Limit(50)).Select(x => new JsonObject
                {
                    ["sentence"] = x.Sentence,
                    ["subject"] = Part(x.Subject, options),
                    ["action"] = new JsonObject { ["text"] = x.Verb, ["normalized"] = x.Verb.ToLowerInvariant(), ["verb"] = new JsonObject { ["text"] = x.Verb.ToLowerInvariant(), ["tense"] = x.Tense } },
                    ["object"] = Part(x.Object, options),
                })),
                _ => null,
            };
            if (answer[feature] == null)
                return Error(400, "unknown feature " + feature);
        }
        return new Reply(200, "application/json", answer.ToJsonString());
    }

    static string WebUtility(string text) => Regex.Replace(System.Net.WebUtility.HtmlDecode(text), @"\s+", " ").Trim();

    static JsonObject Sentiment(string text) => new() { ["score"] = TextWords.Score(text), ["label"] = TextWords.Label(TextWords.Score(text)) };

    static JsonObject Emotion(string text) => new(TextWords.Emotions(text).Select(e => KeyValuePair.Create(e.Key, (JsonNode)e.Value)));

    /// <summary>The sentences that mention a word (the whole text when none do).</summary>
    static string Around(string text, string word)
    {
        var w = word.Trim().ToLowerInvariant();
        var found = TextWords.Sentences(text).Where(s => s.ToLowerInvariant().Contains(w)).ToList();
        return found.Count == 0 ? text : string.Join(" ", found);
    }

    /// <summary>{"document": ...} for the text, or {"targets": [...]} for each target's sentences when targets are given.</summary>
    static JsonObject Targeted(string text, JsonNode options, Func<string, JsonObject> analyse)
    {
        var targets = options["targets"]?.AsArray().Select(t => (string)t).ToList();
        var answer = new JsonObject();
        if ((bool?)options["document"] != false)
            answer["document"] = analyse(text);
        if (targets != null)
            answer["targets"] = Array(targets.Select(t => { var o = analyse(Around(text, t)); o["text"] = t; return o; }));
        return answer;
    }

    /// <summary>Adds the sentiment and emotion around the item when the options ask for them.</summary>
    static JsonObject Described(string text, string item, JsonNode options, JsonObject o)
    {
        if ((bool?)options["sentiment"] == true)
            o["sentiment"] = new JsonObject { ["score"] = TextWords.Score(Around(text, item)) };
        if ((bool?)options["emotion"] == true)
            o["emotion"] = Emotion(Around(text, item));
        return o;
    }

    static JsonObject Part(string text, JsonNode options)
    {
        var part = new JsonObject { ["text"] = text };
        if ((bool?)options["keywords"] == true)
            part["keywords"] = Array(TextWords.Keywords(text).Select(k => new JsonObject { ["text"] = k.Text }));
        return part;
    }

    /// <summary>Title, publication date, image, feeds and authors from the html's head; from a url, its last path segment as the title.</summary>
    static JsonObject Metadata(string html, string url)
    {
        string Meta(string name) => html == null ? null : Regex.Match(html, $@"<meta[^>]+(?:name|property)=""{Regex.Escape(name)}""[^>]+content=""([^""]*)""", RegexOptions.IgnoreCase) is { Success: true } m ? m.Groups[1].Value : null;
        var title = html != null ? Regex.Match(html, @"<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value.Trim()
            : Regex.Replace(Uri.UnescapeDataString(new Uri(url).Segments.Last().Trim('/')), @"[-_]+", " ");
        var feeds = html == null ? Enumerable.Empty<string>() : Regex.Matches(html, @"<link[^>]+type=""application/(?:rss|atom)\+xml""[^>]+href=""([^""]*)""", RegexOptions.IgnoreCase).Select(m => m.Groups[1].Value);
        var authors = Meta("author")?.Split(',').Select(a => a.Trim()) ?? Enumerable.Empty<string>();
        return new JsonObject
        {
            ["title"] = title,
            ["publication_date"] = Meta("article:published_time") ?? "",
            ["image"] = Meta("og:image") ?? "",
            ["feeds"] = Array(feeds.Select(f => new JsonObject { ["link"] = f })),
            ["authors"] = Array(authors.Select(a => new JsonObject { ["name"] = a })),
        };
    }

    static JsonArray Array(IEnumerable<JsonObject> items) => new(items.Cast<JsonNode>().ToArray());

    static Reply Error(int code, string error) => Reply.Json(new { error, code }, code);
}
