// Stand-in for the Amazon S3 REST API (2006-03-01) that AmazonConnector calls, path style on
// s3.amazonaws.com (us-east-1) and s3.<region>.amazonaws.com: GET / (ListAllMyBuckets), GET /<bucket>
// (ListObjects: prefix, marker, max-keys, at most 1000 keys a page, IsTruncated) and GET
// /<bucket>/<key> (the object). Every request must carry an AWS Signature Version 4 Authorization
// header, which is checked against the secret key of its access key in data/s3.json: an unknown key
// gets InvalidAccessKeyId, a wrong signature SignatureDoesNotMatch, a scope for another region
// AuthorizationHeaderMalformed. A bucket of another account gets AccessDenied. Errors come as S3's
// XML error document. A bucket's "series" stands for many objects whose keys and content follow a
// pattern.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace WebApis.Services;

static class AmazonS3
{
    static readonly string[] Regions = { "us-east-1", "us-west-2", "us-west-1", "eu-west-1", "eu-central-1", "ap-southeast-1", "ap-southeast-2", "ap-northeast-1", "sa-east-1" };
    public static readonly string[] Hosts = Regions.Select(r => $"s3.{r}.amazonaws.com").Append("s3.amazonaws.com").ToArray();
    static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "s3.json")));
    static readonly XNamespace Ns = "http://s3.amazonaws.com/doc/2006-03-01/";

    record Obj(string Key, string Modified, string Content, string StorageClass);

    public static Reply Handle(Req r)
    {
        var account = Authenticate(r, out var refused);
        if (account == null)
            return refused;
        var path = r.Path.TrimStart('/');
        if (path == "")
            return ListBuckets(account);
        var slash = path.IndexOf('/');
        var bucketName = Uri.UnescapeDataString(slash < 0 ? path : path[..slash]);
        var bucket = Data["buckets"].AsArray().FirstOrDefault(b => (string)b["name"] == bucketName);
        if (bucket == null)
            return Error(404, "NoSuchBucket", "The specified bucket does not exist");
        if ((string)bucket["owner"] != (string)account["accessKey"])
            return Error(403, "AccessDenied", "Access Denied");
        var key = slash < 0 ? "" : string.Join("/", path[(slash + 1)..].Split('/').Select(Uri.UnescapeDataString));
        if (key == "")
            return ListObjects(r, bucket);
        var obj = Objects(bucket).FirstOrDefault(o => o.Key == key);
        // An object always comes back here as application/octet-stream, without the ETag and
        // Last-Modified headers that S3 sends with it.
        return obj == null ? Error(404, "NoSuchKey", "The specified key does not exist.") : new Reply(200, "application/octet-stream", obj.Content);
    }

    /// <summary>The account whose secret key verifies the request's Signature Version 4, else null and S3's refusal.</summary>
    static JsonNode Authenticate(Req r, out Reply refused)
    {
        refused = null;
        var auth = Regex.Match(r.Header("Authorization") ?? "", @"^AWS4-HMAC-SHA256 Credential=([^/]+)/(\d{8})/([^/]+)/s3/aws4_request, ?SignedHeaders=([^,]+), ?Signature=([0-9a-f]{64})$");
        if (!auth.Success)
        {
            refused = Error(403, "AccessDenied", "Access Denied");
            return null;
        }
        var account = Data["accounts"].AsArray().FirstOrDefault(a => (string)a["accessKey"] == auth.Groups[1].Value);
        if (account == null)
        {
            refused = Error(403, "InvalidAccessKeyId", "The AWS Access Key Id you provided does not exist in our records.");
            return null;
        }
        string day = auth.Groups[2].Value, region = auth.Groups[3].Value, amzDate = r.Header("x-amz-date") ?? "";
        var hostRegion = r.Url.Host == "s3.amazonaws.com" ? "us-east-1" : r.Url.Host.Split('.')[1];
        if (region != hostRegion)
        {
            refused = Error(400, "AuthorizationHeaderMalformed", $"The authorization header is malformed; the region '{region}' is wrong; expecting '{hostRegion}'");
            return null;
        }
        var signed = auth.Groups[4].Value.Split(';');
        var canonical = string.Join("\n",
            r.Method,
            string.Join("/", r.Path.Split('/').Select(s => Uri.EscapeDataString(Uri.UnescapeDataString(s)))),
            string.Join("&", r.Url.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2)).Select(p => Uri.EscapeDataString(Uri.UnescapeDataString(p[0])) + "=" + (p.Length > 1 ? Uri.EscapeDataString(Uri.UnescapeDataString(p[1])) : ""))
                .Order(StringComparer.Ordinal)),
            string.Concat(signed.Select(h => h + ":" + (h == "host" ? r.Url.Authority : r.Header(h)?.Trim()) + "\n")),
            string.Join(";", signed),
            r.Header("x-amz-content-sha256") ?? "");
        var scope = $"{day}/{region}/s3/aws4_request";
        var toSign = $"AWS4-HMAC-SHA256\n{amzDate}\n{scope}\n{Hex(SHA256.HashData(Encoding.UTF8.GetBytes(canonical)))}";
        var key = new[] { day, region, "s3", "aws4_request" }.Aggregate(Encoding.UTF8.GetBytes("AWS4" + (string)account["secretKey"]), (k, part) => HMACSHA256.HashData(k, Encoding.UTF8.GetBytes(part)));
        // Only the date prefix of x-amz-date is checked here; S3 also refuses a request whose time
        // is more than fifteen minutes off its own clock, which this stub never does.
        if (!signed.Contains("host") || !amzDate.StartsWith(day) || Hex(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(toSign))) != auth.Groups[5].Value)
        {
            refused = Error(403, "SignatureDoesNotMatch", "The request signature we calculated does not match the signature you provided. Check your key and signing method.");
            return null;
        }
        return account;
    }

    static Reply ListBuckets(JsonNode account)
    {
        var doc = new XElement(Ns + "ListAllMyBucketsResult",
            Owner(account),
            new XElement(Ns + "Buckets", Data["buckets"].AsArray().Where(b => (string)b["owner"] == (string)account["accessKey"])
                .Select(b => new XElement(Ns + "Bucket", new XElement(Ns + "Name", (string)b["name"]), new XElement(Ns + "CreationDate", (string)b["created"])))));
        return Xml(200, doc);
    }

    static Reply ListObjects(Req r, JsonNode bucket)
    {
        string prefix = r.Param("prefix") ?? "", marker = r.Param("marker") ?? "";
        var maxKeys = Math.Min(int.TryParse(r.Param("max-keys"), out var m) && m >= 0 ? m : 1000, 1000);
        // The delimiter parameter is ignored here, so no CommonPrefixes are ever listed, unlike
        // S3, which groups keys by the delimiter when one is given.
        var matching = Objects(bucket).Where(o => o.Key.StartsWith(prefix, StringComparison.Ordinal) && string.CompareOrdinal(o.Key, marker) > 0)
            .OrderBy(o => o.Key, StringComparer.Ordinal).ToList();
        var owner = Data["accounts"].AsArray().First(a => (string)a["accessKey"] == (string)bucket["owner"]);
        var doc = new XElement(Ns + "ListBucketResult",
            new XElement(Ns + "Name", (string)bucket["name"]), new XElement(Ns + "Prefix", prefix), new XElement(Ns + "Marker", marker),
            new XElement(Ns + "MaxKeys", maxKeys), new XElement(Ns + "IsTruncated", matching.Count > maxKeys ? "true" : "false"),
            matching.Take(maxKeys).Select(o => new XElement(Ns + "Contents",
                new XElement(Ns + "Key", o.Key), new XElement(Ns + "LastModified", o.Modified),
                new XElement(Ns + "ETag", "\"" + Hex(MD5.HashData(Encoding.UTF8.GetBytes(o.Content))) + "\""),
                new XElement(Ns + "Size", Encoding.UTF8.GetByteCount(o.Content)), Owner(owner),
                new XElement(Ns + "StorageClass", o.StorageClass ?? "STANDARD"))));
        return Xml(200, doc);
    }

    static IEnumerable<Obj> Objects(JsonNode bucket)
    {
        foreach (var o in bucket["objects"]?.AsArray() ?? [])
            yield return new Obj((string)o["key"], (string)o["modified"], (string)o["content"], (string)o["storageClass"]);
        if (bucket["series"] is JsonNode s)
            for (var i = 1; i <= (int)s["count"]; i++)
                yield return new Obj(string.Format(CultureInfo.InvariantCulture, (string)s["key"], i), (string)s["modified"], string.Format(CultureInfo.InvariantCulture, (string)s["content"], i), null);
    }

    static XElement Owner(JsonNode account) => new(Ns + "Owner", new XElement(Ns + "ID", (string)account["id"]), new XElement(Ns + "DisplayName", (string)account["displayName"]));

    static string Hex(byte[] bytes) => Convert.ToHexStringLower(bytes);

    static Reply Xml(int status, XElement doc) => new(status, "application/xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + doc);

    /// <summary>
    /// The RequestId is fixed in this stub, whereas S3 gives each request its own id and also adds
    /// a HostId.
    /// </summary>
    static Reply Error(int status, string code, string message) => Xml(status, new XElement("Error", new XElement("Code", code), new XElement("Message", message), new XElement("RequestId", "4442587FB7D0A2F9")));
}
