// Stand-in for the MeaningCloud Sentiment Analysis API 2.1 that TextAnalyser_MeaningCloudConnector
// calls: a form POST to api.meaningcloud.com/sentiment-2.1 with key, txt, of (xml or json), model
// and lang. The key must be one of data/meaningcloud.txt's keys. The global polarity (score_tag P+,
// P, NEU, N, N+ or NONE), agreement, subjectivity and confidence are computed from the text with the
// word lists of that file. Errors come as MeaningCloud's status code and message (100 Operation
// denied, 212 No content to analyze), which the connector checks.
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace WebApis.Services;

static class MeaningCloud
{
    public static readonly string[] Hosts = { "api.meaningcloud.com" };
    static readonly Dictionary<string, HashSet<string>> Words = File
        .ReadLines(Path.Combine(AppContext.BaseDirectory, "data", "meaningcloud.txt"))
        .Where(l => l.Length > 0 && l[0] != '#')
        .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        .ToDictionary(w => w[0], w => w.Skip(1).ToHashSet());

    public static Reply Handle(Req r)
    {
        if (r.Path != "/sentiment-2.1")
            return Reply.Text(404, "Not Found");
        if (!Words["keys"].Contains(r.Param("key") ?? ""))
            return Answer(r, Status("100", "Operation denied"));
        var text = r.Param("txt");
        if (string.IsNullOrWhiteSpace(text))
            return Answer(r, Status("212", "No content to analyze"));
        var words = Regex.Matches(text.ToLowerInvariant(), @"[\p{L}']+").Select(m => m.Value).ToList();
        int pos = words.Count(Words["positive"].Contains), neg = words.Count(Words["negative"].Contains), score = pos - neg;
        var tag = pos + neg == 0 ? "NONE" : score >= 2 ? "P+" : score == 1 ? "P" : score == 0 ? "NEU" : score == -1 ? "N" : "N+";
        var lang = r.Param("lang") is { Length: > 0 } l && l != "auto" ? l : "en";
        return Answer(r, Status("0", "OK"),
            new XElement("model", (r.Param("model") ?? "general") + "_" + lang),
            new XElement("score_tag", tag),
            new XElement("agreement", pos > 0 && neg > 0 ? "DISAGREEMENT" : "AGREEMENT"),
            new XElement("subjectivity", pos + neg > 0 ? "SUBJECTIVE" : "OBJECTIVE"),
            new XElement("confidence", pos + neg == 0 ? 100 : (int)Math.Round(100.0 * (Math.Abs(score) + 1) / (pos + neg + 1))),
            new XElement("irony", "NONIRONIC"));
    }

    static XElement Status(string code, string message) =>
        new("status", new XAttribute("code", code), new XAttribute("credits", code == "0" ? "1" : "0"), message);

    /// <summary>The response as XML (of=xml), or as MeaningCloud's JSON, where status is an object.</summary>
    static Reply Answer(Req r, params XElement[] fields)
    {
        if (r.Param("of") == "xml")
            return new Reply(200, "application/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + new XElement("response", fields));
        return Reply.Json(fields.ToDictionary(f => f.Name.LocalName, f => f.Name == "status"
            ? new Dictionary<string, string> { ["code"] = (string)f.Attribute("code"), ["msg"] = f.Value, ["credits"] = (string)f.Attribute("credits") }
            : (object)f.Value));
    }
}
