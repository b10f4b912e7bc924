// Stand-in for the SurveyMonkey API v3 that SurveyMonkeyConnector calls on api.surveymonkey.net:
// the code-for-token exchange of SurveyMonkeyOAuth2 (POST /oauth/token, checking the client of
// data/surveymonkey.json) and, under /v3, users/me, surveys, surveys/{id}/details,
// surveys/{id}/collectors, collectors/{id}/responses/bulk and surveys/{id}/responses/bulk. Lists come
// in pages of per_page (2 by default) with links.next; counts are computed from the data. A token
// (query access_token or a Bearer header) is derived from the code it was issued for and checked on
// every /v3 call.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

/// <summary>
/// Handle checks a self-signed token, reduces the path to a pattern with the second segment as {id}
/// (except under users), and builds each reply from data/surveymonkey.json through Summary,
/// Details, Collector and Response, all paged by Page.
/// </summary>
static class SurveyMonkey
{
    public static readonly string[] Hosts = { "api.surveymonkey.net" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "surveymonkey.json")));
    static IEnumerable<JsonNode> Surveys => Data["surveys"].AsArray();

    public static Reply Handle(Req r)
    {
        if (r.Path == "/oauth/token")
            return Token(r);
        var token = r.Param("access_token") ?? Regex.Replace(r.Header("Authorization") ?? "", "^Bearer ", "");
        var dot = token.LastIndexOf('.');
        if (dot < 0 || token != Sign(token[..dot]))
            return Error(401, 1011, "The authorization token provided was invalid.");
        var parts = r.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var survey = parts.Length > 2 && parts[1] == "surveys" ? Surveys.FirstOrDefault(s => (string)s["id"] == parts[2]) : null;
        var collector = parts.Length > 2 && parts[1] == "collectors"
            ? Surveys.SelectMany(s => s["collectors"].AsArray().Select(c => (s, c))).FirstOrDefault(x => (string)x.c["id"] == parts[2]) : default;
        return string.Join("/", parts.Skip(1).Select((p, i) => i == 1 && parts[1] != "users" ? "{id}" : p)) switch
        {
            "users/me" => Reply.Json(Data["user"]),
            "surveys" => Page(r, Surveys.Select(Summary)),
            "surveys/{id}/details" when survey != null => Reply.Json(Details(survey)),
            "surveys/{id}/collectors" when survey != null => Page(r, survey["collectors"].AsArray().Select(c => Collector(survey, c))),
            "surveys/{id}/responses/bulk" when survey != null => Page(r, survey["responses"].AsArray().Select(x => Response(survey, x))),
            "collectors/{id}/responses/bulk" when collector.c != null =>
                Page(r, collector.s["responses"].AsArray().Where(x => (string)x["collector_id"] == parts[2]).Select(x => Response(collector.s, x))),
            _ => Error(404, 1020, "Resource not found"),
        };
    }

    static Reply Token(Req r)
    {
        if (r.Param("client_id") != (string)Data["client"]["id"] || r.Param("client_secret") != (string)Data["client"]["secret"] || string.IsNullOrEmpty(r.Param("code")))
            return Reply.Json(new { error = "invalid_request", error_description = "Invalid client or code" }, 400);
        return Reply.Json(new { access_token = Sign(Convert.ToHexStringLower(Encoding.UTF8.GetBytes(r.Param("code")))), token_type = "bearer" });
    }

    static string Sign(string text) => text + "." + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("webapis-surveymonkey:" + text)))[..16];

    static string Href(string path) => "https://api.surveymonkey.net/v3/" + path;

    static JsonObject Summary(JsonNode s) => new()
    {
        ["id"] = (string)s["id"], ["title"] = (string)s["title"], ["nickname"] = (string)s["nickname"], ["language"] = (string)s["language"],
        ["date_created"] = (string)s["date_created"], ["date_modified"] = (string)s["date_modified"],
        ["question_count"] = s["questions"].AsArray().Count, ["response_count"] = s["responses"].AsArray().Count,
        ["preview"] = "https://www.surveymonkey.com/r/Preview/?sm=" + s["id"], ["analyze_url"] = "https://www.surveymonkey.com/analyze/" + s["id"],
        ["href"] = Href("surveys/" + s["id"]),
    };

    /// <summary>The survey with its one page of questions, each with headings and answers (choices, rows) as v3 gives them.</summary>
    static JsonObject Details(JsonNode s)
    {
        var d = Summary(s);
        d["pages"] = new JsonArray(new JsonObject
        {
            ["id"] = "p1",
            ["questions"] = new JsonArray(s["questions"].AsArray().Select(q => (JsonNode)new JsonObject
            {
                ["id"] = (string)q["id"], ["family"] = (string)q["family"],
                ["headings"] = new JsonArray(new JsonObject { ["heading"] = (string)q["heading"] }),
                ["answers"] = new JsonObject { ["choices"] = q["choices"]?.DeepClone() ?? new JsonArray(), ["rows"] = q["rows"]?.DeepClone() ?? new JsonArray() },
            }).ToArray()),
        });
        return d;
    }

    static JsonObject Collector(JsonNode s, JsonNode c)
    {
        var o = c.DeepClone().AsObject();
        o["response_count"] = s["responses"].AsArray().Count(x => (string)x["collector_id"] == (string)c["id"]);
        o["url"] = "https://www.surveymonkey.com/r/" + c["id"];
        o["href"] = Href("collectors/" + c["id"]);
        return o;
    }

    static JsonObject Response(JsonNode s, JsonNode x) => new()
    {
        ["id"] = (string)x["id"], ["survey_id"] = (string)s["id"], ["collector_id"] = (string)x["collector_id"], ["recipient_id"] = "",
        ["collection_mode"] = "default", ["response_status"] = "completed", ["ip_address"] = "192.0.2." + ((int.Parse((string)x["id"]) % 250) + 1),
        ["total_time"] = (int)x["total_time"], ["date_created"] = (string)x["date_created"], ["date_modified"] = (string)x["date_created"],
        ["analyze_url"] = "https://www.surveymonkey.com/analyze/browse/" + s["id"] + "?respondent_id=" + x["id"],
        ["edit_url"] = "https://www.surveymonkey.com/r/?sm=" + x["id"],
        ["pages"] = new JsonArray(new JsonObject
        {
            ["id"] = "p1",
            ["questions"] = new JsonArray(x["answers"].AsObject().Select(a => (JsonNode)new JsonObject { ["id"] = a.Key, ["answers"] = a.Value.DeepClone() }).ToArray()),
        }),
    };

    /// <summary>One page (page, per_page) of items, with links.next while more remain.</summary>
    static Reply Page(Req r, IEnumerable<JsonObject> items)
    {
        var all = items.ToList();
        // per_page defaults to 2 and has no upper limit here, where SurveyMonkey defaults to 50
        // and caps it.
        int page = int.TryParse(r.Param("page"), out var p) && p > 0 ? p : 1, perPage = int.TryParse(r.Param("per_page"), out var n) && n > 0 ? n : 2;
        var links = new JsonObject { ["self"] = $"{Href(r.Path[4..])}?page={page}&per_page={perPage}" };
        if (page * perPage < all.Count)
            links["next"] = $"{Href(r.Path[4..])}?page={page + 1}&per_page={perPage}";
        return Reply.Json(new JsonObject
        {
            ["data"] = new JsonArray(all.Skip((page - 1) * perPage).Take(perPage).ToArray()),
            ["per_page"] = perPage, ["page"] = page, ["total"] = all.Count, ["links"] = links,
        });
    }

    static Reply Error(int status, int id, string message) => Reply.Json(new { error = new { id, name = "Error", docs = "https://developer.surveymonkey.com/api/v3/#error-codes", message, http_status_code = status } }, status);
}
