// A small OData (v2) service on odata.garvo.test/svc, for ODataConnector: the service document
// (its workspace titled "Default"), $metadata (entity types and sets derived from the data), each
// entity set of data/odata.json as an Atom feed with $filter (eq, ne, gt, ge, lt, le joined by and
// or or), $orderby, $select, $skip, $top and $inlinecount, served in pages of "pageSize" entries
// with a next link ($skiptoken), an entity by key (Products(1)) and the entities a navigation link
// leads to (Products(1)/Category, Categories(2)/Products). Asked for JSON (Accept or $format=json)
// it answers OData v2's verbose JSON instead. Requests need Basic auth of a user of the data file.
using System.Globalization;
using System.Security;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

static class ODataService
{
    public static readonly string[] Hosts = { "odata.garvo.test/svc" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "odata.json")));
    static JsonObject Sets => Data["sets"].AsObject();
    const string Root = "http://odata.garvo.test/svc/";
    const string Ns = "xmlns=\"http://www.w3.org/2005/Atom\" xmlns:d=\"http://schemas.microsoft.com/ado/2007/08/dataservices\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\"";

    public static Reply Handle(Req r)
    {
        var basic = (r.Header("Authorization") ?? "").StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(r.Header("Authorization")[6..])).Split(':', 2) : null;
        if (basic == null || !Data["users"].AsArray().Any(u => (string)u["name"] == basic[0] && (string)u["password"] == basic[1]))
            return new Reply(401, "text/plain", "Unauthorized") { Headers = { new("WWW-Authenticate", "Basic realm=\"odata.garvo.test\"") } };
        var json = r.Query["$format"] == "json" || r.Accepts("json");
        var path = Uri.UnescapeDataString(r.Path)["/svc".Length..].Trim('/');
        if (path == "")
            return json ? Json(new JsonObject { ["EntitySets"] = new JsonArray(Sets.Select(s => (JsonNode)s.Key).ToArray()) })
                : Xml("application/atomsvc+xml", $"<service xml:base=\"{Root}\" xmlns=\"http://www.w3.org/2007/app\" xmlns:atom=\"http://www.w3.org/2005/Atom\"><workspace><atom:title>Default</atom:title>" +
                      string.Concat(Sets.Select(s => $"<collection href=\"{s.Key}\"><atom:title>{s.Key}</atom:title></collection>")) + "</workspace></service>");
        if (path == "$metadata")
            return Xml("application/xml", Metadata());
        // Only a bare whole-number key such as Products(1) matches. OData v2 also allows named
        // keys such as Products(ID=1) and string keys, which get a 404 here.
        var m = Regex.Match(path, @"^(?<set>\w+)(?:\((?<key>\d+)\))?(?:/(?<nav>\w+))?$");
        if (!m.Success || Sets[m.Groups["set"].Value] == null)
            return Error(404, $"Resource not found for the segment '{path.Split('/')[0]}'.");
        var set = m.Groups["set"].Value;
        IEnumerable<JsonNode> rows = Sets[set]["rows"].AsArray();
        if (!m.Groups["key"].Success)
            return Feed(r, set, rows, json);
        var row = rows.FirstOrDefault(x => (int)x["ID"] == int.Parse(m.Groups["key"].Value));
        if (row == null)
            return Error(404, $"Resource not found for the segment '{path.Split('/')[0]}'.");
        if (!m.Groups["nav"].Success)
            return Single(r, set, row, json);
        var link = Sets[set]["links"][m.Groups["nav"].Value];
        if (link == null)
            return Error(400, $"Resource not found for the segment '{m.Groups["nav"].Value}'.");
        var target = (string)link["set"];
        rows = Sets[target]["rows"].AsArray();
        return link["by"] != null
            ? Feed(r, target, rows.Where(x => (int)x[(string)link["by"]] == (int)row["ID"]), json)
            : Single(r, target, rows.First(x => (int)x["ID"] == (int)row[(string)link["from"]]), json);
    }

    /// <summary>The rows $filter, $orderby, $skip and $top leave, one page ($skiptoken on) of pageSize, with a next link while more remain.</summary>
    static Reply Feed(Req r, string set, IEnumerable<JsonNode> rows, bool json)
    {
        var filter = r.Query["$filter"];
        if (!string.IsNullOrEmpty(filter))
        {
            // Only plain comparisons joined by and/or are understood, with brackets allowed only
            // around a single comparison. OData v2 filters also allow not, nested parentheses,
            // arithmetic and functions such as substringof and startswith, all of which end here
            // as a 400 syntax error.
            var ors = Regex.Split(filter, @"\s+or\s+").Select(o => Regex.Split(o, @"\s+and\s+").Select(Condition).ToList()).ToList();
            if (ors.SelectMany(a => a).Any(c => c == null))
                return Error(400, $"Syntax error in '$filter': '{filter}'.");
            rows = rows.Where(x => ors.Any(a => a.All(c => c(x))));
        }
        foreach (var order in (r.Query["$orderby"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Reverse())
        {
            var parts = order.Trim().Split(' ');
            rows = parts.Length > 1 && parts[1] == "desc" ? rows.OrderByDescending(x => Sortable(x[parts[0]])) : rows.OrderBy(x => Sortable(x[parts[0]]));
        }
        var list = rows.Skip(int.TryParse(r.Query["$skip"], out var skip) ? skip : 0).Take(int.TryParse(r.Query["$top"], out var top) ? top : int.MaxValue).ToList();
        int size = (int)Data["pageSize"], from = int.TryParse(r.Query["$skiptoken"], out var token) ? token : 0;
        var page = list.Skip(from).Take(size).ToList();
        string next = null;
        if (from + size < list.Count)
        {
            var q = System.Web.HttpUtility.ParseQueryString(r.Url.Query);
            q["$skiptoken"] = (from + size).ToString();
            next = r.Url.GetLeftPart(UriPartial.Path) + "?" + q;
        }
        var count = r.Query["$inlinecount"] == "allpages" ? list.Count : (int?)null;
        if (json)
            return Json(new JsonObject { ["results"] = new JsonArray(page.Select(x => JsonEntity(r, set, x)).ToArray()), ["__count"] = count?.ToString(), ["__next"] = next });
        return Xml("application/atom+xml;type=feed", $"<feed xml:base=\"{Root}\" {Ns}><id>{Root}{set}</id><title type=\"text\">{set}</title><updated>2017-06-12T00:00:00Z</updated>" +
                   (count == null ? "" : $"<m:count>{count}</m:count>") + string.Concat(page.Select(x => Entry(r, set, x))) +
                   (next == null ? "" : $"<link rel=\"next\" href=\"{SecurityElement.Escape(next)}\" />") + "</feed>");
    }

    static Reply Single(Req r, string set, JsonNode row, bool json) => json
        ? Json(JsonEntity(r, set, row))
        : Xml("application/atom+xml;type=entry", Entry(r, set, row).Replace("<entry>", $"<entry xml:base=\"{Root}\" {Ns}>"));

    /// <summary>One comparison of $filter as a test of a row, or null when it is not one.</summary>
    static Func<JsonNode, bool> Condition(string text)
    {
        // Only quoted strings and plain numbers (with an optional m suffix) count as literals
        // here. Typed literals such as datetime'...' or guid'...', and numbers with the L, d or f
        // suffix, do not match, so the whole filter is refused.
        var m = Regex.Match(text.Trim().Trim('(', ')'), @"^(?<prop>\w+)\s+(?<op>eq|ne|gt|ge|lt|le)\s+(?:'(?<s>(?:[^']|'')*)'|(?<n>-?[\d.]+)m?)$");
        if (!m.Success)
            return null;
        var op = m.Groups["op"].Value;
        return x =>
        {
            var value = x[m.Groups["prop"].Value];
            var cmp = m.Groups["s"].Success
                ? string.CompareOrdinal(value?.ToString(), m.Groups["s"].Value.Replace("''", "'"))
                : value == null ? -1 : ((double)value).CompareTo(double.Parse(m.Groups["n"].Value, CultureInfo.InvariantCulture));
            return op switch { "eq" => cmp == 0, "ne" => cmp != 0, "gt" => cmp > 0, "ge" => cmp >= 0, "lt" => cmp < 0, _ => cmp <= 0 };
        };
    }

    static IComparable Sortable(JsonNode value) => value is JsonValue v && v.TryGetValue<double>(out var d) ? d : value?.ToString() ?? "";

    static IEnumerable<KeyValuePair<string, JsonNode>> Selected(Req r, JsonNode row)
    {
        var select = r.Query["$select"]?.Split(',').Select(s => s.Trim()).ToList();
        return row.AsObject().Where(p => select == null || select.Contains(p.Key) || select.Contains("*"));
    }

    /// <summary>
    /// Only Int32, Decimal and String are told apart. A boolean or a date in the data is therefore
    /// typed Edm.String, where OData v2 would use Edm.Boolean or Edm.DateTime.
    /// </summary>
    static string Edm(JsonNode value) => value is JsonValue v && v.TryGetValue<int>(out _) ? "Edm.Int32" : value is JsonValue d && d.TryGetValue<double>(out _) ? "Edm.Decimal" : "Edm.String";

    static string Entry(Req r, string set, JsonNode row)
    {
        var key = $"{set}({row["ID"]})";
        return $"<entry><id>{Root}{key}</id><title type=\"text\" /><updated>2017-06-12T00:00:00Z</updated><author><name /></author>" +
               $"<link rel=\"edit\" title=\"{Sets[set]["type"]}\" href=\"{key}\" />" +
               string.Concat(Sets[set]["links"].AsObject().Select(l => $"<link rel=\"http://schemas.microsoft.com/ado/2007/08/dataservices/related/{l.Key}\" " +
                   $"type=\"application/atom+xml;type={(l.Value["by"] != null ? "feed" : "entry")}\" title=\"{l.Key}\" href=\"{key}/{l.Key}\" />")) +
               $"<category term=\"{Data["namespace"]}.{Sets[set]["type"]}\" scheme=\"http://schemas.microsoft.com/ado/2007/08/dataservices/scheme\" />" +
               "<content type=\"application/xml\"><m:properties>" +
               string.Concat(Selected(r, row).Select(p => p.Value == null ? $"<d:{p.Key} m:null=\"true\" />"
                   : $"<d:{p.Key}{(Edm(p.Value) == "Edm.String" ? "" : $" m:type=\"{Edm(p.Value)}\"")}>{SecurityElement.Escape(Convert.ToString(p.Value is JsonValue v && v.TryGetValue<double>(out var d) ? d : (object)p.Value.ToString(), CultureInfo.InvariantCulture))}</d:{p.Key}>")) +
               "</m:properties></content></entry>";
    }

    static JsonNode JsonEntity(Req r, string set, JsonNode row)
    {
        var key = $"{set}({row["ID"]})";
        var entity = new JsonObject { ["__metadata"] = new JsonObject { ["uri"] = Root + key, ["type"] = $"{Data["namespace"]}.{Sets[set]["type"]}" } };
        foreach (var p in Selected(r, row))
            entity[p.Key] = p.Value?.DeepClone();
        foreach (var l in Sets[set]["links"].AsObject())
            entity[l.Key] = new JsonObject { ["__deferred"] = new JsonObject { ["uri"] = $"{Root}{key}/{l.Key}" } };
        return entity;
    }

    static string Metadata()
    {
        var ns = (string)Data["namespace"];
        return "<edmx:Edmx Version=\"1.0\" xmlns:edmx=\"http://schemas.microsoft.com/ado/2007/06/edmx\"><edmx:DataServices m:DataServiceVersion=\"2.0\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\">" +
               $"<Schema Namespace=\"{ns}\" xmlns=\"http://schemas.microsoft.com/ado/2008/09/edm\">" +
               string.Concat(Sets.Select(s => $"<EntityType Name=\"{s.Value["type"]}\"><Key><PropertyRef Name=\"ID\" /></Key>" +
                   string.Concat(s.Value["rows"][0].AsObject().Select(p => $"<Property Name=\"{p.Key}\" Type=\"{Edm(p.Value)}\" Nullable=\"{(p.Key == "ID" ? "false" : "true")}\" />")) + "</EntityType>")) +
               $"<EntityContainer Name=\"{ns}Entities\" m:IsDefaultEntityContainer=\"true\">" +
               string.Concat(Sets.Select(s => $"<EntitySet Name=\"{s.Key}\" EntityType=\"{ns}.{s.Value["type"]}\" />")) +
               "</EntityContainer></Schema></edmx:DataServices></edmx:Edmx>";
    }

    static Reply Xml(string type, string body) => new(200, type + ";charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + body);

    static Reply Json(JsonNode d) => new(200, "application/json;charset=utf-8", new JsonObject { ["d"] = d }.ToJsonString());

    static Reply Error(int status, string message) => new(status, "application/xml;charset=utf-8",
        $"<?xml version=\"1.0\" encoding=\"utf-8\"?><m:error xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\"><m:code /><m:message xml:lang=\"en-US\">{SecurityElement.Escape(message)}</m:message></m:error>");
}
