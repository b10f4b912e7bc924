// Stand-in for the Strava v3 endpoints that StravaConnector calls on www.strava.com: the code-
// for-token exchange of StravaOAuth2 (POST /oauth/token) and, with the token as a Bearer header (or
// access_token), /api/v3/athlete, athletes/:id (and /stats, /friends, /followers, /koms, /routes),
// athlete/activities, activities/following, gear/:id, routes/:id and segments/:id/leaderboard
// (gender, date_range). Lists are paged by page and per_page (at most 200). Everything is computed
// from data/strava.json: counts and totals from the activities (an activity with repeatDaily stands
// for that many, one a day going back), KOMs and leaderboards from the activities' segment efforts
// (segment id, elapsed seconds), relations from who follows whom; "now" is the day stats end on.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApis.Services;

/// <summary>
/// Handle checks a self-signed token and sends each path to helpers that rebuild Strava-shaped JSON
/// from data/strava.json on every call; the token carries its own MAC and no expiry, so a token
/// issued here never stops working, while Strava's access tokens expire.
/// </summary>
static class Strava
{
    public static readonly string[] Hosts = { "www.strava.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "strava.json")));
    static readonly DateTime Now = DateTime.Parse((string)Data["now"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
    static readonly long Me = (long)Data["me"];
    static readonly List<JsonNode> Activities = Data["activities"].AsArray().SelectMany(a => Enumerable.Range(0, (int?)a["repeatDaily"] ?? 1).Select(k =>
    {
        var x = a.DeepClone();
        x["id"] = (long)a["id"] + k;
        x["start_date"] = Date(Start(a).AddDays(-k));
        return x;
    })).OrderByDescending(Start).ToList();

    public static Reply Handle(Req r)
    {
        // Any non-empty client_id and client_secret are accepted here, where Strava checks them
        // against a registered app, and the token reply has no refresh_token or expires_at, both
        // of which Strava's token exchange returns.
        if (r.Path == "/oauth/token")
            return string.IsNullOrEmpty(r.Param("client_id")) || string.IsNullOrEmpty(r.Param("client_secret")) || string.IsNullOrEmpty(r.Param("code"))
                ? Error(400, "Bad Request", "Application", "code")
                : Reply.Json(new JsonObject { ["access_token"] = Sign(Convert.ToHexStringLower(Encoding.UTF8.GetBytes(r.Param("code")))), ["token_type"] = "Bearer", ["athlete"] = Athlete(Find("athletes", Me)) });
        var token = r.Param("access_token") ?? r.Header("Authorization")?.Split(' ').Last() ?? "";
        var dot = token.LastIndexOf('.');
        if (dot < 0 || token != Sign(token[..dot]))
            return Error(401, "Authorization Error", "Athlete", "access_token");
        var m = Regex.Match(r.Path, "^/api/v3/(athlete|athletes|activities|gear|routes|segments)(?:/([^/]+))?(?:/([^/]+))?$");
        string what = m.Groups[1].Value, id = m.Groups[2].Value, sub = m.Groups[3].Value;
        switch (what, sub)
        {
            case ("athlete", "") when id == "": return Reply.Json(Athlete(Find("athletes", Me)));
            case ("athlete", _) when id == "activities": return Page(r, Activities.Where(a => (long)a["athlete"] == Me).Select(Activity));
            case ("activities", _) when id == "following":
                var followed = Follows(Me);
                return Page(r, Activities.Where(a => followed.Contains((long)a["athlete"])).Take(200).Select(Activity));
            case ("gear", ""):
                var gear = Data["gear"].AsArray().FirstOrDefault(g => (string)g["id"] == id && (long)g["athlete"] == Me);
                if (gear == null) return Error(404, "Record Not Found", "Gear", "id");
                var g = gear.DeepClone();
                g["distance"] = Activities.Where(a => (string)a["gear_id"] == id).Sum(a => (double)a["distance"]);
                return Reply.Json(g);
            case ("routes", ""):
                var route = Find("routes", id);
                return route == null ? Error(404, "Record Not Found", "Route", "id") : Reply.Json(Route(route, true));
            case ("segments", "leaderboard"):
                return Find("segments", id) == null ? Error(404, "Record Not Found", "Segment", "id") : Leaderboard(r, long.Parse(id));
        }
        var athlete = what == "athletes" ? Find("athletes", id) : null;
        if (athlete == null)
            return Error(404, "Record Not Found", "Athlete", "id");
        var athleteId = (long)athlete["id"];
        switch (sub)
        {
            case "": return Reply.Json(Athlete(athlete));
            case "friends": return Page(r, Follows(athleteId).Select(f => Athlete(Find("athletes", f))));
            case "followers": return Page(r, Data["athletes"].AsArray().Where(a => Follows((long)a["id"]).Contains(athleteId)).Select(Athlete));
            case "routes": return Page(r, Data["routes"].AsArray().Where(x => (long)x["athlete"] == athleteId).Select(x => Route(x, false)));
            case "koms":
                return Page(r, Efforts().GroupBy(e => e.segment).Select(s => s.OrderBy(e => e.time).First())
                    .Where(e => (long)e.activity["athlete"] == athleteId).Select(e => Effort(e, 1)));
            case "stats" when athleteId == Me:
                var mine = Activities.Where(a => (long)a["athlete"] == Me).ToList();
                var stats = new JsonObject
                {
                    ["biggest_ride_distance"] = mine.Where(a => (string)a["type"] == "Ride").Max(a => (double?)a["distance"]),
                    ["biggest_climb_elevation_gain"] = mine.Where(a => (string)a["type"] == "Ride").Max(a => (double?)a["total_elevation_gain"]),
                };
                foreach (var (period, from) in new[] { ("recent", Now.AddDays(-28)), ("ytd", new DateTime(Now.Year, 1, 1)), ("all", DateTime.MinValue) })
                    foreach (var (type, name) in new[] { ("Ride", "ride"), ("Run", "run") })
                    {
                        var some = mine.Where(a => (string)a["type"] == type && Start(a) >= from && Start(a) <= Now).ToList();
                        stats[$"{period}_{name}_totals"] = new JsonObject
                        {
                            ["count"] = some.Count,
                            ["distance"] = some.Sum(a => (double)a["distance"]),
                            ["moving_time"] = some.Sum(a => (int)a["moving_time"]),
                            ["elapsed_time"] = some.Sum(a => (int)a["elapsed_time"]),
                            ["elevation_gain"] = some.Sum(a => (double)a["total_elevation_gain"]),
                            ["achievement_count"] = some.Sum(Achievements),
                        };
                    }
                return Reply.Json(stats);
            case "stats":
                return Error(403, "Authorization Error", "Athlete", "id");
        }
        return Error(404, "Record Not Found", "Resource", "path");
    }

    static DateTime Start(JsonNode activity) => DateTime.Parse((string)activity["start_date"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

    static string Date(DateTime time) => time.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

    static JsonNode Find(string list, object id) => Data[list].AsArray().FirstOrDefault(x => x["id"].ToString() == id.ToString());

    static HashSet<long> Follows(long athlete) => Find("athletes", athlete)["follows"].AsArray().Select(f => (long)f).ToHashSet();

    /// <summary>An athlete as another athlete sees them: with counts, and the follow relations to the signed-in one.</summary>
    static JsonNode Athlete(JsonNode a)
    {
        var id = (long)a["id"];
        var x = a.DeepClone().AsObject();
        x.Remove("follows");
        x["friend_count"] = Follows(id).Count;
        x["follower_count"] = Data["athletes"].AsArray().Count(o => Follows((long)o["id"]).Contains(id));
        x["mutual_friend_count"] = Follows(id).Intersect(Follows(Me)).Count();
        x["friend"] = Follows(Me).Contains(id) ? "accepted" : null;
        x["follower"] = Follows(id).Contains(Me) ? "accepted" : null;
        var gear = Data["gear"].AsArray().Where(g => (long)g["athlete"] == id).ToList();
        x["bikes"] = new JsonArray(gear.Where(g => ((string)g["id"]).StartsWith('b')).Select(g => g.DeepClone()).ToArray());
        x["shoes"] = new JsonArray(gear.Where(g => ((string)g["id"]).StartsWith('g')).Select(g => g.DeepClone()).ToArray());
        return x;
    }

    static IEnumerable<(JsonNode activity, int index, long segment, int time)> Efforts() => Activities
        .SelectMany(a => a["efforts"].AsArray().Select((e, i) => (a, i, (long)e[0], (int)e[1])));

    /// <summary>The efforts of an activity that are its athlete's best on their segment so far.</summary>
    static int Achievements(JsonNode activity) => activity["efforts"].AsArray().Count(e => !Efforts()
        .Any(o => o.segment == (long)e[0] && (long)o.activity["athlete"] == (long)activity["athlete"] && Start(o.activity) < Start(activity) && o.time <= (int)e[1]));

    static JsonNode Activity(JsonNode a)
    {
        var x = new JsonObject();
        foreach (var field in new[] { "id", "name", "type", "start_date", "distance", "moving_time", "elapsed_time", "total_elevation_gain", "elev_high", "elev_low", "start_latlng", "end_latlng", "gear_id", "comment_count" })
            x[field] = a[field]?.DeepClone();
        foreach (var flag in new[] { "trainer", "commute", "manual", "private", "flagged" })
            x[flag] = (bool?)a[flag] ?? false;
        x["athlete"] = new JsonObject { ["id"] = (long)a["athlete"] };
        x["start_date_local"] = Date(Start(a).AddSeconds((int)a["utc_offset"]));
        // The zone name is always Europe/London here, whatever utc_offset says, while Strava names
        // the activity's own zone.
        x["timezone"] = $"(GMT+{(int)a["utc_offset"] / 3600:00}:00) Europe/London";
        x["kudos_count"] = a["kudos"].AsArray().Count;
        x["has_kudoed"] = a["kudos"].AsArray().Any(k => (long)k == Me);
        x["achievement_count"] = Achievements(a);
        // athlete_count is always 1 and both photo counts always 0 here, where Strava reports the
        // athletes on a group activity and the photos attached to it.
        x["athlete_count"] = 1;
        x["photo_count"] = 0;
        x["total_photo_count"] = 0;
        // The map holds only an id; Strava's activity map also carries a summary_polyline.
        x["map"] = new JsonObject { ["id"] = "a" + a["id"] };
        x["average_speed"] = Math.Round((double)a["distance"] / (int)a["moving_time"], 3);
        return x;
    }

    static JsonNode Effort((JsonNode activity, int index, long segment, int time) e, int rank)
    {
        var segment = Find("segments", e.segment);
        return new JsonObject
        {
            ["id"] = (long)e.activity["id"] * 100 + e.index,
            ["name"] = (string)segment["name"],
            ["activity"] = new JsonObject { ["id"] = (long)e.activity["id"] },
            ["athlete"] = new JsonObject { ["id"] = (long)e.activity["athlete"] },
            ["elapsed_time"] = e.time,
            ["moving_time"] = e.time,
            ["start_date"] = Date(Start(e.activity)),
            ["start_date_local"] = Date(Start(e.activity).AddSeconds((int)e.activity["utc_offset"])),
            ["distance"] = (double)segment["distance"],
            ["segment"] = segment.DeepClone(),
            ["kom_rank"] = rank,
        };
    }

    static JsonNode Route(JsonNode route, bool detail)
    {
        var x = route.DeepClone().AsObject();
        x.Remove("segments");
        x["athlete"] = new JsonObject { ["id"] = (long)route["athlete"] };
        x["map"] = new JsonObject { ["id"] = "r" + route["id"] };
        if (detail)
            x["segments"] = new JsonArray(route["segments"].AsArray().Select(s => Find("segments", (long)s).DeepClone()).ToArray());
        return x;
    }

    /// <summary>Each athlete's best effort on the segment, fastest first, of the gender and in the date range asked.</summary>
    static Reply Leaderboard(Req r, long segment)
    {
        DateTime from = r.Param("date_range") switch
        {
            "today" => Now.Date,
            "this_week" => Now.Date.AddDays(-(((int)Now.DayOfWeek + 6) % 7)),
            "this_month" => new DateTime(Now.Year, Now.Month, 1),
            "this_year" => new DateTime(Now.Year, 1, 1),
            _ => DateTime.MinValue,
        };
        var best = Efforts().Where(e => e.segment == segment && Start(e.activity) >= from && Start(e.activity) <= Now)
            .Where(e => r.Param("gender") == null || (string)Find("athletes", (long)e.activity["athlete"])["sex"] == r.Param("gender"))
            .GroupBy(e => (long)e.activity["athlete"]).Select(g => g.OrderBy(e => e.time).First()).OrderBy(e => e.time).ToList();
        var entries = best.Select((e, i) =>
        {
            var athlete = Find("athletes", (long)e.activity["athlete"]);
            return (JsonNode)new JsonObject
            {
                ["athlete_id"] = (long)athlete["id"],
                ["athlete_name"] = $"{athlete["firstname"]} {((string)athlete["lastname"])[0]}.",
                ["athlete_gender"] = (string)athlete["sex"],
                ["average_hr"] = null,
                ["average_watts"] = Math.Round((double)Find("segments", segment)["distance"] / e.time * 40, 1),
                ["distance"] = (double)Find("segments", segment)["distance"],
                ["moving_time"] = e.time,
                ["elapsed_time"] = e.time,
                ["start_date"] = Date(Start(e.activity)),
                ["start_date_local"] = Date(Start(e.activity).AddSeconds((int)e.activity["utc_offset"])),
                ["activity_id"] = (long)e.activity["id"],
                ["effort_id"] = (long)e.activity["id"] * 100 + e.index,
                ["rank"] = i + 1,
            };
        });
        var (page, perPage) = Paging(r);
        return Reply.Json(new JsonObject { ["entry_count"] = best.Count, ["entries"] = new JsonArray(entries.Skip((page - 1) * perPage).Take(perPage).ToArray()) });
    }

    static (int page, int perPage) Paging(Req r) =>
        (int.TryParse(r.Param("page"), out var p) && p > 0 ? p : 1, Math.Min(int.TryParse(r.Param("per_page"), out var pp) && pp > 0 ? pp : 30, 200));

    static Reply Page(Req r, IEnumerable<JsonNode> items)
    {
        var (page, perPage) = Paging(r);
        return Reply.Json(new JsonArray(items.Skip((page - 1) * perPage).Take(perPage).Select(x => x.DeepClone()).ToArray()));
    }

    static string Sign(string text) => text + "." + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("webapis-strava:" + text)))[..16];

    static Reply Error(int status, string message, string resource, string field) =>
        Reply.Json(new { message, errors = new[] { new { resource, field, code = "invalid" } } }, status);
}
