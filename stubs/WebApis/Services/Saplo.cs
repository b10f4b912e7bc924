// Stand-in for the Saplo JSON-RPC API that TextAnalyser_SaploConnector calls: POST
// api.saplo.com/rpc/json with one call or an array of calls. auth.accessToken takes an account's
// api_key and secret_key from data/saplo.json and issues a session token; every later call must give
// it as ?access_token= (error 595 when unknown, or idle for 10 minutes). The methods the connector
// uses: account.get; collection.create, list, reset, delete, predict and relatedGroups; text.create,
// get, tags, relatedGroups and predict; group.create, list, delete and addText. Collections, texts and
// groups live in memory per account for the life of the stand-in. Tags are the data file's entities
// found in a text; a prediction counts the model's positive and negative words (in the sentences
// holding target_word when given); a group's relevance to a text is the share of the text's words
// found in the group's other texts. Errors come as Saplo's {"error":{"code","msg"}}; 1204 marks an
// unknown text, which the connector answers with an empty table.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class Saplo
{
    public static readonly string[] Hosts = { "api.saplo.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "saplo.json")));
    static readonly HashSet<string> Stop = Data["stop"].AsArray().Select(w => (string)w).ToHashSet();
    static readonly ConcurrentDictionary<string, (Account Account, DateTime LastUsed)> Sessions = new();
    static readonly ConcurrentDictionary<string, Account> Accounts = new();

    sealed class Text
    {
        public long Id, CollectionId;
        public string ExtId, Body;
        public DateTime Created;
    }

    sealed class Collection
    {
        public long Id, NextId = 1;
        public string Name, Description, Language;
        public List<Text> Texts = new();
    }

    sealed class Group
    {
        public long Id;
        public string Name, Language;
        public HashSet<(long Collection, long Text)> Texts = new();
    }

    sealed class Account
    {
        public JsonNode Info;
        public long Calls, NextId = 1;
        public List<Collection> Collections = new();
        public List<Group> Groups = new();
    }

    sealed class RpcError(int code, string msg) : Exception(msg)
    {
        public int Code = code;
    }

    public static Reply Handle(Req r)
    {
        if (r.Path != "/rpc/json" || r.Method != "POST")
            return Reply.Text(404, "Not Found");
        JsonNode body;
        try
        {
            // The connector writes some keys unquoted (wait:60): they are quoted before parsing.
            body = JsonNode.Parse(Regex.Replace(r.Body, @"(""(?:\\.|[^""\\])*"")|([A-Za-z_]\w*)(?=\s*:)", m => m.Groups[1].Success ? m.Value : $"\"{m.Value}\""));
        }
        catch (Exception)
        {
            return Reply.Json(Answer(null, () => throw new RpcError(-32700, "Parse error")));
        }
        if (body is JsonArray calls)
            return Reply.Json(new JsonArray(calls.Select(c => (JsonNode)Call(r, c)).ToArray()));
        return Reply.Json(Call(r, body));
    }

    static JsonObject Call(Req r, JsonNode call)
    {
        var method = (string)call["method"];
        var p = call["params"] as JsonObject ?? new JsonObject();
        return Answer(call["id"], () =>
        {
            if (method == "auth.accessToken")
                return SignIn(p);
            var token = r.Query["access_token"] ?? "";
            if (!Sessions.TryGetValue(token, out var session) || DateTime.UtcNow - session.LastUsed > TimeSpan.FromMinutes(10))
                throw new RpcError(595, "Invalid or expired access token");
            Sessions[token] = (session.Account, DateTime.UtcNow);
            var a = session.Account;
            lock (a)
            {
                a.Calls++;
                return Run(a, method, p);
            }
        });
    }

    static JsonObject Answer(JsonNode id, Func<JsonNode> result)
    {
        try
        {
            return new JsonObject { ["id"] = id?.DeepClone(), ["result"] = result() };
        }
        catch (RpcError e)
        {
            return new JsonObject { ["id"] = id?.DeepClone(), ["error"] = new JsonObject { ["code"] = e.Code, ["msg"] = e.Message } };
        }
    }

    static JsonNode SignIn(JsonObject p)
    {
        var info = Data["accounts"].AsArray().FirstOrDefault(a => (string)a["api_key"] == (string)p["api_key"] && (string)a["secret_key"] == (string)p["secret_key"])
            ?? throw new RpcError(1001, "Invalid api_key or secret_key");
        var token = Convert.ToHexStringLower(Guid.NewGuid().ToByteArray());
        Sessions[token] = (Accounts.GetOrAdd((string)info["api_key"], _ => new Account { Info = info }), DateTime.UtcNow);
        return new JsonObject { ["access_token"] = token };
    }

    static JsonNode Run(Account a, string method, JsonObject p)
    {
        switch (method)
        {
            case "account.get":
                return new JsonObject
                {
                    ["account_id"] = a.Info["account_id"].DeepClone(), ["expiration_date"] = a.Info["expiration_date"].DeepClone(),
                    ["api_calls_limit"] = a.Info["api_calls_limit"].DeepClone(), ["api_calls_left"] = (long)a.Info["api_calls_limit"] - a.Calls,
                    ["collections"] = a.Collections.Count, ["groups"] = a.Groups.Count,
                };
            case "collection.create":
                var c = new Collection { Id = a.NextId++, Name = Required(p, "name"), Description = (string)p["description"] ?? "", Language = Language(p) };
                a.Collections.Add(c);
                return Info(c);
            case "collection.list":
                return new JsonObject { ["collections"] = new JsonArray(a.Collections.Select(x => (JsonNode)Info(x)).ToArray()) };
            case "collection.reset":
                FindCollection(a, p).Texts.Clear();
                return new JsonObject { ["success"] = true };
            case "collection.delete":
                a.Collections.Remove(FindCollection(a, p));
                return new JsonObject { ["success"] = true };
            case "collection.predict":
                var model = FindModel(p);
                return new JsonObject { ["predictions"] = new JsonArray(Page(a, p).Select(t => (JsonNode)Prediction(t, model, (string)p["target_word"])).ToArray()) };
            case "collection.relatedGroups":
                return new JsonObject
                {
                    ["texts"] = new JsonArray(Page(a, p).Select(t => (JsonNode)new JsonObject
                    {
                        ["collection_id"] = t.CollectionId, ["text_id"] = t.Id, ["related_groups"] = RelatedGroups(a, t),
                    }).ToArray()),
                };
            case "text.create":
                var into = FindCollection(a, p);
                var text = new Text { Id = into.NextId++, CollectionId = into.Id, ExtId = (string)p["ext_text_id"], Body = Required(p, "body"), Created = DateTime.UtcNow };
                into.Texts.Add(text);
                return TextIds(text);
            case "text.get":
                var got = FindText(a, p);
                var result = TextIds(got);
                result["headline"] = Regex.Match(got.Body, @"^.*?(?:[.!?](?=\s)|$)").Value;
                result["body"] = got.Body;
                result["publish_date"] = got.Created.ToString("yyyy-MM-dd HH:mm:ss");
                return result;
            case "text.tags":
                return new JsonObject { ["tags"] = Tags(FindText(a, p)) };
            case "text.relatedGroups":
                return new JsonObject { ["related_groups"] = RelatedGroups(a, FindText(a, p)) };
            case "text.predict":
                var predicted = FindText(a, p);
                return new JsonObject { ["prediction"] = new JsonArray(Prediction(predicted, FindModel(p), (string)p["target_word"])) };
            case "group.create":
                var g = new Group { Id = a.NextId++, Name = Required(p, "name"), Language = Language(p) };
                a.Groups.Add(g);
                return Info(g);
            case "group.list":
                return new JsonObject { ["groups"] = new JsonArray(a.Groups.Select(x => (JsonNode)Info(x)).ToArray()) };
            case "group.delete":
                a.Groups.Remove(FindGroup(a, p));
                return new JsonObject { ["success"] = true };
            case "group.addText":
                var group = FindGroup(a, p);
                var added = FindText(a, p);
                group.Texts.Add((added.CollectionId, added.Id));
                return new JsonObject { ["success"] = true };
            default:
                throw new RpcError(-32601, "Method not found: " + method);
        }
    }

    static string Required(JsonObject p, string name) =>
        p[name]?.ToString() is { Length: > 0 } s ? s : throw new RpcError(1002, $"Missing parameter: {name}");

    static long Id(JsonObject p, string name) =>
        long.TryParse(p[name]?.ToString(), out var id) ? id : throw new RpcError(1002, $"Missing or invalid parameter: {name}");

    static string Language(JsonObject p) => (string)p["language"] is "en" or "sv" ? (string)p["language"] : throw new RpcError(1003, "Language must be en or sv");

    static Collection FindCollection(Account a, JsonObject p)
    {
        var id = Id(p, "collection_id");
        return a.Collections.FirstOrDefault(c => c.Id == id) ?? throw new RpcError(1101, $"Collection {id} does not exist");
    }

    static Group FindGroup(Account a, JsonObject p)
    {
        var id = Id(p, "group_id");
        return a.Groups.FirstOrDefault(g => g.Id == id) ?? throw new RpcError(1301, $"Group {id} does not exist");
    }

    static Text FindText(Account a, JsonObject p)
    {
        var c = FindCollection(a, p);
        var ext = (string)p["ext_text_id"];
        var text = ext != null ? c.Texts.FirstOrDefault(t => t.ExtId == ext) : c.Texts.FirstOrDefault(t => t.Id == Id(p, "text_id"));
        return text ?? throw new RpcError(1204, "Text does not exist");
    }

    static JsonObject FindModel(JsonObject p)
    {
        var id = Id(p, "model_id");
        return Data["models"].AsArray().FirstOrDefault(m => (long)m["model_id"] == id)?.AsObject() ?? throw new RpcError(1501, $"Model {id} does not exist");
    }

    /// <summary>The collection's texts from min_text_id on, by id, at most limit of them.</summary>
    static IEnumerable<Text> Page(Account a, JsonObject p)
    {
        long min = Id(p, "min_text_id"), limit = Id(p, "limit");
        return FindCollection(a, p).Texts.Where(t => t.Id >= min).OrderBy(t => t.Id).Take((int)limit);
    }

    static JsonObject Info(Collection c) => new()
    {
        ["collection_id"] = c.Id, ["name"] = c.Name, ["description"] = c.Description, ["language"] = c.Language, ["next_id"] = c.NextId,
    };

    static JsonObject Info(Group g) => new() { ["group_id"] = g.Id, ["name"] = g.Name, ["language"] = g.Language, ["texts"] = g.Texts.Count };

    static JsonObject TextIds(Text t)
    {
        var ids = new JsonObject { ["collection_id"] = t.CollectionId, ["text_id"] = t.Id };
        if (t.ExtId != null)
            ids["ext_text_id"] = t.ExtId;
        return ids;
    }

    static List<string> Words(string text) => Regex.Matches(text.ToLowerInvariant(), @"[\p{L}\p{N}']+").Select(m => m.Value).ToList();

    /// <summary>positive, negative or neutral by the model's word lists.</summary>
    static JsonObject Prediction(Text t, JsonObject model, string targetWord)
    {
        var sentences = Regex.Split(t.Body, @"(?<=[.!?])\s+").Where(s => string.IsNullOrEmpty(targetWord) || Words(s).Contains(targetWord.ToLowerInvariant()));
        var words = sentences.SelectMany(Words).ToList();
        int Count(string kind) => words.Count(w => model[kind].AsArray().Any(x => (string)x == w));
        var score = Count("positive") - Count("negative");
        return new JsonObject { ["text_id"] = t.Id, ["value"] = score > 0 ? "positive" : score < 0 ? "negative" : "neutral" };
    }

    static JsonArray Tags(Text t)
    {
        var found = Data["entities"].AsObject()
            .SelectMany(kind => kind.Value.AsArray().Select(e => (category: kind.Key, tag: (string)e, n: Regex.Matches(t.Body, $@"\b{Regex.Escape((string)e)}\b").Count)))
            .Where(x => x.n > 0).ToList();
        return new JsonArray(found.OrderByDescending(x => x.n).ThenBy(x => x.tag)
            .Select(x => (JsonNode)new JsonObject { ["category"] = x.category, ["tag"] = x.tag, ["relevance"] = Math.Round((double)x.n / found.Sum(f => f.n), 4) }).ToArray());
    }

    static JsonArray RelatedGroups(Account a, Text t)
    {
        var words = Words(t.Body).Where(w => !Stop.Contains(w)).ToHashSet();
        var texts = a.Collections.SelectMany(c => c.Texts).ToList();
        return new JsonArray(a.Groups.Select(g =>
        {
            var groupWords = texts.Where(x => x != t && g.Texts.Contains((x.CollectionId, x.Id))).SelectMany(x => Words(x.Body)).ToHashSet();
            return (g, relevance: words.Count == 0 ? 0 : Math.Round((double)words.Count(groupWords.Contains) / words.Count, 4));
        }).Where(x => x.relevance > 0).OrderByDescending(x => x.relevance)
          .Select(x => (JsonNode)new JsonObject { ["group_id"] = x.g.Id, ["name"] = x.g.Name, ["relevance"] = x.relevance }).ToArray());
    }
}
