// Stand-in for the Prediction API v1.6 endpoints that GooglePredictionConnector calls on
// www.googleapis.com/prediction/v1.6/projects/{project}/trainedmodels: POST (insert: trains a
// classification model at once from its storageDataLocation), list, GET {id} (status and model
// info), GET {id}/analyze, DELETE {id} and POST {id}/predict. The training files (first column the
// label, the rest features) and the models there at start come from data/google-prediction.json;
// models inserted or deleted are kept while the stand-in runs. predict scores each label by the
// nearest training row of that label (numbers by distance over the feature's range, text by shared
// words), outputLabel being the nearest. Requests need an access token from GoogleOAuth.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;

namespace WebApis.Services;

/// <summary>
/// Answers each request once GoogleOAuth.Check passes, splitting the path into project, model id
/// and action, then dispatching on the HTTP method. Models sit in a concurrent dictionary keyed by
/// project and id, which is seeded once from the data file. Resource, Analyze and Predict all
/// reload a model's rows through Rows and score them with Nearest. Accuracy and the confusion
/// matrix therefore come from leave-one-out runs of the same nearest-row classifier that predict
/// uses.
/// </summary>
static class GooglePrediction
{
    public static readonly string[] Hosts = { "www.googleapis.com/prediction/v1.6" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "google-prediction.json")));
    static readonly ConcurrentDictionary<(string project, string id), JsonObject> Models = new(Data["models"].AsArray()
        .Select(m => KeyValuePair.Create(((string)m["project"], (string)m["id"]), m.AsObject())));

    public static Reply Handle(Req r)
    {
        if (GoogleOAuth.Check(r) is Reply refused)
            return refused;
        var parts = r.Path["/prediction/v1.6/".Length..].Split('/').Select(Uri.UnescapeDataString).ToArray();
        if (parts.Length < 3 || parts[0] != "projects" || parts[2] != "trainedmodels" || !Data["projects"].AsArray().Any(p => (string)p == parts[1]))
            return GoogleOAuth.Error(404, "Project not found", "notFound");
        var project = parts[1];
        if (parts.Length == 3 && r.Method == "POST")
            return Insert(project, JsonNode.Parse(r.Body));
        // The whole list comes back in one reply, with no nextPageToken and no handling of
        // maxResults or pageToken, unlike the public list call, which pages its results.
        if (parts is [_, _, _, "list"])
            return Reply.Json(new { kind = "prediction#list", items = Models.Where(m => m.Key.project == project).OrderBy(m => (string)m.Value["created"]).Select(m => Resource(project, m.Value)).ToArray() });
        if (parts.Length < 4 || !Models.TryGetValue((project, parts[3]), out var model))
            return GoogleOAuth.Error(404, "No Model found. Model must first be trained.", "notFound");
        return (r.Method, parts.Length == 5 ? parts[4] : "") switch
        {
            ("GET", "") => Reply.Json(Resource(project, model)),
            ("DELETE", "") => Models.TryRemove((project, parts[3]), out _) ? new Reply(204, "application/json", "") : GoogleOAuth.Error(404, "Not Found", "notFound"),
            ("GET", "analyze") => Reply.Json(Analyze(model)),
            ("POST", "predict") => Predict(model, JsonNode.Parse(r.Body)?["input"]?["csvInstance"]?.AsArray()),
            _ => GoogleOAuth.Error(404, "Not Found", "notFound"),
        };
    }

    static Reply Insert(string project, JsonNode body)
    {
        var id = (string)body?["id"];
        var location = (string)body?["storageDataLocation"];
        if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(location))
            return GoogleOAuth.Error(400, "Required parameter: " + (string.IsNullOrEmpty(id) ? "id" : "storageDataLocation"), "required");
        if (Data["storage"][location] == null)
            return GoogleOAuth.Error(400, "Training data not found: " + location, "invalid");
        var model = new JsonObject { ["id"] = id, ["storageDataLocation"] = location, ["created"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") };
        if (!Models.TryAdd((project, id), model))
            return GoogleOAuth.Error(409, "Model already exists: " + id, "conflict");
        return Reply.Json(new { kind = "prediction#training", id, selfLink = SelfLink(project, id), storageDataLocation = location });
    }

    static string SelfLink(string project, string id) => $"https://www.googleapis.com/prediction/v1.6/projects/{project}/trainedmodels/{id}";

    static List<string[]> Rows(JsonObject model) => Data["storage"][(string)model["storageDataLocation"]].AsArray().Select(row => row.AsArray().Select(v => (string)v).ToArray()).ToList();

    static JsonObject Resource(string project, JsonObject model)
    {
        var rows = Rows(model);
        var right = rows.Where((row, i) => Nearest(rows.Where((_, j) => j != i).ToList(), row[1..]).label == row[0]).Count();
        // trainingComplete copies created and trainingStatus is always DONE, whereas the public
        // API reports RUNNING until training has finished.
        return new JsonObject
        {
            ["kind"] = "prediction#training", ["id"] = (string)model["id"], ["selfLink"] = SelfLink(project, (string)model["id"]),
            ["created"] = (string)model["created"], ["trainingComplete"] = (string)model["created"], ["trainingStatus"] = "DONE",
            ["storageDataLocation"] = (string)model["storageDataLocation"],
            ["modelInfo"] = new JsonObject
            {
                ["numberInstances"] = rows.Count.ToString(), ["modelType"] = "classification",
                ["numberLabels"] = rows.Select(row => row[0]).Distinct().Count().ToString(),
                ["classificationAccuracy"] = (rows.Count == 0 ? 0 : (double)right / rows.Count).ToString("0.00", CultureInfo.InvariantCulture),
            },
        };
    }

    /// <summary>Label counts, each feature's statistics, and the leave-one-out confusion matrix.</summary>
    static JsonObject Analyze(JsonObject model)
    {
        var rows = Rows(model);
        var labels = rows.Select(row => row[0]).Distinct().ToList();
        var features = Enumerable.Range(1, rows.Count == 0 ? 0 : rows[0].Length - 1).Select(c =>
        {
            var values = rows.Select(row => row[c]).ToList();
            var feature = new JsonObject { ["index"] = (c - 1).ToString() };
            if (values.All(v => Number(v).HasValue))
            {
                var nums = values.Select(v => Number(v).Value).ToList();
                var mean = nums.Average();
                feature["numeric"] = new JsonObject { ["count"] = nums.Count.ToString(), ["mean"] = Format(mean), ["variance"] = Format(nums.Average(n => (n - mean) * (n - mean))) };
            }
            else
                feature["text"] = new JsonObject { ["count"] = values.Count.ToString() };
            return (JsonNode)feature;
        });
        var matrix = new JsonObject();
        foreach (var label in labels)
            matrix[label] = new JsonObject(labels.Select(to => KeyValuePair.Create(to, (JsonNode)rows.Where((row, i) => row[0] == label &&
                Nearest(rows.Where((_, j) => j != i).ToList(), row[1..]).label == to).Count().ToString())));
        return new JsonObject
        {
            ["kind"] = "prediction#analyze", ["id"] = (string)model["id"],
            ["dataDescription"] = new JsonObject
            {
                ["outputFeature"] = new JsonObject { ["text"] = new JsonArray(labels.Select(l => (JsonNode)new JsonObject { ["value"] = l, ["count"] = rows.Count(row => row[0] == l).ToString() }).ToArray()) },
                ["features"] = new JsonArray(features.ToArray()),
            },
            ["modelDescription"] = new JsonObject { ["confusionMatrix"] = matrix },
        };
    }

    static Reply Predict(JsonObject model, JsonArray instance)
    {
        var rows = Rows(model);
        var input = instance?.Select(v => v?.ToString() ?? "").ToArray();
        if (input == null || rows.Count > 0 && input.Length != rows[0].Length - 1)
            return GoogleOAuth.Error(400, $"Input has {input?.Length ?? 0} features, the model expects {(rows.Count > 0 ? rows[0].Length - 1 : 0)}.", "invalid");
        var (label, scores) = Nearest(rows, input);
        return Reply.Json(new JsonObject
        {
            ["kind"] = "prediction#output", ["id"] = (string)model["id"], ["outputLabel"] = label,
            ["outputMulti"] = new JsonArray(scores.Select(s => (JsonNode)new JsonObject { ["label"] = s.Key, ["score"] = Format(s.Value) }).ToArray()),
        });
    }

    /// <summary>Each label's score, from its nearest row's distance (1 / (d + 0.01), summing to 1); the best label.</summary>
    static (string label, List<KeyValuePair<string, double>> scores) Nearest(List<string[]> rows, string[] input)
    {
        var ranges = Enumerable.Range(1, input.Length).Select(c => rows.Select(row => Number(row[c])).ToList())
            .Select(ns => ns.All(n => n.HasValue) && ns.Count > 0 ? Math.Max(ns.Max().Value - ns.Min().Value, 1e-9) : (double?)null).ToList();
        double Distance(string[] row) => Enumerable.Range(0, input.Length).Average(c => ranges[c] is double range && Number(input[c]) is double x
            ? Math.Min(Math.Abs(x - Number(row[c + 1]).Value) / range, 1) : 1 - Overlap(row[c + 1], input[c]));
        var weights = rows.GroupBy(row => row[0]).Select(g => KeyValuePair.Create(g.Key, 1 / (g.Min(Distance) + 0.01))).ToList();
        var total = weights.Sum(w => w.Value);
        var scores = weights.Select(w => KeyValuePair.Create(w.Key, w.Value / total)).ToList();
        return (scores.Count == 0 ? "" : scores.MaxBy(s => s.Value).Key, scores);
    }

    /// <summary>Shared words over all words (Jaccard), ignoring case.</summary>
    static double Overlap(string a, string b)
    {
        var x = a.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries).ToHashSet();
        var y = b.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries).ToHashSet();
        return x.Count + y.Count == 0 ? 1 : (double)x.Intersect(y).Count() / x.Union(y).Count();
    }

    static double? Number(string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

    static string Format(double d) => d.ToString("0.######", CultureInfo.InvariantCulture);
}
