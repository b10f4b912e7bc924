// Stand-in for the AdWords API v201710 as GoogleAdWordsConnector calls it on adwords.google.com:
// the SOAP services ManagedCustomerService.get (the manager named by clientCustomerId and the accounts
// under it, with the selector's fields), CustomerService.getCustomers (the accounts the user reaches
// directly) and ReportDefinitionService.getReportFields (a report type's fields), and the report
// download (POST reportdownload/v201710 with __rdquery, an AWQL query, or __rdxml, an XML report
// definition): an XML report of the customer's daily campaign stats in the asked date range and
// predicates, grouped by the selected attributes and segments with the metrics summed. A request
// needs an access token from GoogleOAuth, the developer token of data/google-adwords.json and, for
// the report, a customer of it. Report fields are listed in the data as [fieldName, display name,
// XML attribute, type, behaviour, source], the source naming the value of a stat row or of its
// campaign or customer.
using System.Globalization;
using System.Security;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace WebApis.Services;

static class GoogleAdWords
{
    public static readonly string[] Hosts = { "adwords.google.com" };
    const string Api = "https://adwords.google.com/api/adwords/";
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "google-adwords.json")));

    public static Reply Handle(Req r)
    {
        var soap = r.Path.StartsWith("/api/adwords/reportdownload/") ? null : XDocument.Parse(r.Body);
        string Value(string name) => soap != null ? soap.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value : r.Header(name);
        var refused = GoogleOAuth.Check(r) != null ? "AuthenticationError.OAUTH_TOKEN_INVALID"
            : Value("developerToken") != (string)Data["developerToken"] ? "QuotaCheckError.INVALID_TOKEN_HEADER" : null;
        var customer = Customers().FirstOrDefault(c => Text(c["customerId"]) == Value("clientCustomerId")?.Replace("-", ""));
        // The report download ignores __fmt and headers such as skipReportHeader and always
        // answers in XML; the real download requires __fmt and honours those headers.
        if (soap == null)
            return refused != null ? ReportError(401, refused, "<null>")
                : customer == null ? ReportError(400, "AuthenticationError.CUSTOMER_NOT_FOUND", "<null>") : Report(r.Param("__rdquery"), r.Param("__rdxml"), customer);
        if (refused != null)
            return Fault(refused);
        var ns = r.Path.Contains("/mcm/") ? "mcm" : "cm";
        var op = soap.Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
        // getReportFields marks every field as selectable, filterable and not beta, where the real
        // service gives each field its own values.
        var rval = (r.Path.Split('/').Last(), op.Name.LocalName) switch
        {
            ("ManagedCustomerService", "get") when customer != null => ManagedCustomers(customer, op),
            ("ManagedCustomerService", "get") => null,
            ("CustomerService", "getCustomers") => Customers().Where(c => (bool?)c["accessible"] == true).Select(c => new XElement("rval",
                Fields(c, ("customerId", "customerId"), ("currencyCode", "currencyCode"), ("dateTimeZone", "dateTimeZone"), ("descriptiveName", "name"),
                    ("canManageClients", "canManageClients"), ("testAccount", "testAccount")))).ToArray(),
            ("ReportDefinitionService", "getReportFields") when Data["reports"][op.Elements().First().Value] is JsonArray fields => fields.Select(f => new XElement("rval",
                new XElement("fieldName", f[0]), new XElement("displayFieldName", f[1]), new XElement("xmlAttributeName", f[2]), new XElement("fieldType", f[3]),
                new XElement("fieldBehavior", f[4]), new XElement("canSelect", "true"), new XElement("canFilter", "true"), new XElement("isBeta", "false"),
                new XElement("isZeroRowCompatible", (string)f[4] != "METRIC" ? "true" : "false"))).ToArray(),
            ("ReportDefinitionService", "getReportFields") => null,
            _ => Array.Empty<XElement>(),
        };
        if (rval == null)
            return Fault(customer == null ? "AuthenticationError.CUSTOMER_NOT_FOUND" : "ReportDefinitionError.INVALID_REPORT_DEFINITION_TYPE");
        XNamespace x = Api + ns + "/v201710";
        var body = new XElement(x + (op.Name.LocalName + "Response"), rval);
        foreach (var e in body.Descendants())
            e.Name = x + e.Name.LocalName;
        return Soap(200, body);
    }

    static IEnumerable<JsonNode> Customers() => Data["customers"].AsArray();

    /// <summary>The manager and the accounts under it, each with the fields the selector names.</summary>
    static XElement[] ManagedCustomers(JsonNode manager, XElement get)
    {
        // Only the selector's fields are read; its paging and predicates are ignored, and the page
        // holds entries alone, without the links and totalNumEntries of the real
        // ManagedCustomerPage.
        var fields = get.Descendants().Where(e => e.Name.LocalName == "fields").Select(e => e.Value).ToList();
        var all = new List<JsonNode> { manager };
        for (var i = 0; i < all.Count; i++)
            all.AddRange(Customers().Where(c => Text(c["manager"]) == Text(all[i]["customerId"])));
        return new[] { new XElement("rval", all.Select(c => new XElement("entries",
            new[] { "Name", "CustomerId", "CanManageClients", "CurrencyCode", "DateTimeZone", "TestAccount" }.Where(fields.Contains)
                .Select(f => new XElement(char.ToLowerInvariant(f[0]) + f[1..], Text(c[f == "Name" ? "name" : char.ToLowerInvariant(f[0]) + f[1..]]))),
            fields.Contains("AccountLabels") ? c["labels"].AsArray().Select(l => new XElement("accountLabels", new XElement("name", (string)l))) : null))) };
    }

    static IEnumerable<XElement> Fields(JsonNode c, params (string element, string key)[] fields) =>
        fields.Select(f => new XElement(f.element, Text(c[f.key])));

    static string Text(JsonNode v) => v is JsonValue jv && jv.TryGetValue<bool>(out var b) ? (b ? "true" : "false") : v?.ToString();

    static Reply Soap(int status, XElement body)
    {
        XNamespace env = "http://schemas.xmlsoap.org/soap/envelope/";
        return new Reply(status, "text/xml; charset=UTF-8", new XDeclaration("1.0", "UTF-8", null) + Environment.NewLine +
            new XElement(env + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", env), new XElement(env + "Body", body)));
    }

    /// <summary>AdWords' SOAP fault, its error string in the fault string.</summary>
    static Reply Fault(string error)
    {
        return Soap(500, new XElement(XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/") + "Fault",
            new XElement("faultcode", "soap:Server"), new XElement("faultstring", $"[{error} @ ; trigger:'<null>']")));
    }

    /// <summary>The report download's error: reportDownloadError/ApiError with its type, trigger and fieldPath.</summary>
    static Reply ReportError(int status, string type, string trigger) => new(status, "text/xml; charset=UTF-8",
        "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + new XElement("reportDownloadError",
            new XElement("ApiError", new XElement("type", type), new XElement("trigger", trigger), new XElement("fieldPath", ""))));

    class Query
    {
        public string Name, Type, From = "00000000", To = "99999999";
        public List<string> Fields = new();
        public List<(string field, string op, string[] values)> Where = new();
    }

    static Reply Report(string awql, string xml, JsonNode customer)
    {
        var q = new Query();
        if (awql != null)
        {
            // DURING takes only a pair of yyyyMMdd dates here; AWQL also accepts named ranges such
            // as LAST_7_DAYS, which fail to parse in this stub.
            var m = Regex.Match(awql, @"^\s*SELECT\s+(?<f>.+?)\s+FROM\s+(?<t>\w+)(?:\s+WHERE\s+(?<w>.+?))?(?:\s+DURING\s+(?<d>\d{8})\s*,\s*(?<e>\d{8}))?\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
                return ReportError(400, "QueryError.PARSING_FAILED", awql);
            (q.Type, q.Fields) = (m.Groups["t"].Value, m.Groups["f"].Value.Split(',').Select(f => f.Trim()).ToList());
            if (m.Groups["d"].Success)
                (q.From, q.To) = (m.Groups["d"].Value, m.Groups["e"].Value);
            foreach (var c in m.Groups["w"].Success ? Regex.Split(m.Groups["w"].Value, @"\s+AND\s+", RegexOptions.IgnoreCase) : Array.Empty<string>())
            {
                // Only comparison operators and IN are understood; AWQL's CONTAINS, STARTS_WITH,
                // NOT_IN and the like fail to parse here.
                var cm = Regex.Match(c, @"^\s*(\w+)\s*(>=|<=|!=|=|>|<|\bIN\b)\s*(.+?)\s*$", RegexOptions.IgnoreCase);
                if (!cm.Success)
                    return ReportError(400, "QueryError.PARSING_FAILED", c.Trim());
                q.Where.Add((cm.Groups[1].Value, cm.Groups[2].Value.ToUpperInvariant(), cm.Groups[3].Value.Trim('[', ']').Split(',').Select(v => v.Trim().Trim('\'', '"')).ToArray()));
            }
        }
        else
        {
            var def = XElement.Parse(xml ?? "<reportDefinition/>");
            string Get(string name) => def.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
            (q.Name, q.Type) = (Get("reportName"), Get("reportType"));
            q.Fields = def.Descendants().Where(e => e.Name.LocalName == "fields").Select(e => e.Value.Trim()).ToList();
            if (Get("min") != null)
                (q.From, q.To) = (Get("min"), Get("max"));
            // Operators other than these five, such as GREATER_THAN_EQUALS or NOT_IN, map to "?",
            // and the predicate then matches no row.
            var ops = new Dictionary<string, string> { ["EQUALS"] = "=", ["NOT_EQUALS"] = "!=", ["GREATER_THAN"] = ">", ["LESS_THAN"] = "<", ["IN"] = "IN" };
            foreach (var p in def.Descendants().Where(e => e.Name.LocalName == "predicates"))
                q.Where.Add((p.Elements().First(e => e.Name.LocalName == "field").Value, ops.GetValueOrDefault(p.Elements().First(e => e.Name.LocalName == "operator").Value, "?"),
                    p.Elements().Where(e => e.Name.LocalName == "values").Select(e => e.Value).ToArray()));
        }
        if (q.Type == null || Data["reports"][q.Type] is not JsonArray defs)
            return ReportError(400, "ReportDefinitionError.INVALID_REPORT_DEFINITION_TYPE", q.Type ?? "<null>");
        var unknown = q.Fields.Concat(q.Where.Select(w => w.field)).FirstOrDefault(f => defs.All(d => (string)d[0] != f));
        if (unknown != null || q.Fields.Count == 0)
            return ReportError(400, "ReportDefinitionError.INVALID_FIELD_NAME_FOR_REPORT", unknown ?? "<null>");
        JsonNode Def(string field) => defs.First(d => (string)d[0] == field);

        // One row a stat of the customer's campaigns in the date range that meets the predicates.
        var rows = Data["stats"].AsArray().Select(s => (stat: s, campaign: Data["campaigns"].AsArray().First(c => (int)c["id"] == (int)s["campaignId"])))
            .Where(x => Text(x.campaign["customerId"]) == Text(customer["customerId"]) && string.CompareOrdinal(((string)x.stat["date"]).Replace("-", ""), q.From) >= 0
                        && string.CompareOrdinal(((string)x.stat["date"]).Replace("-", ""), q.To) <= 0)
            .Select(x => q.Fields.Concat(q.Where.Select(w => w.field)).Distinct().ToDictionary(f => f, f =>
            {
                var source = ((string)Def(f)[5]).Split('.');
                return Text((source[0] == "stat" ? x.stat : source[0] == "campaign" ? x.campaign : customer)[source[1]]);
            }))
            .Where(v => q.Where.All(w => Meets(v[w.field], w.op, w.values))).ToList();
        var keys = q.Fields.Where(f => (string)Def(f)[4] != "METRIC").ToList();
        var groups = rows.GroupBy(v => string.Join("\u0001", keys.Select(k => v[k])));

        var sb = new StringBuilder("<?xml version='1.0' encoding='UTF-8' standalone='yes'?>\n<report>\n");
        sb.Append($"<report-name name={Attr(q.Name ?? q.Type)}/>\n");
        string Day(string d) => DateTime.ParseExact(d, "yyyyMMdd", CultureInfo.InvariantCulture).ToString("MMM d, yyyy", CultureInfo.InvariantCulture);
        sb.Append($"<date-range date={Attr(q.From == "00000000" ? "ALL_TIME" : Day(q.From) + "-" + Day(q.To))}/>\n<table>\n<columns>\n");
        foreach (var f in q.Fields)
            sb.Append($"<column name={Attr((string)Def(f)[2])} display={Attr((string)Def(f)[1])}/>\n");
        sb.Append("</columns>\n");
        foreach (var g in groups)
        {
            sb.Append("<row");
            foreach (var f in q.Fields)
                sb.Append($" {(string)Def(f)[2]}={Attr(keys.Contains(f) ? g.First()[f] : g.Sum(v => long.Parse(v[f])).ToString())}");
            sb.Append("/>\n");
        }
        return new Reply(200, "text/xml; charset=UTF-8", sb.Append("</table>\n</report>\n").ToString());
    }

    static string Attr(string value) => "'" + SecurityElement.Escape(value) + "'";

    static bool Meets(string value, string op, string[] values)
    {
        var numeric = decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var n) & decimal.TryParse(values[0], NumberStyles.Number, CultureInfo.InvariantCulture, out var v);
        var cmp = numeric ? n.CompareTo(v) : string.CompareOrdinal(value, values[0]);
        return op switch
        {
            "=" => cmp == 0, "!=" => cmp != 0, ">" => cmp > 0, "<" => cmp < 0, ">=" => cmp >= 0, "<=" => cmp <= 0,
            "IN" => values.Contains(value), _ => false,
        };
    }
}
