// Shared by the text-analysis stand-ins (Watson, AlchemyApi, Repustate, AylienNewsApi): the word lists
// of data/aylien-words.txt and what they compute from a text: words, sentences, a sentiment score
// from -1 to 1, emotion shares, keywords by frequency and the language with most common words.
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class TextWords
{
    public static readonly Dictionary<string, HashSet<string>> Lists = File
        .ReadLines(Path.Combine(AppContext.BaseDirectory, "data", "aylien-words.txt"))
        .Where(l => l.Length > 0 && l[0] != '#')
        .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        .ToDictionary(w => w[0], w => w.Skip(1).ToHashSet());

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
}
