// Stand-in for the DoubleClick for Publishers API v201708 SOAP services that DoubleClickConnector
// calls on ads.google.com/apis/ads/publisher/v201708: NetworkService.getAllNetworks; ReportService's
// getSavedQueriesByStatement, runReportJob (a new job), getReportJobStatus (IN_PROGRESS on the first
// call after the run, COMPLETED from then on) and getReportDownloadUrlWithOptions (a link on
// storage.googleapis.com/dfp-report-export that needs no sign-in, as DFP's own); and
// PublisherQueryLanguageService.select: "SELECT cols FROM table [WHERE col op value [AND ...]]
// [ORDER BY col [ASC|DESC]] [LIMIT n [OFFSET m]]" over the PQL tables of data/google-dfp.json. A
// report is TSV (CSV with CSV_DUMP), gzipped when asked, computed from the data's delivery rows of
// the network in the query's dates (with its statement's WHERE), grouped by its dimensions and
// dimension attributes (and custom fields) with its columns summed. Every call needs a Bearer access
// token from GoogleOAuth and, but getAllNetworks, a network code of the data; errors come as DFP's
// SOAP faults ("[Type.REASON @ field]" with an ApiException detail).
using System.Collections.Concurrent;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace WebApis.Services;

static class GoogleDfp
{
    public static readonly string[] Hosts = { "ads.google.com/apis/ads/publisher/v201708", "storage.googleapis.com/dfp-report-export" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "google-dfp.json")));
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Xsi = "http://www.w3.org/2001/XMLSchema-instance",
        Ns = "https://www.google.com/apis/ads/publisher/v201708";
    static readonly ConcurrentDictionary<long, Job> Jobs = new();
    static readonly ConcurrentDictionary<string, byte[]> Downloads = new();
    static long lastJob = 9100000;

    sealed class Job
    {
        public long Id;
        public string Network;
        public XElement Query;
        public int StatusCalls;
    }

    sealed class Fault : Exception
    {
        public readonly string Type, Reason, Field;
        public Fault(string type, string reason, string field = "") : base($"[{type}.{reason} @ {field}]") => (Type, Reason, Field) = (type, reason, field);
    }

    public static Reply Handle(Req r)
    {
        if (r.Url.Host == "storage.googleapis.com")
            return Downloads.TryGetValue(r.Path, out var file) ? new Reply(200, "application/x-gzip", null) { Bytes = file } : Reply.Text(404, "No such object.");
        try
        {
            if (GoogleOAuth.Check(r) != null)
                throw new Fault("AuthenticationError", "AUTHENTICATION_FAILED");
            var envelope = XDocument.Parse(r.Body).Root;
            var call = envelope.Element(Soap + "Body")?.Elements().FirstOrDefault() ?? throw new Fault("CommonError", "NOT_FOUND");
            var service = r.Path.Split('/').Last();
            if ((service, call.Name.LocalName) is ("NetworkService", "getAllNetworks"))
                return Answer(call, Data["networks"].AsArray().Select(n => Element("rval", n.AsObject().Select(f => Element(f.Key, f.Value)))));
            var networkCode = (string)envelope.Element(Soap + "Header")?.Element(Ns + "RequestHeader")?.Element(Ns + "networkCode");
            if (string.IsNullOrEmpty(networkCode))
                throw new Fault("AuthenticationError", "NETWORK_CODE_REQUIRED");
            if (!Data["networks"].AsArray().Any(n => (string)n["networkCode"] == networkCode))
                throw new Fault("AuthenticationError", "NETWORK_NOT_FOUND");
            return (service, call.Name.LocalName) switch
            {
                ("ReportService", "getSavedQueriesByStatement") => Answer(call, SavedQueries(networkCode, call)),
                ("ReportService", "runReportJob") => Answer(call, Run(networkCode, call.Element(Ns + "reportJob"))),
                ("ReportService", "getReportJobStatus") => Answer(call, new[] { Element("rval", Status(JobOf(networkCode, call))) }),
                ("ReportService", "getReportDownloadUrlWithOptions") => Answer(call, new[] { Element("rval", Download(JobOf(networkCode, call), call.Element(Ns + "reportDownloadOptions"))) }),
                ("PublisherQueryLanguageService", "select") => Answer(call, new[] { Select(networkCode, (string)call.Element(Ns + "selectStatement")?.Element(Ns + "query") ?? "") }),
                _ => throw new Fault("CommonError", "NOT_FOUND", service + "." + call.Name.LocalName),
            };
        }
        catch (Fault f)
        {
            return Envelope(500, new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", f.Message),
                new XElement("detail", new XElement(Ns + "ApiExceptionFault", Element("message", f.Message),
                    Element("errors", new XAttribute(Xsi + "type", f.Type), Element("fieldPath", f.Field), Element("trigger", ""),
                        Element("errorString", f.Type + "." + f.Reason), Element("reason", f.Reason))))));
        }
    }

    static XElement Element(string name, params object[] content) => new(Ns + name, content?.Select(c => c is JsonNode node ? node.ToString() : c));

    static Reply Answer(XElement call, IEnumerable<XElement> rval) => Envelope(200, new XElement(Ns + call.Name.LocalName + "Response", rval),
        new XElement(Soap + "Header", new XElement(Ns + "ResponseHeader", Element("requestId", Guid.NewGuid().ToString("N")), Element("responseTime", 12))));

    static Reply Envelope(int status, XElement body, XElement header = null) => new(status, "text/xml; charset=utf-8",
        new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName), new XAttribute(XNamespace.Xmlns + "xsi", Xsi.NamespaceName),
            new XAttribute("xmlns", Ns.NamespaceName), header, new XElement(Soap + "Body", body)).ToString(SaveOptions.DisableFormatting));

    // ---- reports ----

    static IEnumerable<XElement> SavedQueries(string network, XElement call)
    {
        var where = Statement(call.Element(Ns + "filterStatement"));
        var page = Data["savedQueries"].AsArray().Where(q => (string)q["network"] == network && Matches(where, f => q[f] ?? q[f.ToLowerInvariant()]))
            .Select(q => Element("results", Element("id", q["id"]), Element("name", q["name"]), new XElement(Ns + "reportQuery", QueryXml(q["reportQuery"])),
                Element("isCompatibleWithApiVersion", q["isCompatibleWithApiVersion"].ToString().ToLowerInvariant())));
        // The page holds only results here. DFP's SavedQueryPage also carries totalResultSetSize
        // and startIndex, so a caller reading those gets nothing.
        return new[] { Element("rval", page) };
    }

    /// <summary>A saved query as ReportService sends it.</summary>
    static IEnumerable<XElement> QueryXml(JsonNode q)
    {
        foreach (var d in q["dimensions"].AsArray()) yield return Element("dimensions", d);
        foreach (var c in q["columns"].AsArray()) yield return Element("columns", c);
        foreach (var end in new[] { "startDate", "endDate" })
            if (q[end] is JsonNode date && DateOnly.Parse((string)date, CultureInfo.InvariantCulture) is var d)
                yield return Element(end, new[] { Element("year", d.Year), Element("month", d.Month), Element("day", d.Day) });
        yield return Element("dateRangeType", q["dateRangeType"]);
    }

    static IEnumerable<XElement> Run(string network, XElement reportJob)
    {
        var query = reportJob?.Element(Ns + "reportQuery") ?? throw new Fault("RequiredError", "REQUIRED", "reportJob.reportQuery");
        if (!query.Elements(Ns + "columns").Any())
            throw new Fault("ReportError", "COLUMNS_NOT_SUPPORTED_FOR_REQUESTED_DIMENSIONS", "reportJob.reportQuery.columns");
        Dates(query);
        Statement(query.Element(Ns + "statement"));
        var id = Interlocked.Increment(ref lastJob);
        Jobs[id] = new Job { Id = id, Network = network, Query = query };
        return new[] { Element("rval", new[] { Element("id", id), new XElement(query) }) };
    }

    static Job JobOf(string network, XElement call) =>
        long.TryParse((string)call.Element(Ns + "reportJobId"), out var id) && Jobs.TryGetValue(id, out var job) && job.Network == network ? job : throw new Fault("NotNullError", "ARG1_NULL", "reportJobId");

    static string Status(Job job) => Interlocked.Increment(ref job.StatusCalls) > 1 ? "COMPLETED" : "IN_PROGRESS";

    static string Download(Job job, XElement options)
    {
        if (job.StatusCalls < 2)
            throw new Fault("ReportError", "REPORT_NOT_FOUND", "reportJobId");
        string Option(string name) => (string)options?.Element(Ns + name) ?? "";
        var text = Encoding.UTF8.GetBytes(Report(job, Option("exportFormat") == "CSV_DUMP" ? "," : "\t", Option("includeTotalsRow") == "true"));
        if (Option("useGzipCompression") != "false")
        {
            using var zipped = new MemoryStream();
            using (var gzip = new GZipStream(zipped, CompressionLevel.Optimal))
                gzip.Write(text);
            text = zipped.ToArray();
        }
        var path = "/dfp-report-export/" + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(12)) + "/report-" + job.Id + ".tsv.gz";
        Downloads[path] = text;
        return "https://storage.googleapis.com" + path;
    }

    /// <summary>The custom or relative date range of a query, in the network's days (UTC here).</summary>
    static (DateOnly from, DateOnly to) Dates(XElement query)
    {
        DateOnly Date(string end) => query.Element(Ns + end) is XElement d
            ? new DateOnly((int)d.Element(Ns + "year"), (int)d.Element(Ns + "month"), (int)d.Element(Ns + "day"))
            : throw new Fault("ReportError", "START_DATE_MORE_THAN_THREE_YEARS_AGO", "reportQuery." + end);
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        var month = new DateOnly(today.Year, today.Month, 1);
        return (string)query.Element(Ns + "dateRangeType") switch
        {
            "CUSTOM_DATE" => (Date("startDate"), Date("endDate")),
            "TODAY" => (today, today),
            "YESTERDAY" => (today.AddDays(-1), today.AddDays(-1)),
            "LAST_WEEK" => (today.AddDays(-(int)today.DayOfWeek - 7), today.AddDays(-(int)today.DayOfWeek - 1)),
            "LAST_MONTH" => (month.AddMonths(-1), month.AddDays(-1)),
            "LAST_3_MONTHS" => (month.AddMonths(-3), month.AddDays(-1)),
            var other => throw new Fault("ReportError", "INVALID_DATE_RANGE_TYPE", "reportQuery.dateRangeType=" + other),
        };
    }

    /// <summary>A delivery row with the fields of its line item, order and ad unit.</summary>
    static JsonObject Row(JsonNode delivery)
    {
        var row = delivery.DeepClone().AsObject();
        var line = Data["lineItems"].AsArray().First(l => (string)l["LINE_ITEM_ID"] == (string)row["LINE_ITEM_ID"]);
        foreach (var from in new[] { line, Data["orders"].AsArray().First(o => (string)o["ORDER_ID"] == (string)line["ORDER_ID"]), Data["adUnits"].AsArray().First(a => (string)a["AD_UNIT_ID"] == (string)row["AD_UNIT_ID"]) })
            foreach (var f in from.AsObject())
                row[f.Key] ??= f.Value?.DeepClone();
        row["MONTH_AND_YEAR"] = ((string)row["DATE"])[..7];
        return row;
    }

    static string Report(Job job, string delimiter, bool totals)
    {
        var q = job.Query;
        var (from, to) = Dates(q);
        string[] Names(string element) => q.Elements(Ns + element).Select(e => e.Value).ToArray();
        var keys = Names("dimensions").Select(d => ("Dimension." + d, d)).Concat(Names("dimensionAttributes").Select(a => ("DimensionAttribute." + a, a)))
            .Concat(Names("customFieldIds").Select(id => ($"CF[{id}]_Value", "customFields." + id))).ToList();
        var columns = Names("columns");
        var where = Statement(q.Element(Ns + "statement"));
        var rows = Data["delivery"].AsArray().Where(d => (string)d["network"] == job.Network).Select(Row)
            .Where(row => DateOnly.Parse((string)row["DATE"], CultureInfo.InvariantCulture) is var day && day >= from && day <= to && Matches(where, f => row[f.ToUpperInvariant()]))
            .ToList();
        string Field(JsonObject row, string field) => field.StartsWith("customFields.") ? (string)row["customFields"]?[field[13..]] ?? "-" : row.ContainsKey(field) ? (string)row[field] ?? "-" : throw new Fault("ReportError", "DIMENSION_NOT_SUPPORTED", field);
        string Sums(IEnumerable<JsonObject> group) => string.Join(delimiter, columns.Select(c => c == "AD_SERVER_CTR"
            ? (group.Sum(g => (long)g["AD_SERVER_CLICKS"]) / (double)Math.Max(1, group.Sum(g => (long)g["AD_SERVER_IMPRESSIONS"]))).ToString("0.0000", CultureInfo.InvariantCulture)
            : group.Sum(g => g.ContainsKey(c) ? (long)g[c] : throw new Fault("ReportError", "COLUMNS_NOT_SUPPORTED_FOR_REQUESTED_DIMENSIONS", c)).ToString(CultureInfo.InvariantCulture)));
        var text = new StringBuilder(string.Join(delimiter, keys.Select(k => k.Item1).Concat(columns.Select(c => "Column." + c))) + "\n");
        foreach (var group in rows.GroupBy(row => string.Join(delimiter, keys.Select(k => Field(row, k.Item2)))).OrderBy(g => g.Key, StringComparer.Ordinal))
            text.Append(group.Key + (keys.Count > 0 ? delimiter : "") + Sums(group) + "\n");
        if (totals)
            text.Append("Total" + string.Concat(Enumerable.Repeat(delimiter, Math.Max(1, keys.Count))) + Sums(rows) + "\n");
        return text.ToString();
    }

    // ---- PQL ----

    static XElement Select(string network, string pql)
    {
        // A bare SELECT with a WHERE clause of AND-joined conditions is all this stub parses.
        // DFP's PQL also takes OR, IN, IS NULL and bind variables, and it caps LIMIT, which has no
        // cap here.
        var m = Regex.Match(pql, @"^\s*SELECT\s+(?<cols>.+?)\s+FROM\s+(?<table>\w+)(?:\s+WHERE\s+(?<where>.+?))?(?:\s+ORDER\s+BY\s+(?<order>\w+)(?:\s+(?<dir>ASC|DESC))?)?(?:\s+LIMIT\s+(?<limit>\d+)(?:\s+OFFSET\s+(?<offset>\d+))?)?\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (!m.Success)
            throw Unparsable(pql);
        var table = Data["pql"].AsObject().FirstOrDefault(t => t.Key.Equals(m.Groups["table"].Value, StringComparison.OrdinalIgnoreCase));
        if (table.Value == null)
            throw new Fault("PublisherQueryLanguageContextError", "UNEXECUTABLE", "selectStatement.query");
        var types = table.Value["columns"].AsObject();
        string Column(string name) => types.Select(c => c.Key).FirstOrDefault(c => c.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase))
            ?? throw new Fault("PublisherQueryLanguageContextError", "UNEXECUTABLE", "selectStatement.query: " + name.Trim());
        var cols = m.Groups["cols"].Value.Split(',').Select(Column).ToList();
        var timeZone = (string)Data["networks"].AsArray().First(n => (string)n["networkCode"] == network)["timeZone"];
        var where = Conditions(m.Groups["where"].Value);
        var rows = table.Value["rows"].AsArray().Where(row => row["network"] == null || (string)row["network"] == network)
            .Where(row => Matches(where, f => row[Column(f)]));
        if (m.Groups["order"].Success)
        {
            var order = Column(m.Groups["order"].Value);
            rows = m.Groups["dir"].Value.Equals("DESC", StringComparison.OrdinalIgnoreCase) ? rows.OrderByDescending(row => row[order], Comparer) : rows.OrderBy(row => row[order], Comparer);
        }
        var list = rows.Skip(m.Groups["offset"].Success ? int.Parse(m.Groups["offset"].Value) : 0).Take(m.Groups["limit"].Success ? int.Parse(m.Groups["limit"].Value) : int.MaxValue);
        return Element("rval", cols.Select(c => Element("columnTypes", Element("labelName", c)))
            .Concat(list.Select(row => Element("rows", cols.Select(c => Value((string)types[c], row[c], timeZone))))));
    }

    static XElement Value(string type, JsonNode value, string timeZone)
    {
        if (value == null)
            return Element("values", new XAttribute(Xsi + "type", "TextValue"));
        XElement Date(DateTime d) => Element("date", new[] { Element("year", d.Year), Element("month", d.Month), Element("day", d.Day) });
        object content = type switch
        {
            "Boolean" => value.ToString().ToLowerInvariant(),
            "Date" => Date(DateTime.Parse((string)value, CultureInfo.InvariantCulture)).Elements(),
            "DateTime" => DateTime.Parse((string)value, CultureInfo.InvariantCulture) is var t
                ? new[] { Date(t), Element("hour", t.Hour), Element("minute", t.Minute), Element("second", t.Second), Element("timeZoneID", timeZone) } : null,
            _ => value.ToString(),
        };
        return Element("values", new object[] { new XAttribute(Xsi + "type", type + "Value"), Element("value", content) });
    }

    static readonly Comparer<JsonNode> Comparer = Comparer<JsonNode>.Create((a, b) =>
        a?.GetValueKind() == System.Text.Json.JsonValueKind.Number && b?.GetValueKind() == System.Text.Json.JsonValueKind.Number
            ? ((double)a).CompareTo((double)b) : string.CompareOrdinal(a?.ToString(), b?.ToString()));

    /// <summary>The conditions of a Statement's query, "[WHERE ...]".</summary>
    static List<(string field, string op, string value)> Statement(XElement statement)
    {
        // Only "WHERE ..." is read and the statement's values are ignored here. A StatementBuilder
        // query such as "WHERE id = :id LIMIT 500 OFFSET 0" therefore fails as UNPARSABLE: the
        // tail after the value, or a :name bind variable, does not match Conditions. DFP accepts
        // both.
        var query = (string)statement?.Element(Ns + "query") ?? "";
        var m = Regex.Match(query, @"^\s*(?:WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        return m.Success ? Conditions(m.Groups[1].Value) : throw Unparsable(query);
    }

    static Fault Unparsable(string text) => new("PublisherQueryLanguageSyntaxError", "UNPARSABLE", "selectStatement.query: " + text);

    /// <summary>The conditions of a WHERE clause joined by AND: field, operator, value (a quoted text, a number, true or false).</summary>
    static List<(string field, string op, string value)> Conditions(string where) => string.IsNullOrWhiteSpace(where) ? new() :
        Regex.Split(where.Trim(), @"\s+AND\s+", RegexOptions.IgnoreCase).Select(c =>
            Regex.Match(c, @"^(\w+)\s*(=|!=|<=|>=|<|>|\s+LIKE\s+)\s*('(?:[^']|'')*'|-?\d+(?:\.\d+)?|true|false)$", RegexOptions.IgnoreCase) is { Success: true } m
                ? (m.Groups[1].Value, m.Groups[2].Value.Trim().ToUpperInvariant(), m.Groups[3].Value.StartsWith('\'') ? m.Groups[3].Value[1..^1].Replace("''", "'") : m.Groups[3].Value)
                : throw Unparsable(c)).ToList();

    static bool Matches(List<(string field, string op, string value)> where, Func<string, JsonNode> field) => where.All(c =>
    {
        var value = field(c.field);
        var compare = value?.GetValueKind() == System.Text.Json.JsonValueKind.Number && double.TryParse(c.value, CultureInfo.InvariantCulture, out var n)
            ? ((double)value).CompareTo(n) : string.Compare(value?.ToString(), c.value, StringComparison.OrdinalIgnoreCase);
        return c.op switch
        {
            "=" => compare == 0, "!=" => compare != 0, "<" => compare < 0, ">" => compare > 0, "<=" => compare <= 0, ">=" => compare >= 0,
            _ => Regex.IsMatch(value?.ToString() ?? "", "^" + Regex.Escape(c.value).Replace("%", ".*") + "$", RegexOptions.IgnoreCase),
        };
    });
}
