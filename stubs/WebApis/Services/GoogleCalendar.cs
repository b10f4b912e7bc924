// Stand-in for the Google Calendar API v3 endpoints that GoogleCalendarConnector calls on
// www.googleapis.com/calendar/v3: users/me/calendarList, calendars/{id}/events (paged by
// maxResults, default data's pageSize, and pageToken) and calendars/{id}/events/{eventId}. The
// calendar id "primary" is the user's own. Requests need an access token from GoogleOAuth.
// Answers come from data/google-calendar.json.
using System.Text.Json.Nodes;

namespace WebApis.Services;

/// <summary>
/// pageToken here is the decimal index of the first event to return, and nextPageToken is start
/// plus size: with 60 events and maxResults 25, a first call gives "25" and a second gives "50".
/// Google's tokens are opaque strings, and Google caps maxResults, which has no cap here.
/// </summary>
static class GoogleCalendar
{
    public static readonly string[] Hosts = { "www.googleapis.com/calendar/v3" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "google-calendar.json")));

    public static Reply Handle(Req r)
    {
        if (GoogleOAuth.Check(r) is Reply refused)
            return refused;
        var parts = r.Url.AbsolutePath["/calendar/v3/".Length..].Split('/').Select(Uri.UnescapeDataString).ToArray();
        if (parts is ["users", "me", "calendarList"])
            return Reply.Json(new { kind = "calendar#calendarList", items = Data["calendars"].AsArray().Select(Entry).ToArray() });
        var calendar = parts is ["calendars", _, "events", ..] ? Data["calendars"].AsArray()
            .FirstOrDefault(c => (string)c["id"] == parts[1] || parts[1] == "primary" && (bool?)c["primary"] == true) : null;
        if (calendar == null)
            return GoogleOAuth.Error(404, "Not Found", "notFound");
        var events = calendar["events"].AsArray();
        if (parts.Length == 3)
            return Events(r, calendar, events);
        var ev = parts.Length == 4 ? events.FirstOrDefault(e => (string)e["id"] == parts[3]) : null;
        return ev == null ? GoogleOAuth.Error(404, "Not Found", "notFound") : Reply.Json(ev);
    }

    static JsonNode Entry(JsonNode calendar)
    {
        var entry = calendar.DeepClone().AsObject();
        entry.Remove("events");
        entry["kind"] = "calendar#calendarListEntry";
        return entry;
    }

    static Reply Events(Req r, JsonNode calendar, JsonArray events)
    {
        int start = int.TryParse(r.Param("pageToken"), out var token) ? token : 0;
        int size = int.TryParse(r.Param("maxResults"), out var max) ? max : (int)Data["pageSize"];
        if (r.Param("pageToken") != null && (start <= 0 || start >= events.Count))
            return GoogleOAuth.Error(400, "Invalid Value", "invalid");
        var page = new JsonObject
        {
            ["kind"] = "calendar#events",
            ["summary"] = (string)calendar["summary"],
            ["timeZone"] = (string)calendar["timeZone"],
            ["items"] = new JsonArray(events.Skip(start).Take(size).Select(e => e.DeepClone()).ToArray()),
        };
        if (start + size < events.Count)
            page["nextPageToken"] = (start + size).ToString();
        return Reply.Json(page);
    }
}
