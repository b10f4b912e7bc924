// Stand-in for the AYLIEN Text Analysis API endpoints that AYLIEN_SentimentConnector calls:
// GET api.aylien.com/api/v1/sentiment (text or url, mode, language) and /api/v1/summarize (title,
// text or url, sentences_number, sentences_percentage, language), signed with the
// X-AYLIEN-TextAPI-Application-ID and -Key headers. Answers are XML when the Accept header asks
// for it (the connector asks for text/xml), JSON otherwise. Polarity, subjectivity and the summary
// are computed from the text with the word lists in data/aylien-words.txt. A url is not fetched:
// the words of its path and query stand for the page's text.
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace WebApis.Services;

static class AylienTextApi
{
    public static readonly string[] Hosts = { "api.aylien.com" };
    static readonly Dictionary<string, HashSet<string>> Words = File
        .ReadLines(Path.Combine(AppContext.BaseDirectory, "data", "aylien-words.txt"))
        .Where(l => l.Length > 0 && l[0] != '#')
        .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        .ToDictionary(w => w[0], w => w.Skip(1).ToHashSet());

    public static Reply Handle(Req r)
    {
        if (string.IsNullOrEmpty(r.Header("X-AYLIEN-TextAPI-Application-ID")) || string.IsNullOrEmpty(r.Header("X-AYLIEN-TextAPI-Application-Key")))
            return Error(401, "Authentication parameters missing");
        if (r.Path is not ("/api/v1/sentiment" or "/api/v1/summarize"))
            return Error(404, "Not Found");
        var text = r.Param("text");
        if (string.IsNullOrEmpty(text) && Uri.TryCreate(r.Param("url"), UriKind.Absolute, out var url))
            text = Regex.Replace(Uri.UnescapeDataString(url.PathAndQuery), @"[^\p{L}\p{N}]+", " ").Trim() + ".";
        if (string.IsNullOrEmpty(text))
            return Error(400, "requirement failed: either text or url is required");
        return r.Path == "/api/v1/sentiment" ? Sentiment(r, text) : Summarize(r, text);
    }

    static Reply Sentiment(Req r, string text)
    {
        var words = Tokens(text);
        int pos = words.Count(Words["positive"].Contains), neg = words.Count(Words["negative"].Contains);
        var polarity = pos > neg ? "positive" : neg > pos ? "negative" : "neutral";
        var polarityConfidence = polarity == "neutral" ? 1 - (pos + neg) / (pos + neg + 2.0) : (Math.Abs(pos - neg) + 1.0) / (pos + neg + 2);
        // The share of opinion words decides subjectivity; confidence grows with the distance from 10%.
        var share = (words.Count(Words["subjective"].Contains) + pos + neg) / (double)Math.Max(1, words.Count);
        return Answer(r, ("polarity", polarity),
                         ("subjectivity", share >= 0.1 ? "subjective" : "objective"),
                         ("text", text),
                         ("polarity_confidence", Math.Round(polarityConfidence, 4)),
                         ("subjectivity_confidence", Math.Round(0.5 + Math.Min(0.5, Math.Abs(share - 0.1) * 5), 4)));
    }

    /// <summary>The sentences scoring highest on frequent and word-list words, in their own order.</summary>
    static Reply Summarize(Req r, string text)
    {
        if (!string.IsNullOrEmpty(r.Param("text")) && string.IsNullOrEmpty(r.Param("title")))
            return Error(400, "requirement failed: title is required when text is given");
        var sentences = Regex.Split(text.Trim(), @"(?<=[.!?])\s+").Where(s => s.Length > 0).ToList();
        var count = int.TryParse(r.Param("sentences_percentage"), out var percent)
            ? (int)Math.Ceiling(sentences.Count * percent / 100.0)
            : int.TryParse(r.Param("sentences_number"), out var number) ? number : 5;
        if (count < 1 || count > 100 || percent > 100)
            return Error(400, "requirement failed: sentences_number and sentences_percentage must be within 1..100");
        var frequency = Tokens(text).Where(w => !Words["stop"].Contains(w)).CountBy(w => w).ToDictionary();
        var listed = Words["positive"].Concat(Words["negative"]).Concat(Words["subjective"]).ToHashSet();
        var picked = sentences
            .Select((s, i) => (i, score: Tokens(s).Sum(w => frequency.GetValueOrDefault(w) + (listed.Contains(w) ? 2 : 0))))
            .OrderByDescending(x => x.score).ThenBy(x => x.i).Take(count).OrderBy(x => x.i)
            .Select(x => sentences[x.i]).ToArray();
        return Answer(r, ("text", text), ("sentences", picked));
    }

    static List<string> Tokens(string text) => Regex.Matches(text.ToLowerInvariant(), @"[\p{L}']+").Select(m => m.Value).ToList();

    static Reply Error(int status, string message) => Reply.Json(new { error = message }, status);

    /// <summary>The fields as JSON, or as AYLIEN's XML (a list becomes sentences/sentence).</summary>
    static Reply Answer(Req r, params (string Name, object Value)[] fields)
    {
        if (!r.Accepts("xml"))
            return Reply.Json(fields.ToDictionary(f => f.Name, f => f.Value));
        var result = new XElement("result", fields.Select(f => f.Value is string[] list
            ? new XElement(f.Name, list.Select(s => new XElement(f.Name.TrimEnd('s'), s)))
            : new XElement(f.Name, f.Value)));
        return new Reply(200, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + result);
    }
}
