// WebApis: the one stand-in program for the web services the connectors call. It is an HTTP proxy
// on 127.0.0.1 (Proxy.cs) answering for each known host from one file in Services/.
//   dotnet WebApis.dll make-ca <dir>       writes <dir>/ca.crt and <dir>/ca.key (PEM) unless present
//   dotnet WebApis.dll [port] [ca-dir]     runs the proxy; port 8877, ca-dir $WEBAPIS_CA_DIR or ./ca
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace WebApis;

static class Program
{
    static async Task<int> Main(string[] args)
    {
        if (args.Length == 2 && args[0] == "make-ca")
        {
            Console.WriteLine(EnsureCa(args[1]).Subject);
            return 0;
        }
        var port = args.Length > 0 ? int.Parse(args[0]) : 8877;
        var dir = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("WEBAPIS_CA_DIR") ?? "ca";
        await Proxy.Run(port, EnsureCa(dir));
        return 0;
    }

    /// <summary>Loads the test CA from dir, making a new one first when dir has none.</summary>
    static X509Certificate2 EnsureCa(string dir)
    {
        string crt = Path.Combine(dir, "ca.crt"), key = Path.Combine(dir, "ca.key");
        if (!File.Exists(crt) || !File.Exists(key))
        {
            Directory.CreateDirectory(dir);
            using var rsa = RSA.Create(2048);
            var req = new CertificateRequest("CN=WebApis Test CA, O=Backend stand-ins", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
            using var ca = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
            File.WriteAllText(key, rsa.ExportPkcs8PrivateKeyPem());
            if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(key, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            File.WriteAllText(crt, ca.ExportCertificatePem());
        }
        return X509Certificate2.CreateFromPemFile(crt, key);
    }
}
