// Stands in for Rebex's shared types (Rebex, Rebex.Net, Rebex.IO, Rebex.Security.Certificates; Rebex is
// paid and not used): logging, proxy and TLS settings and the certificate check that the mail and
// file-transfer clients of this folder share. The clients hand the work on to MailKit, FluentFTP and SSH.NET.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MailKit;
using MailKit.Net.Proxy;
using MailKit.Security;
using Rebex.Security.Certificates;

namespace Rebex
{
    public enum LogLevel
    {
        Debug = 10000,
        Info = 20000
    }

    /// <summary>
    /// What a client writes its log to.
    /// </summary>
    public interface ILogWriter
    {
        LogLevel Level { get; set; }
        void Write(LogLevel level, Type objectType, int objectId, string area, string message);
        void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length);
    }

    /// <summary>
    /// Appends each log line at or above its level to a file.
    /// </summary>
    public class FileLogWriter : ILogWriter
    {
        private readonly string _path;

        public FileLogWriter(string path, LogLevel level)
        {
            _path = path;
            Level = level;
        }

        public LogLevel Level { get; set; }

        public void Write(LogLevel level, Type objectType, int objectId, string area, string message)
        {
            if (level < Level)
                return;
            lock (this)
            {
                File.AppendAllText(_path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {objectType?.Name}({objectId}) {area}: {message}{Environment.NewLine}");
            }
        }

        public void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length)
        {
            // This stub logs only the byte count of the buffer, not its contents.
            Write(level, objectType, objectId, area, message + " (" + length + " bytes)");
        }
    }
}

namespace Rebex.IO
{
    /// <summary>
    /// Shallow: the matching files of the one folder named.
    /// </summary>
    public enum TraversalMode { Shallow }

    public enum TransferMethod { Copy }

    public enum ActionOnExistingFiles { OverwriteAll }
}

namespace Rebex.Security.Certificates
{
    [Flags]
    public enum ValidationStatus
    {
        TimeNotValid = 0x1,
        RootNotTrusted = 0x20,
        UnknownCA = 0x40000000,
        CnNotMatch = 0x20000000,
        UnknownError = 0x10000000
    }

    [Flags]
    public enum ValidationOptions
    {
        AllowUnknownCa = 0x100
    }

    public class ValidationResult
    {
        internal ValidationResult(ValidationStatus status)
        {
            Status = status;
        }

        public ValidationStatus Status { get; }
        public bool Valid => Status == 0;
    }

    /// <summary>
    /// The server's certificate and chain as the TLS handshake gave them.
    /// </summary>
    public class CertificateChain
    {
        private readonly X509Certificate2 _leaf;
        private readonly X509Chain _chain;

        internal CertificateChain(X509Certificate certificate, X509Chain chain)
        {
            _leaf = new X509Certificate2(certificate);
            _chain = chain;
        }

        /// <summary>
        /// Checks the chain and that the certificate names the server; options may lift an unknown
        /// authority.
        /// </summary>
        public ValidationResult Validate(string serverName, ValidationOptions options)
        {
            var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            if (_chain != null)
                foreach (X509ChainElement element in _chain.ChainElements)
                    chain.ChainPolicy.ExtraStore.Add(element.Certificate);
            ValidationStatus status = 0;
            if (!chain.Build(_leaf))
            {
                foreach (var s in chain.ChainStatus)
                {
                    if ((s.Status & (X509ChainStatusFlags.UntrustedRoot | X509ChainStatusFlags.PartialChain)) != 0)
                        status |= ValidationStatus.RootNotTrusted | ValidationStatus.UnknownCA;
                    else if ((s.Status & X509ChainStatusFlags.NotTimeValid) != 0)
                        status |= ValidationStatus.TimeNotValid;
                    else if (s.Status != X509ChainStatusFlags.NoError)
                        status |= ValidationStatus.UnknownError;
                }
            }
            if (!string.IsNullOrEmpty(serverName) && !NamesServer(serverName))
                status |= ValidationStatus.CnNotMatch;
            if ((options & ValidationOptions.AllowUnknownCa) != 0)
                status &= ~(ValidationStatus.RootNotTrusted | ValidationStatus.UnknownCA);
            return new ValidationResult(status);
        }

        private bool NamesServer(string serverName)
        {
            var name = _leaf.GetNameInfo(X509NameType.DnsName, false);
            return string.Equals(name, serverName, StringComparison.OrdinalIgnoreCase)
                   || (name != null && name.StartsWith("*.") && serverName.EndsWith(name.Substring(1), StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace Rebex.Net
{
    public enum SslMode { None, Implicit, Explicit }

    public enum ProxyType { None, Socks4a, HttpConnect }

    /// <summary>
    /// The proxy a client connects through.
    /// </summary>
    public class Proxy
    {
        public ProxyType ProxyType { get; set; }
        public string Host { get; set; }
        public int Port { get; set; } = 1080;
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        internal NetworkCredential Credentials => string.IsNullOrEmpty(UserName) ? null : new NetworkCredential(UserName, Password, Domain);

        /// <summary>
        /// The MailKit proxy client of this setting, or null when there is none.
        /// </summary>
        internal IProxyClient ToProxyClient()
        {
            if (ProxyType == ProxyType.None || string.IsNullOrEmpty(Host))
                return null;
            if (ProxyType == ProxyType.Socks4a)
                return Credentials == null ? new Socks4aClient(Host, Port) : new Socks4aClient(Host, Port, Credentials);
            return Credentials == null ? new HttpProxyClient(Host, Port) : new HttpProxyClient(Host, Port, Credentials);
        }
    }

    /// <summary>
    /// Raised with the server's certificate: a handler accepts or rejects it.
    /// </summary>
    public class SslCertificateValidationEventArgs : EventArgs
    {
        private bool? _accepted;

        internal SslCertificateValidationEventArgs(string serverName, CertificateChain chain)
        {
            ServerName = serverName;
            CertificateChain = chain;
        }

        public string ServerName { get; }
        public CertificateChain CertificateChain { get; }
        public void Accept() => _accepted = true;
        public void Reject() => _accepted = false;
        internal bool Accepted => _accepted == true;
    }

    /// <summary>
    /// What the IMAP, POP3 and SMTP clients share: settings handed on to a MailKit client.
    /// </summary>
    public abstract class MailSession : IDisposable
    {
        private static int _lastId;
        private readonly int _id = System.Threading.Interlocked.Increment(ref _lastId);
        private string _serverName;

        public Proxy Proxy { get; set; } = new Proxy();
        public Encoding Encoding { get; set; }
        public ILogWriter LogWriter { get; set; }
        public int Timeout { get => Service.Timeout; set => Service.Timeout = value; }
        public event EventHandler<SslCertificateValidationEventArgs> ValidatingCertificate;

        internal abstract MailService Service { get; }

        public void Connect(string serverName, int serverPort, SslMode security)
        {
            _serverName = serverName;
            Service.ProxyClient = Proxy.ToProxyClient();
            if (ValidatingCertificate != null)
                Service.ServerCertificateValidationCallback = CheckCertificate;
            Log("Connecting to " + serverName + ":" + serverPort + " (" + security + ").");
            var options = security == SslMode.Implicit ? SecureSocketOptions.SslOnConnect : security == SslMode.Explicit ? SecureSocketOptions.StartTls : SecureSocketOptions.None;
            Service.Connect(serverName, serverPort, options);
        }

        public void Login(string userName, string password)
        {
            Log("Logging in as " + userName + ".");
            Service.Authenticate(Encoding ?? Encoding.UTF8, userName, password);
        }

        public void Disconnect()
        {
            if (Service.IsConnected)
                Service.Disconnect(true);
        }

        public void Dispose()
        {
            try
            {
                Disconnect();
            }
            catch (Exception)
            {
                // a connection already broken has nothing left to close
            }
            Service.Dispose();
        }

        protected void Log(string message)
        {
            LogWriter?.Write(LogLevel.Info, GetType(), _id, "Info", message);
        }

        private bool CheckCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            var e = new SslCertificateValidationEventArgs(_serverName, new CertificateChain(certificate, chain));
            ValidatingCertificate?.Invoke(this, e);
            return e.Accepted;
        }
    }
}
