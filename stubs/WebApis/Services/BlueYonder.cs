// Stand-in for the Blue Yonder demand-prediction retrieval API that BlueYonderConnector calls
// (GET .../retrieval/DemandPredictions?TenantID=&LocationID=&ProductID=&PredictionDay=). Basic auth
// is checked against the tenant's users in data/blueyonder.json, the interface version against the
// Accept media type (application/com.blue-yonder-v1.14.7+xml). Without PredictionDay the answer is
// the horizon from the data's "now" on; with it, that day alone (past days too).
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace WebApis.Services;

static class BlueYonder
{
    public static readonly string[] Hosts = { "secure.blue-yonder.com" };
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "blueyonder.json")));

    public static Reply Handle(Req r)
    {
        if (!r.Path.EndsWith("/retrieval/DemandPredictions"))
            return Reply.Text(404, "Not found");
        if (r.Header("Accept") != "application/com.blue-yonder-v1.14.7+xml")
            return Reply.Text(406, "Unsupported interface version: " + r.Header("Accept"));
        var tenant = Data["tenants"][r.Param("TenantID") ?? ""];
        var auth = r.Header("Authorization") ?? "";
        var pair = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])).Split(':', 2) : null;
        if (tenant == null || pair?.Length != 2 || (string)tenant["users"][pair[0]] != pair[1])
            return Reply.Text(401, "Unauthorized");
        var day = r.Param("PredictionDay");
        var rows = tenant["predictions"].AsArray().Where(p =>
            (r.Param("LocationID") == null || (string)p["LocationID"] == r.Param("LocationID")) &&
            (r.Param("ProductID") == null || (string)p["ProductID"] == r.Param("ProductID")) &&
            (day != null ? (string)p["PredictionDay"] == day : string.CompareOrdinal((string)p["PredictionDay"], (string)Data["now"]) >= 0));
        var xml = new XElement("DemandPredictions", rows.Select(p => new XElement("Prediction",
            p.AsObject().Select(kv => new XElement(kv.Key, kv.Value.ToString())))));
        return new Reply(200, "application/com.blue-yonder-v1.14.7+xml", xml.ToString(SaveOptions.DisableFormatting));
    }
}
