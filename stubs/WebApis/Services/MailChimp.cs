// Stand-in for the MailChimp API 3.0 and the list export API 1.0 that MailChimpConnectorV2 calls,
// on the data-centre hosts of the accounts in data/mailchimp.json (<dc>.api.mailchimp.com, the dc
// being the suffix of the account's API key). API 3.0 takes "Authorization: apikey <key>", the
// export takes ?apikey=; a key of another data centre or none is refused with MailChimp's JSON
// error. Lists, members, segments and growth come from the data file; campaign reports, click
// details, time series and email activity are computed from each campaign's opens and clicks.
// Pages follow count and offset; total_items tells the whole. Everything here is read with GET; a POST
// without a body (it would create a record) is refused as invalid, other verbs as not allowed.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WebApis.Services;

static class MailChimp
{
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "mailchimp.json")));
    public static readonly string[] Hosts = Data["accounts"].AsArray().Select(a => DataCentre((string)a["apikey"]) + ".api.mailchimp.com").Distinct().ToArray();

    static string DataCentre(string key) => key.Split('-').Last();
    static IEnumerable<JsonNode> All(string name) => Data[name].AsArray();
    static IEnumerable<JsonNode> Members(string listId) => All("members").Where(m => (string)m["list_id"] == listId);

    public static Reply Handle(Req r)
    {
        var auth = r.Header("Authorization");
        // Only the "apikey <key>" form of the Authorization header is read. MailChimp also accepts
        // HTTP Basic auth with the key as the password, but this stub refuses that with a 401.
        var key = r.Path.StartsWith("/export/") ? r.Query["apikey"] : auth?.StartsWith("apikey ") == true ? auth[7..] : null;
        var account = All("accounts").FirstOrDefault(a => (string)a["apikey"] == key);
        if (account == null || r.Url.Host != DataCentre(key) + ".api.mailchimp.com")
            return Error(401, "API Key Invalid", "Your API key may be invalid, or you've attempted to access the wrong datacenter.");
        if (r.Method != "GET")
            return r.Method == "POST" && string.IsNullOrEmpty(r.Body) ? Error(400, "Invalid Resource", "The resource submitted could not be validated.")
                : Error(405, "Method Not Allowed", "The requested method and resource are not compatible. See the Allow header for this resource's available methods.");
        var path = r.Path.TrimEnd('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        return path switch
        {
            ["export", "1.0", "list"] => Export(r.Query["id"]),
            ["3.0"] => Reply.Json(new
            {
                account_id = (string)account["account_id"], account_name = (string)account["account_name"], login_name = (string)account["login_name"],
                dc = DataCentre(key), api_endpoint = $"https://{r.Url.Host}", total_subscribers = (int)account["total_subscribers"],
            }),
            ["3.0", "lists"] => Page(r, "lists", All("lists").Select(List)),
            ["3.0", "lists", var id, "growth-history"] when Find("lists", id) is JsonNode l => Page(r, "history", l["growth"].AsArray().Select(g => g.DeepClone()), ("list_id", id)),
            ["3.0", "lists", var id, "segments"] when Find("lists", id) is JsonNode l => Page(r, "segments",
                l["segments"].AsArray().Select(g => { var c = g.DeepClone(); c["list_id"] = id; return c; }), ("list_id", id)),
            ["3.0", "lists", var id, "members", var hash] when Members(id).FirstOrDefault(m => Hash((string)m["email_address"]) == hash.ToLowerInvariant()) is JsonNode m => Reply.Json(Member(m)),
            ["3.0", "campaigns"] => Page(r, "campaigns", All("campaigns").Select(Campaign)),
            ["3.0", "reports", var id] when Find("campaigns", id) is JsonNode c => Reply.Json(Report(c)),
            ["3.0", "reports", var id, "click-details"] when Find("campaigns", id) is JsonNode c => Page(r, "urls_clicked", c["links"].AsArray().Select(l => (JsonNode)new JsonObject
            {
                ["url"] = (string)l["url"], ["total_clicks"] = Clicks(l).Count(), ["unique_clicks"] = Clicks(l).Select(x => x.email).Distinct().Count(),
                ["last_click"] = Clicks(l).Select(x => x.time).DefaultIfEmpty("").Max(),
            }), ("id", id), ("campaign_id", id)),
            ["3.0", "reports", var id, "email-activity"] when Find("campaigns", id) is JsonNode c => Page(r, "emails", Members((string)c["list_id"]).Select(m => (JsonNode)new JsonObject
            {
                ["campaign_id"] = id, ["list_id"] = (string)c["list_id"], ["email_address"] = (string)m["email_address"], ["email_id"] = Hash((string)m["email_address"]),
                ["activity"] = new JsonArray(Opens(c).Where(o => o.email == (string)m["email_address"]).Select(o => (JsonNode)new JsonObject { ["action"] = "open", ["timestamp"] = o.time })
                    .Concat(c["links"].AsArray().SelectMany(l => Clicks(l).Where(x => x.email == (string)m["email_address"])
                        .Select(x => (JsonNode)new JsonObject { ["action"] = "click", ["type"] = "url", ["url"] = (string)l["url"], ["timestamp"] = x.time })))
                    .OrderBy(a => (string)a["timestamp"]).ToArray()),
            }), ("campaign_id", id)),
            _ => Error(404, "Resource Not Found", "The requested resource could not be found."),
        };
    }

    static JsonNode Find(string name, string id) => All(name).FirstOrDefault(x => (string)x["id"] == id);

    /// <summary>The MD5 of the lower-cased email, as MailChimp names a member.</summary>
    static string Hash(string email) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant())));

    /// <summary>
    /// The error body carries type, title, status and detail but no instance field, which
    /// MailChimp's own error objects include.
    /// </summary>
    static Reply Error(int status, string title, string detail) =>
        new(status, "application/problem+json; charset=utf-8", JsonSerializer.Serialize(new { type = "https://developer.mailchimp.com/documentation/mailchimp/guides/error-glossary/", title, status, detail }));

    /// <summary>One page (count, offset) of the items under name, with total_items and the other fields given.</summary>
    static Reply Page(Req r, string name, IEnumerable<JsonNode> items, params (string key, string value)[] fields)
    {
        var all = items.ToArray();
        // count has no upper bound here, and the fields and exclude_fields parameters are ignored.
        // MailChimp caps count at 1000 and trims its answer to the fields asked for.
        int count = int.TryParse(r.Query["count"], out var c) ? c : 10, offset = int.TryParse(r.Query["offset"], out var o) ? o : 0;
        // No answer here carries the _links arrays that MailChimp adds to its responses.
        var page = new JsonObject { [name] = new JsonArray(all.Skip(offset).Take(count).ToArray()), ["total_items"] = all.Length };
        foreach (var (key, value) in fields) page[key] = value;
        return Reply.Json(page);
    }

    static JsonNode List(JsonNode l)
    {
        var list = l.DeepClone().AsObject();
        list.Remove("growth");
        list.Remove("segments");
        list["subscribe_url_short"] = $"http://eepurl.com/{l["id"]}";
        list["subscribe_url_long"] = $"https://gardenclub.us7.list-manage.com/subscribe?id={l["id"]}";
        return list;
    }

    static JsonNode Member(JsonNode m) => new JsonObject
    {
        ["id"] = Hash((string)m["email_address"]), ["email_address"] = (string)m["email_address"], ["status"] = (string)m["status"], ["vip"] = (bool)m["vip"],
        ["timestamp"] = (string)m["timestamp"], ["email_client"] = (string)m["email_client"], ["unsubscribe_reason"] = (string)m["unsubscribe_reason"],
        ["list_id"] = (string)m["list_id"], ["merge_fields"] = new JsonObject { ["FNAME"] = (string)m["FNAME"], ["LNAME"] = (string)m["LNAME"] },
    };

    /// <summary>A campaign as listed; one not sent has no send_time.</summary>
    static JsonNode Campaign(JsonNode c)
    {
        var campaign = new JsonObject
        {
            ["id"] = (string)c["id"], ["type"] = (string)c["type"], ["create_time"] = (string)c["create_time"] ?? (string)c["send_time"],
            ["archive_url"] = $"http://eepurl.com/{c["id"]}", ["long_archive_url"] = $"https://us7.campaign-archive.com/?id={c["id"]}", ["status"] = (string)c["status"],
            ["emails_sent"] = c["send_time"] == null ? 0 : Members((string)c["list_id"]).Count(), ["send_time"] = (string)c["send_time"],
            ["content_type"] = "template", ["needs_block_refresh"] = false, ["has_logo_merge_tag"] = false,
            ["recipients"] = new JsonObject
            {
                ["list_id"] = (string)c["list_id"], ["list_is_active"] = true, ["list_name"] = (string)Find("lists", (string)c["list_id"])["name"],
                ["segment_text"] = "", ["recipient_count"] = Members((string)c["list_id"]).Count(),
            },
            ["settings"] = new JsonObject { ["subject_line"] = (string)c["subject"], ["preview_text"] = "", ["title"] = (string)c["title"], ["from_name"] = "Garden Club", ["reply_to"] = "club@garden.example" },
        };
        if (c["send_time"] == null) campaign.Remove("send_time");
        return campaign;
    }

    static IEnumerable<(string email, string time)> Opens(JsonNode c) =>
        c["opens"].AsObject().SelectMany(kv => kv.Value.AsArray().Select(t => (kv.Key, (string)t)));

    static IEnumerable<(string email, string time)> Clicks(JsonNode link) =>
        link["clicks"].AsArray().Select(x => ((string)x[0], (string)x[1]));

    /// <summary>The campaign's report, counted from its opens and clicks; rates are fractions of the emails sent.</summary>
    static JsonNode Report(JsonNode c)
    {
        var sent = c["send_time"] == null ? 0 : Members((string)c["list_id"]).Count();
        var opens = Opens(c).ToArray();
        var clicks = c["links"].AsArray().SelectMany(Clicks).ToArray();
        double Rate(int n) => sent == 0 ? 0 : Math.Round((double)n / sent, 4);
        return new JsonObject
        {
            ["id"] = (string)c["id"], ["campaign_title"] = (string)c["title"], ["type"] = (string)c["type"], ["list_id"] = (string)c["list_id"],
            ["emails_sent"] = sent, ["abuse_reports"] = 0, ["unsubscribed"] = Members((string)c["list_id"]).Count(m => (string)m["status"] == "unsubscribed"),
            ["send_time"] = (string)c["send_time"],
            ["bounces"] = new JsonObject { ["hard_bounces"] = 0, ["soft_bounces"] = 0, ["syntax_errors"] = 0 },
            ["forwards"] = new JsonObject { ["forwards_count"] = 0, ["forwards_opens"] = 0 },
            ["opens"] = opens.Length, ["unique_opens"] = opens.Select(o => o.email).Distinct().Count(), ["open_rate"] = Rate(opens.Select(o => o.email).Distinct().Count()),
            ["last_open"] = opens.Select(o => o.time).DefaultIfEmpty("").Max(),
            ["clicks"] = clicks.Length, ["unique_clicks"] = c["links"].AsArray().Sum(l => Clicks(l).Select(x => x.email).Distinct().Count()), ["click_rate"] = Rate(clicks.Select(x => x.email).Distinct().Count()),
            ["last_click"] = clicks.Select(x => x.time).DefaultIfEmpty("").Max(), ["unique_subscriber_clicks"] = clicks.Select(x => x.email).Distinct().Count(),
            ["timeseries"] = new JsonArray(opens.Select(o => o.time).Concat(clicks.Select(x => x.time)).Select(t => t[..10]).Distinct().Order().Select(day => (JsonNode)new JsonObject
            {
                ["timestamp"] = day + "T00:00:00+00:00", ["emails_sent"] = ((string)c["send_time"])?.StartsWith(day) == true ? sent : 0,
                ["unique_opens"] = opens.Where(o => o.time.StartsWith(day)).Select(o => o.email).Distinct().Count(),
                ["recipients_clicks"] = clicks.Where(x => x.time.StartsWith(day)).Select(x => x.email).Distinct().Count(),
            }).ToArray()),
        };
    }

    /// <summary>The export API's answer: a JSON array of column names, then one array per member, one a line.</summary>
    static Reply Export(string listId)
    {
        if (Find("lists", listId) == null)
            return Reply.Json(new { error = "Invalid MailChimp List ID: " + listId, code = 200 });
        var lines = new[] { JsonSerializer.Serialize(new[] { "Email Address", "First Name", "Last Name", "MEMBER_RATING", "CONFIRM_TIME", "LAST_CHANGED" }) }
            .Concat(Members(listId).Where(m => (string)m["status"] == "subscribed").Select(m => JsonSerializer.Serialize(new[]
            {
                (string)m["email_address"], (string)m["FNAME"], (string)m["LNAME"], (bool)m["vip"] ? "5" : "2",
                ((string)m["timestamp"])[..19].Replace('T', ' '), ((string)m["timestamp"])[..19].Replace('T', ' '),
            })));
        return new Reply(200, "text/plain; charset=utf-8", string.Join("\n", lines) + "\n");
    }
}
