using System;
using APIConnectorInterfaces.Interfaces;

namespace APIConnectorInterfaces
{
    /// <summary>
    /// The proxy setting in parts, for clients that take them one by one: proxyAddress "host:port"
    /// (or "http://host:port"; port 80 when not given) and the credentials.
    /// </summary>
    public class ProxyConfigHelper
    {
        public ProxyConfigHelper(IProxyConfig proxyConfig)
        {
            var address = proxyConfig.proxyAddress ?? "";
            Uri uri;
            if (Uri.TryCreate(address.Contains("://") ? address : "http://" + address, UriKind.Absolute, out uri))
            {
                Host = uri.Host;
                Port = uri.Port;
            }
            Domain = proxyConfig.proxyDomain;
            Username = proxyConfig.proxyUsername;
            Password = proxyConfig.proxyPassword;
        }

        public string Host { get; }
        public int Port { get; }
        public string Domain { get; }
        public string Username { get; }
        public string Password { get; }
    }
}
