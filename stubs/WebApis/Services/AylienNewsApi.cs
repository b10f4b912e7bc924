// Stand-in for the AYLIEN News API v1 endpoints that AYLIEN_NewsConnector calls on
// api.newsapi.aylien.com, signed with the X-AYLIEN-NewsAPI-Application-ID and -Key headers:
// /api/v1/stories (text with AND, OR and NOT; published_at.start/.end; language[]; author.name; id[];
// per_page; cursor, "*" first, next_page_cursor while more remain; return[] picks the fields),
// /related_stories (story_id: stories sharing keywords), /coverages (story_id: stories covering it),
// /time_series (published_at.start/.end and period in date math such as NOW-7DAYS/DAY and +1DAY) and
// /trends (field: the commonest values of a story field such as keywords or entities.body.text).
// Stories, sources, app ids and keys, and the "now" that date math starts from are in
// data/aylien-news.json; counts, sentiment and entities are computed from each story's text (TextWords).
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class AylienNewsApi
{
    public static readonly string[] Hosts = { "api.newsapi.aylien.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "aylien-news.json")));
    static readonly DateTime Now = DateTime.Parse((string)Data["now"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
    static readonly List<JsonObject> Stories = Data["stories"].AsArray().Select(Story).ToList();

    public static Reply Handle(Req r)
    {
        var app = r.Header("X-AYLIEN-NewsAPI-Application-ID") ?? "";
        if (Data["apps"][app] is not { } key || (string)key != r.Header("X-AYLIEN-NewsAPI-Application-Key"))
            return Error(401, "Authentication failed");
        switch (r.Path)
        {
            case "/api/v1/stories":
                var ids = r.Query.GetValues("id[]");
                var found = Filter(r).Where(s => ids == null || ids.Contains((string)s["id"].ToString())).ToList();
                var offset = r.Param("cursor") is { } c && c != "*" ? int.Parse(c, CultureInfo.InvariantCulture) : 0;
                var perPage = int.TryParse(r.Param("per_page"), out var n) ? n : 10;
                var body = new JsonObject { ["stories"] = Returned(r, found.Skip(offset).Take(perPage)) };
                if (offset + perPage < found.Count)
                    body["next_page_cursor"] = (offset + perPage).ToString(CultureInfo.InvariantCulture);
                return Ok(body);
            case "/api/v1/related_stories":
            case "/api/v1/coverages":
                if (Stories.FirstOrDefault(s => s["id"].ToString() == r.Param("story_id")) is not { } story)
                    return Error(404, "Story not found");
                var words = Words(story, "keywords");
                var others = r.Path.EndsWith("coverages")
                    ? Stories.Where(s => s["covers"]?.ToString() == story["id"].ToString())
                    : Filter(r).Where(s => s != story && Words(s, "keywords").Intersect(words).Any()).OrderByDescending(s => Words(s, "keywords").Intersect(words).Count());
                return Ok(new JsonObject { [r.Path[8..]] = Returned(r, others.Take(int.TryParse(r.Param("per_page"), out var p) ? p : 10)) });
            case "/api/v1/time_series":
                var from = DateMath(r.Param("published_at.start") ?? "NOW-7DAYS/DAY");
                var to = DateMath(r.Param("published_at.end") ?? "NOW");
                var period = Regex.Match(r.Param("period") ?? "+1DAY", @"^\+(\d+)(HOUR|DAY)S?$");
                if (from == null || to == null || !period.Success)
                    return Error(422, "Invalid date math");
                var step = TimeSpan.FromHours(int.Parse(period.Groups[1].Value) * (period.Groups[2].Value == "DAY" ? 24 : 1));
                var dated = Filter(r).Select(s => Date(s)).ToList();
                var series = new JsonArray();
                for (var t = from.Value; t < to.Value; t += step)
                    series.Add(new JsonObject { ["published_at"] = Iso(t), ["count"] = dated.Count(d => d >= t && d < t + step) });
                return Ok(new JsonObject { ["time_series"] = series, ["period"] = r.Param("period"), ["published_at.start"] = Iso(from.Value), ["published_at.end"] = Iso(to.Value) });
            case "/api/v1/trends":
                var field = r.Param("field");
                if (string.IsNullOrEmpty(field))
                    return Error(422, "field is required");
                var trends = Filter(r).SelectMany(s => Words(s, field)).CountBy(v => v).OrderByDescending(v => v.Value).ThenBy(v => v.Key, StringComparer.Ordinal);
                return Ok(new JsonObject { ["field"] = field, ["trends"] = new JsonArray(trends.Select(t => (JsonNode)new JsonObject { ["value"] = t.Key, ["count"] = t.Value }).ToArray()) });
        }
        return Error(404, "Not found");
    }

    /// <summary>The stories (newest first) matching text, published_at.start/.end, language[] and author.name.</summary>
    static IEnumerable<JsonObject> Filter(Req r)
    {
        var from = DateMath(r.Param("published_at.start"));
        var to = DateMath(r.Param("published_at.end"));
        var languages = r.Query.GetValues("language[]");
        var author = r.Param("author.name");
        var text = r.Param("text");
        return Stories.Where(s => (from == null || Date(s) >= from) && (to == null || Date(s) < to)
                                  && (languages == null || languages.Contains((string)s["language"]))
                                  && (string.IsNullOrEmpty(author) || ((string)s["author"]["name"]).Contains(author, StringComparison.OrdinalIgnoreCase))
                                  && (string.IsNullOrEmpty(text) || Matches(text, TextWords.Tokens(s["title"] + " " + s["body"]))))
            .OrderByDescending(Date);
    }

    /// <summary>Any OR group whose words (AND between them; NOT w: w absent) all hold.</summary>
    static bool Matches(string query, List<string> words) => Regex.Split(query, @"\s+OR\s+").Any(group =>
        Regex.Matches(group, @"(NOT\s+)?([\p{L}']+)").Where(m => m.Groups[2].Value != "AND")
            .All(m => words.Contains(m.Groups[2].Value.ToLowerInvariant()) != m.Groups[1].Success));

    /// <summary>An ISO date, or NOW with an optional -/+n HOURS|DAYS and /HOUR|/DAY rounding down.</summary>
    static DateTime? DateMath(string value)
    {
        if (string.IsNullOrEmpty(value))
            return null;
        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var date))
            return date;
        var m = Regex.Match(value, @"^NOW(?:([+-])(\d+)(HOUR|DAY)S?)?(?:/(HOUR|DAY))?$");
        if (!m.Success)
            return null;
        var t = Now;
        if (m.Groups[1].Success)
            t = t.AddHours((m.Groups[1].Value == "-" ? -1 : 1) * int.Parse(m.Groups[2].Value) * (m.Groups[3].Value == "DAY" ? 24 : 1));
        return m.Groups[4].Value switch { "DAY" => t.Date, "HOUR" => t.Date.AddHours(t.Hour), _ => t };
    }

    static DateTime Date(JsonObject s) => DateTime.Parse((string)s["published_at"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

    static string Iso(DateTime t) => t.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

    /// <summary>The values at a dotted path of a story, through arrays, e.g. entities.body.text.</summary>
    static IEnumerable<string> Words(JsonNode node, string path)
    {
        IEnumerable<JsonNode> nodes = new[] { node };
        foreach (var part in path.Split('.'))
            nodes = nodes.SelectMany(n => n is JsonArray a ? (IEnumerable<JsonNode>)a : new[] { n }).Select(n => n is JsonObject o ? o[part] : null).Where(n => n != null);
        return nodes.SelectMany(n => n is JsonArray a ? (IEnumerable<JsonNode>)a : new[] { n }).Select(n => n.ToString());
    }

    /// <summary>Only the fields return[] asks for (all when it asks for none).</summary>
    static JsonArray Returned(Req r, IEnumerable<JsonObject> stories)
    {
        var fields = r.Query.GetValues("return[]");
        return new JsonArray(stories.Select(s => (JsonNode)new JsonObject(s.Where(f => fields == null || fields.Contains(f.Key)).Select(f => KeyValuePair.Create(f.Key, f.Value?.DeepClone())))).ToArray());
    }

    /// <summary>A story of the data file as the API returns it, with its counts, sentiment and entities computed.</summary>
    static JsonObject Story(JsonNode s, int index)
    {
        string title = (string)s["title"], body = (string)s["body"], author = (string)s["author"];
        var source = Data["sources"][(string)s["source"]];
        JsonObject Sentiment(string text) => new() { ["polarity"] = TextWords.Label(TextWords.Score(text)), ["score"] = Math.Abs(TextWords.Score(text)) };
        JsonArray Entities(string text) => new(TextWords.Entities(text).Select(e => (JsonNode)new JsonObject
            { ["text"] = e.Text, ["type"] = new JsonArray((string)e.Entity["type"]), ["links"] = new JsonObject { ["dbpedia"] = (string)e.Entity["dbpedia"] } }).ToArray());
        return new JsonObject
        {
            ["id"] = s["id"].DeepClone(),
            ["title"] = title,
            ["body"] = body,
            ["source"] = source.DeepClone(),
            ["author"] = new JsonObject { ["id"] = 500 + Data["stories"].AsArray().Select(x => (string)x["author"]).Distinct().ToList().IndexOf(author), ["name"] = author },
            ["keywords"] = s["keywords"].DeepClone(),
            ["hashtags"] = s["hashtags"].DeepClone(),
            ["characters_count"] = body.Length,
            ["words_count"] = TextWords.Tokens(body).Count,
            ["sentences_count"] = TextWords.Sentences(body).Count,
            ["paragraphs_count"] = body.Split("\n\n").Length,
            ["categories"] = new JsonArray(s["categories"].AsArray().Select(c => (JsonNode)new JsonObject { ["id"] = (string)c }).ToArray()),
            ["sentiment"] = new JsonObject { ["title"] = Sentiment(title), ["body"] = Sentiment(body) },
            ["entities"] = new JsonObject { ["title"] = Entities(title), ["body"] = Entities(body) },
            ["language"] = (string)s["language"],
            ["published_at"] = (string)s["published_at"],
            ["links"] = new JsonObject { ["permalink"] = $"https://{source["domain"]}/stories/{s["id"]}" },
            ["covers"] = s["covers"]?.DeepClone(),
        };
    }

    static Reply Ok(JsonObject body) => new(200, "application/json", body.ToJsonString());

    static Reply Error(int status, string title) => Reply.Json(new { errors = new[] { new { status, title } } }, status);
}
