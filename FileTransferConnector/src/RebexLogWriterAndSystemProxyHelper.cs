/*
 * Collects Rebex SDK log messages in memory and points a FileTransferClient at the current user's
 * Windows proxy. RebexLogWriter routes both ILogWriter.Write overloads into one internal Write
 * that stores a running number, a 24-hour time, the level name and the text, dropping the object
 * type, id, area and buffer. UseSystemProxy reads the Internet Settings registry key, splits
 * ProxyServer on semicolons and parses each entry with SystemProxy. The first https or socks entry
 * becomes the client's Rebex proxy.
 */
using APIConnectorInterfaces;
using static APIConnectorInterfaces.CONSTS;
using APIConnectorInterfaces.Exceptions;
using Microsoft.Win32;
using Rebex;
using Rebex.Net;
using System;
using System.Collections.Generic;

namespace FileTransferConnector
{
    class RebexLogWriter : ILogWriter
    {
        ///<summary>
        /// Message types logged by this LogWriter.
        ///</summary>
        LogLevel ILogWriter.Level { get { return _level; } set { _level = value; } }
        LogLevel _level = LogLevel.Debug;

        // note: the first param is an integer message number instead of current time.
        readonly List<object[]> _messages = new List<object[]>();
        internal IEnumerable<object[]> Messages { get { return _messages.AsReadOnly(); } }
        /// <summary>
        /// Incremented only inside the lock and not reset by Clear, so numbering continues after a
        /// Clear.
        /// </summary>
        int count = 0;
        internal void Clear() { _messages.Clear(); }
        internal void Write(string level, string message)
        {
            // SDK threads may log at the same time, so adding to the list and bumping the counter
            // are done under one lock.
            lock (_messages)
            {
                // Each entry is [number, time, level, message]; count++ yields the value before
                // incrementing, so the first entry gets 0.
                _messages.Add(new object[] {
                count++,
                DateTime.Now.EXT_ToStringInvariant(FormatStrings.TIME_24_HOUR),
                level,
                message
            });
            }
        }
        void write(LogLevel level, Type objectType, int objectId,
          string area, string message)
        {
            Write(level.ToString(), message);
        }

        // Write() methods are called from all SDK threads whenever
        // something is logged.

        void ILogWriter.Write(LogLevel level, Type objectType, int objectId,
          string area, string message, byte[] buffer, int offset,
          int length)
        {
            write(level, objectType, objectId, area, message);
        }

        void ILogWriter.Write(LogLevel level, Type objectType, int objectId,
          string area, string message)
        {
            write(level, objectType, objectId, area, message);
        }



    }

    public class SystemProxyHelper
    {
        // use system proxy while supported proxies are 'HTTPS' and 'SOCKS'
        public static void UseSystemProxy(FileTransferClient client, Action<string> logger)
        {
            var registryKeyToSystemProxyConfiguration = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
            var registryKeyHKCU = Registry.CurrentUser;
            RegistryKey subKeyHKCU = registryKeyHKCU.OpenSubKey(registryKeyToSystemProxyConfiguration);

            int enabled = (int)subKeyHKCU.GetValue(@"ProxyEnable");
            logger("proxyEnable = " + enabled);
            // Any ProxyEnable value other than 1 returns without touching client.Proxy.
            if (enabled != 1)
                return;

            String proxyServer = (String)subKeyHKCU.GetValue(@"ProxyServer");
            logger("proxyServer = " + proxyServer);
            if (String.IsNullOrEmpty(proxyServer))
                return;

            /*
                ProxyServer is something like
                http=127.0.0.1:999;https=127.0.0.1:999;ftp=127.0.0.1:999;socks=127.0.0.1:888
                but if one proxy is used for all protocols,
                it will be just:
                127.0.0.1:999
            */
            SystemProxy sp;
            // For "http=h:1;https=h:2;socks=h:3" the http entry is skipped and the https entry is
            // used with port 2, because the loop stops at the first supported type.
            foreach (var paOne in proxyServer.Split(';'))
            {
                sp = new SystemProxy(paOne);
                logger("systemProxy.Type = " + sp.Type);
                if (sp.Type == "https" || sp.Type == "socks")
                {
                    client.Proxy = sp.TranslateToRebexProxy();
                    break;
                }
            }

            // This reads the client's proxy after the loop, so it passes if a supported entry was
            // assigned or if the client already had a non-None proxy type.
            if (client.Proxy.ProxyType == ProxyType.None)
                throw new DalnebexException("No proxy supported by Rebex SFTP found in system.");
        }


        public class SystemProxy
        {
            public string Server { get; set; }
            public int Port { get; set; }
            public string Type { get; set; }

            public SystemProxy(string proxy)
            {
                int loc;
                if ((loc = proxy.IndexOf('=')) != -1)
                {
                    ParseServerPort(proxy.Substring(loc + 1));
                    Type = proxy.Substring(0, loc);
                    return;
                }
                ParseServerPort(proxy);
                // set 'Type' = 'https' for server:port with no 'Type' specified
                Type = "https";
            }

            void ParseServerPort(string serverPort)
            {
                // Splits at the first colon, so "host:80" yields Server "host" and Port 80.
                int loc = serverPort.IndexOf(':');
                Server = serverPort.Substring(0, loc);
                Port = Int32.Parse(serverPort.Substring(loc + 1));
            }

            public Rebex.Net.Proxy TranslateToRebexProxy()
            {
                Rebex.Net.Proxy p = new Rebex.Net.Proxy();
                // 'HTTPS' refers to an HTTP CONNECT proxy
                if (Type == "https")
                {
                    p.ProxyType = ProxyType.HttpConnect;
                }
                else if (Type == "socks")
                {
                    // Socks entries are mapped to SOCKS4a, the SOCKS4 variant that lets the proxy
                    // resolve host names.
                    p.ProxyType = ProxyType.Socks4a;
                }
                else
                {
                    throw new DalnebexException(String.Format("Proxy type {0} is not supported by Rebex File Transfer Client.", Type));
                }
                p.Host = Server;
                p.Port = Port;

                return p;
            }
        }
    }
}
