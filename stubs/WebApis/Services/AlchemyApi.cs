// Stand-in for the AlchemyAPI endpoints that TextAnalyser_AlchemyConnector calls on
// access.alchemyapi.com: GET /calls/info/GetAPIKeyInfo?apikey= and form POSTs (apikey, text,
// outputMode=xml, sentiment=0|1) to /calls/text/TextGetTextSentiment, TextGetRankedConcepts,
// TextGetCategory, TextGetRankedKeywords, TextGetLanguage, TextGetEmotion, TextGetRelations and
// TextGetRankedNamedEntities. Answers are Alchemy's XML, <results> with a status of OK or ERROR and a
// statusInfo (HTTP 200 either way). Keys and their daily limit are in data/text-knowledge.json
// (alchemy_keys) with the concepts, categories, entities and languages; scores come from TextWords.
using System.Collections.Concurrent;
using System.Xml.Linq;

namespace WebApis.Services;

/// <summary>
/// Handle parses the form from the body when none was read, checks the key against alchemy_keys and
/// counts the call in Used. It then picks an answer by path, building each body through Results
/// from TextWords' scores and the knowledge data; an unknown key, empty text or unknown path gives
/// an ERROR status.
/// </summary>
static class AlchemyApi
{
    public static readonly string[] Hosts = { "access.alchemyapi.com" };
    static readonly ConcurrentDictionary<string, int> Used = new();

    public static Reply Handle(Req r)
    {
        // The connector posts its form without a Content-Type, as the service allowed.
        if (r.Form.Count == 0 && r.Method == "POST")
            r.Form = System.Web.HttpUtility.ParseQueryString(r.Body);
        var key = r.Param("apikey") ?? "";
        if (TextWords.Knowledge["alchemy_keys"][key] is not { } limit)
            return Error("invalid-api-key");
        // Every call with a known key, key-info calls included, adds one to a count that is never
        // reset and never compared with the limit, so no call is refused here, whereas the service
        // counted per day and refused calls past the daily limit.
        var used = Used.AddOrUpdate(key, 1, (_, n) => n + 1);
        if (r.Path == "/calls/info/GetAPIKeyInfo")
            return Ok(new XElement("consumedDailyTransactions", used), new XElement("dailyTransactionLimit", (int)limit));
        var text = r.Param("text");
        if (string.IsNullOrWhiteSpace(text))
            return Error("content-is-empty");
        var code = TextWords.Language(text);
        var language = new XElement("language", (string)TextWords.Knowledge["languages"][code]["language"]);
        switch (r.Path)
        {
            case "/calls/text/TextGetTextSentiment":
                var score = TextWords.Score(text);
                var words = TextWords.Tokens(text);
                var mixed = words.Any(TextWords.Lists["positive"].Contains) && words.Any(TextWords.Lists["negative"].Contains);
                return Ok(language, new XElement("docSentiment", new XElement("type", TextWords.Label(score)), new XElement("score", score), new XElement("mixed", mixed ? 1 : 0)));
            case "/calls/text/TextGetRankedConcepts":
                return Ok(language, new XElement("concepts", TextWords.Matches(text, TextWords.Knowledge["concepts"].AsObject().Select(c => (c.Key, c.Value)))
                    .Select(c => new XElement("concept", new XElement("text", c.Name), new XElement("relevance", c.Relevance), new XElement("website", (string)c.Node["website"]),
                        new XElement("dbpedia", "http://dbpedia.org/resource/" + c.Name)))));
            case "/calls/text/TextGetCategory":
                var category = TextWords.Matches(text, TextWords.Knowledge["categories"].AsArray().Select(c => ((string)c["alchemy"], c))).FirstOrDefault();
                return Ok(new XElement("url"), new XElement("category", category.Name ?? "unknown"), language, new XElement("score", category.Relevance));
            case "/calls/text/TextGetRankedKeywords":
                return Ok(language, new XElement("keywords", TextWords.Keywords(text).Select(k => new XElement("keyword", new XElement("text", k.Text), new XElement("relevance", k.Relevance),
                    r.Param("sentiment") == "1" ? Sentiment(TextWords.Sentences(text).Where(s => TextWords.Tokens(s).Contains(k.Text))) : null))));
            case "/calls/text/TextGetLanguage":
                var lang = TextWords.Knowledge["languages"][code];
                return Ok(language, new XElement("iso-639-1", code), new XElement("iso-639-2", (string)lang["iso-639-2"]), new XElement("iso-639-3", (string)lang["iso-639-3"]),
                    new XElement("ethnologue", "http://www.ethnologue.com/show_language.asp?code=" + lang["iso-639-3"]), new XElement("native-speakers", (string)lang["native-speakers"]),
                    new XElement("wikipedia", (string)lang["wikipedia"]));
            case "/calls/text/TextGetEmotion":
                return Ok(language, new XElement("docEmotions", TextWords.Emotions(text).Select(e => new XElement(e.Key, e.Value))));
            case "/calls/text/TextGetRelations":
                return Ok(language, new XElement("relations", TextWords.Roles(text).Select(x => new XElement("relation", new XElement("sentence", x.Sentence),
                    new XElement("subject", new XElement("text", x.Subject)),
                    new XElement("action", new XElement("text", x.Verb), new XElement("lemmatized", x.Verb.ToLowerInvariant()), new XElement("verb", new XElement("text", x.Verb), new XElement("tense", x.Tense))),
                    new XElement("object", new XElement("text", x.Object))))));
            case "/calls/text/TextGetRankedNamedEntities":
                var entities = TextWords.Entities(text);
                return Ok(language, new XElement("entities", entities.Select(e => new XElement("entity", new XElement("type", (string)e.Entity["type"]),
                    new XElement("relevance", Math.Round(e.Count / (double)entities.Max(x => x.Count), 4)), new XElement("count", e.Count), new XElement("text", e.Text)))));
        }
        return Error("unsupported-call");
    }

    /// <summary>The sentiment of the sentences a keyword is in.</summary>
    static XElement Sentiment(IEnumerable<string> sentences)
    {
        var score = TextWords.Score(string.Join(" ", sentences));
        return new XElement("sentiment", new XElement("type", TextWords.Label(score)), new XElement("score", score));
    }

    static Reply Ok(params XElement[] content) => Results("OK", null, content);

    static Reply Error(string statusInfo) => Results("ERROR", statusInfo);

    static Reply Results(string status, string statusInfo, params XElement[] content) => new(200, "text/xml; charset=utf-8",
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + new XElement("results", new XElement("status", status), statusInfo == null ? null : new XElement("statusInfo", statusInfo), content).ToString(SaveOptions.DisableFormatting));
}
