// The HTTP proxy of WebApis: plain http by absolute URL, https by CONNECT with TLS terminated here
// under a certificate for the asked host, issued from the test CA. One request per connection.
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;
using WebApis.Services;

namespace WebApis;

/// <summary>One request as a service sees it.</summary>
sealed class Req
{
    public string Method, Body;
    public Uri Url;
    public Dictionary<string, string> Headers = new(StringComparer.OrdinalIgnoreCase);
    public NameValueCollection Query, Form;

    public string Path => Url.AbsolutePath;
    public string Header(string name) => Headers.GetValueOrDefault(name);
    public bool Accepts(string type) => Header("Accept")?.Contains(type) == true;
    /// <summary>A parameter from the query string or, failing that, a form body.</summary>
    public string Param(string name) => Query[name] ?? Form[name];
}

sealed record Reply(int Status, string ContentType, string Body)
{
    /// <summary>More response headers, e.g. a Link to the next page (a name may come more than once, as Set-Cookie does).</summary>
    public List<KeyValuePair<string, string>> Headers { get; init; } = new();
    /// <summary>A binary body (e.g. a gzipped file), sent instead of Body when set.</summary>
    public byte[] Bytes { get; init; }

    public static Reply Json(object value, int status = 200) => new(status, "application/json; charset=utf-8", JsonSerializer.Serialize(value));
    public static Reply Text(int status, string text) => new(status, "text/plain; charset=utf-8", text);
}

static class Proxy
{
    /// <summary>Each class in Services/ names its hosts in a static Hosts field and answers in Handle(Req). An entry may
    /// be a host with a path ("www.googleapis.com/calendar/v3"): services that share a host each take their paths.</summary>
    static readonly Dictionary<string, Func<Req, Reply>> Services = typeof(Proxy).Assembly.GetTypes()
        .Where(t => t.Namespace == typeof(Bitly).Namespace && t.GetField("Hosts") != null)
        .SelectMany(t => ((string[])t.GetField("Hosts").GetValue(null)).Select(h => (h, t.GetMethod("Handle").CreateDelegate<Func<Req, Reply>>())))
        .ToDictionary(x => x.h, x => x.Item2, StringComparer.OrdinalIgnoreCase);
    static readonly ConcurrentDictionary<string, X509Certificate2> Certs = new();

    public static async Task Run(int port, X509Certificate2 ca)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"WebApis proxy on 127.0.0.1:{port}, CA {ca.Subject}");
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(client, ca));
        }
    }

    static async Task Serve(TcpClient client, X509Certificate2 ca)
    {
        using var _ = client;
        string line = "";
        try
        {
            Stream s = client.GetStream();
            var head = await ReadHead(s);
            if (head == null) return;
            var target = head[0].Split(' ')[1];
            string origin = null;
            if (head[0].StartsWith("CONNECT "))
            {
                await Write(s, "HTTP/1.1 200 Connection established\r\n\r\n");
                var ssl = new SslStream(s);
                await ssl.AuthenticateAsServerAsync(Certs.GetOrAdd(target.Split(':')[0], h => Issue(h, ca)));
                s = ssl;
                origin = "https://" + target;
                head = await ReadHead(s);
                if (head == null) return;
            }
            var parts = head[0].Split(' ');
            var r = new Req { Method = parts[0] };
            // A header sent more than once keeps only its last value here, whereas HTTP lets
            // repeated fields be combined into one comma-separated list.
            foreach (var h in head.Skip(1).Select(h => h.Split(':', 2)).Where(h => h.Length == 2))
                r.Headers[h[0].Trim()] = h[1].Trim();
            r.Url = new Uri(parts[1].StartsWith('/') ? (origin ?? "http://" + r.Header("Host")) + parts[1] : parts[1]);
            if (r.Header("Expect")?.Contains("100-continue") == true)
                await Write(s, "HTTP/1.1 100 Continue\r\n\r\n");
            // Only Content-Length sizes the body, so a chunked request body, which HTTP/1.1
            // allows, is left unread and the service sees an empty Body.
            var body = new byte[int.Parse(r.Header("Content-Length") ?? "0")];
            await s.ReadExactlyAsync(body);
            r.Body = Encoding.UTF8.GetString(body);
            r.Query = HttpUtility.ParseQueryString(r.Url.Query);
            r.Form = HttpUtility.ParseQueryString(r.Header("Content-Type")?.Contains("form-urlencoded") == true ? r.Body : "");
            line = $"{r.Method} {r.Url}";
            var reply = Dispatch(r);
            line += $" -> {reply.Status}";
            var bytes = reply.Bytes ?? Encoding.UTF8.GetBytes(reply.Body);
            await Write(s, $"HTTP/1.1 {reply.Status} {Regex.Replace(((HttpStatusCode)reply.Status).ToString(), "(?<=[a-z])(?=[A-Z])", " ")}\r\nContent-Type: {reply.ContentType}\r\n" +
                           string.Concat(reply.Headers.Select(h => $"{h.Key}: {h.Value}\r\n")) + $"Content-Length: {bytes.Length}\r\nConnection: close\r\n\r\n");
            await s.WriteAsync(bytes);
            await s.FlushAsync();
        }
        catch (Exception e)
        {
            line += $" !! {e.GetType().Name}: {e.Message}";
        }
        if (line.Length > 0) Console.WriteLine(line);
    }

    static Reply Dispatch(Req r)
    {
        var at = r.Url.Host + r.Path + "/";
        var service = Services.Where(s => at.StartsWith(s.Key + "/", StringComparison.OrdinalIgnoreCase)).OrderByDescending(s => s.Key.Length).Select(s => s.Value).FirstOrDefault();
        if (service == null)
            return Reply.Text(502, $"WebApis has no stand-in for {r.Url.Host}{r.Path}\n");
        try
        {
            return service(r);
        }
        catch (Exception e)
        {
            return Reply.Text(500, $"WebApis stand-in for {r.Url.Host} failed: {e}\n");
        }
    }

    /// <summary>The request line and header lines, or null when the peer closed first.</summary>
    static async Task<string[]> ReadHead(Stream s)
    {
        var buf = new List<byte>();
        var one = new byte[1];
        while (buf.Count < 4 || buf[^1] != '\n' || buf[^2] != '\r' || buf[^3] != '\n' || buf[^4] != '\r')
        {
            if (await s.ReadAsync(one) == 0) return null;
            if (buf.Count > 65536) throw new InvalidDataException("request head too long");
            buf.Add(one[0]);
        }
        return Encoding.UTF8.GetString(buf.ToArray()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
    }

    static Task Write(Stream s, string text) => s.WriteAsync(Encoding.ASCII.GetBytes(text)).AsTask();

    /// <summary>A server certificate for host, signed by the test CA.</summary>
    static X509Certificate2 Issue(string host, X509Certificate2 ca)
    {
        using var key = RSA.Create(2048);
        var req = new CertificateRequest($"CN={host}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        if (IPAddress.TryParse(host, out var ip)) san.AddIpAddress(ip); else san.AddDnsName(host);
        req.CertificateExtensions.Add(san.Build());
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
        var notAfter = DateTimeOffset.UtcNow.AddYears(1);
        using var cert = req.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), notAfter < ca.NotAfter ? notAfter : ca.NotAfter, RandomNumberGenerator.GetBytes(16));
        using var withKey = cert.CopyWithPrivateKey(key);
        return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
    }
}
