using System;
using System.Collections.Generic;
using System.IO;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Licensing;

namespace APIConnectorInterfaces.Interfaces
{
    /// <summary>
    /// A loaded connector together with the services it was initialised with.
    /// </summary>
    public interface IAPIConnectorWrapper
    {
        string DLLContainingConnector { get; }
        IAPIConnector Connector { get; }
        IAPIConnectorServices ConnectorServices { get; }
        void ThrowExceptionIfNotLicensed(ILicenceManager licenceManager);
    }

    public interface IAPIConnectorInfo
    {
        IAPIConnectorWrapper CreateNew(string connectorClassName, ConnectorCfg cfg);
        IEnumerable<IAPIConnectorWrapper> GetInstalledConnectors();
        IAPIConnectorWrapper GetInstalledConnectorById(string connectorId);
    }

    /// <summary>
    /// Decides which connectors may be loaded.
    /// </summary>
    public interface IConnectorFilter
    {
        bool Allow(string connectorId);
        bool Allow(IAPIConnector connector);
        bool AllowByDirectory(DirectoryInfo connectorDirectoryInfo);
    }

    /// <summary>
    /// One HTTP request and its response, as the web server core sees them.
    /// </summary>
    public interface IWebRequestAndResponse
    {
        Stream GetResponseStream { get; }
        void WriteString(string txt);
        void WriteData(byte[] data);
        void FlushAndCloseOutputStream();
        void AddCustomHeader(string name, string val);
        IEnumerable<KeyValuePair<string, string>> GetCustomHeaders();
        string ContentType { get; set; }
        int StatusCode { get; set; }
        string UserHostAddress { get; }
        /// <summary>
        /// The query string, with its leading '?'.
        /// </summary>
        string Query { get; }
        string Url { get; }
        string UserAgent { get; }
        int WriteCount { get; }
    }

    public class AdditionalProcessHttpRequestCfg
    {
        /// <summary>
        /// Called once, just before the first bytes of a table are written.
        /// </summary>
        public Action<IWebRequestAndResponse> OnBeforeFirstWrite;
    }

    /// <summary>
    /// Answers an HTTP request for a connector's table (or the status page when no connector is named).
    /// </summary>
    public interface IProcessHttpTableRequest
    {
        void RegisterHandlers(IEnumerable<IAPIConnectorWrapper> apiConnectorWrappers);
        void EnumerateRegisteredHandlersThreadSafe(Action<IAPIConnectorWrapper> ac);
        void ProcessHttpRequest(ILicenceManager licenceManager, IWebRequestAndResponse reqAndResp, IAPIConnectorWrapper wrapper, AdditionalProcessHttpRequestCfg additionalProcessHttpRequestCfg);
    }

    public interface IProgress
    {
        void Set(int max, int current, string msg);
        void Finish();
        bool Cancelled { get; }
    }

    public enum eEvents
    {
        Startup,
        Shutdown,
    }

    /// <summary>
    /// Receives usage events (tables loaded, errors) for product analytics.
    /// </summary>
    public interface IAnalyticsSink
    {
        void Configure(string sessionId);
        void LogDataRequestEvent(string providerName, string category, string label);
        void LogDataRequestTableLoad(string providerName, string tableName, string extraInfo = null);
        void LogGlobalEvent(eEvents evt);
        void LogError(string msg);
        void FlushRemaining();
    }

    /// <summary>
    /// The proxy that connectors with their own protocol clients (mail, FTP) connect through.
    /// proxyAddress is "host" or "host:port".
    /// </summary>
    public interface IProxyConfig
    {
        string proxyAddress { get; }
        string proxyDomain { get; }
        string proxyUsername { get; }
        string proxyPassword { get; }
    }

    /// <summary>
    /// The program-wide settings.
    /// </summary>
    public interface IGlobalSettingsMgr : IProxyConfig
    {
        /// <summary>
        /// The name of an eLogLevel, e.g. "Info".
        /// </summary>
        string LoggingLevel { get; }
        bool LogAPICalls { get; }
        bool UseProxy { get; }
        int Port { get; }
    }
}
