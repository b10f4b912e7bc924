// Shared by the text-analysis stand-ins (Watson, AlchemyApi, Repustate, AylienNewsApi): the word lists
// of data/aylien-words.txt and what they compute from a text: words, sentences, a sentiment score
// from -1 to 1, emotion shares, keywords by frequency, the language with most common words and
// each sentence's subject, verb (from the verb lists) and object. data/text-knowledge.json holds the
// entities, concepts, categories and languages that the Watson and Alchemy stand-ins know.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class TextWords
{
    public static readonly Dictionary<string, HashSet<string>> Lists = File
        .ReadLines(Path.Combine(AppContext.BaseDirectory, "data", "aylien-words.txt"))
        .Where(l => l.Length > 0 && l[0] != '#')
        .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        .ToDictionary(w => w[0], w => w.Skip(1).ToHashSet());

    public static readonly JsonNode Knowledge = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "text-knowledge.json")));

    /// <summary>The known entities the text names (as whole words), with how often.</summary>
    public static List<(string Text, JsonNode Entity, int Count)> Entities(string text) => Knowledge["entities"].AsObject()
        .Select(e => (e.Key, e.Value, Regex.Matches(text, $@"\b{Regex.Escape(e.Key)}\b").Count)).Where(e => e.Item3 > 0).ToList();

    /// <summary>The known concepts (or categories) whose words the text has, with their share of the text's hits.</summary>
    public static List<(string Name, JsonNode Node, double Relevance)> Matches(string text, IEnumerable<(string Name, JsonNode Node)> items)
    {
        var words = Tokens(text);
        var hits = items.Select(i => (i.Name, i.Node, Hits: words.Count(w => i.Node["words"].AsArray().Any(k => (string)k == w)))).Where(i => i.Hits > 0).ToList();
        return hits.OrderByDescending(i => i.Hits).Select(i => (i.Name, i.Node, Math.Round(i.Hits / (double)hits.Sum(h => h.Hits), 4))).ToList();
    }

    public static readonly string[] EmotionNames = { "anger", "disgust", "fear", "joy", "sadness" };

    public static List<string> Tokens(string text) => Regex.Matches(text.ToLowerInvariant(), @"[\p{L}']+").Select(m => m.Value).ToList();

    public static List<string> Sentences(string text) => Regex.Split(text.Trim(), @"(?<=[.!?])\s+").Where(s => s.Length > 0).ToList();

    /// <summary>(positive - negative) / (positive + negative) words, 0 with neither.</summary>
    public static double Score(string text)
    {
        var words = Tokens(text);
        int pos = words.Count(Lists["positive"].Contains), neg = words.Count(Lists["negative"].Contains);
        return pos + neg == 0 ? 0 : Math.Round((pos - neg) / (double)(pos + neg), 4);
    }

    public static string Label(double score) => score > 0 ? "positive" : score < 0 ? "negative" : "neutral";

    /// <summary>Each emotion's share of the text's emotion words (all 0 when it has none).</summary>
    public static Dictionary<string, double> Emotions(string text)
    {
        var words = Tokens(text);
        var counts = EmotionNames.ToDictionary(e => e, e => words.Count(Lists[e].Contains));
        var total = Math.Max(1, counts.Values.Sum());
        return counts.ToDictionary(c => c.Key, c => Math.Round(c.Value / (double)total, 4));
    }

    /// <summary>Words that are not stop words, most frequent first (then first seen); relevance is count / top count.</summary>
    public static List<(string Text, int Count, double Relevance)> Keywords(string text)
    {
        var counts = Tokens(text).Where(w => w.Length > 2 && !Lists["stop"].Contains(w) && !Lists["subjective"].Contains(w)).CountBy(w => w).ToList();
        var top = counts.Count == 0 ? 1 : counts.Max(c => c.Value);
        return counts.Select((c, i) => (c.Key, c.Value, i)).OrderByDescending(c => c.Value).ThenBy(c => c.i)
            .Select(c => (c.Key, c.Value, Math.Round(c.Value / (double)top, 4))).ToList();
    }

    /// <summary>The two-letter code of the language whose common words the text has most of; "en" when none.</summary>
    public static string Language(string text)
    {
        var words = Tokens(text);
        return Lists.Where(l => l.Key.StartsWith("lang-")).Select(l => (Code: l.Key[5..], Hits: words.Count(l.Value.Contains)))
            .OrderByDescending(l => l.Hits).ThenBy(l => l.Code != "en").First().Code;
    }

    /// <summary>Each sentence with a listed verb: the words before it, the verb and its tense, the words after it.</summary>
    public static List<(string Sentence, string Subject, string Verb, string Tense, string Object)> Roles(string text)
    {
        var roles = new List<(string, string, string, string, string)>();
        foreach (var sentence in Sentences(text))
        {
            var m = Regex.Match(sentence, @"\b[\p{L}']+\b", RegexOptions.None);
            for (; m.Success; m = m.NextMatch())
            {
                var tense = Lists["verb-past"].Contains(m.Value.ToLowerInvariant()) ? "past" : Lists["verb-present"].Contains(m.Value.ToLowerInvariant()) ? "present" : null;
                if (tense == null) continue;
                roles.Add((sentence, sentence[..m.Index].Trim(), m.Value, tense, sentence[(m.Index + m.Length)..].Trim().TrimEnd('.', '!', '?')));
                break;
            }
        }
        return roles;
    }
}
