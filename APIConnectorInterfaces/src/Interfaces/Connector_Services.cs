using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth1;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace APIConnectorInterfaces.Interfaces.Connector_Services
{
    /// <summary>
    /// The services the engine gives each connector instance (one per connector and user).
    /// </summary>
    public interface IAPIConnectorServices
    {
        IEnvironment Environment { get; }
        IOAuth2AccessTokenCachingService OAuth2AccessTokenCachingService { get; }
        IInMemoryStore ConnectorAndUserScopedInMemoryStore { get; }
        IInMemoryStore ConnectorWideInMemoryStore { get; }
        Func<string, ISerialisationService> GetConnectorAndUserScopedSerializationServiceCreator { get; }
        Func<string, ISerialisationService> GetConnectorScopedSerializationServiceCreator { get; }
        IAPIUsageTracker APICallTracker { get; }
        IDataHelper DataHelper { get; }
        ICache Cache { get; }
        IEncryptor Encryptor { get; }
        ISettingsStorer Settings { get; }
        ILogger Logger { get; }
        void AttemptToShowUserBalloon(string message);
        IHttpHelper GetHttpHelper();
        IOAuth1APIHelper GetOAuth1APIHelper(IOAuth1Implementation oAuth1Implementation);
        IOAuth2WithRefreshTokenAPIHelper GetOAuth2WithRefreshTokenAPIHelper(IOAuth2ImplementationRefreshToken oauthImpl);
        IOAuth2APIHelper GetOAuth2APIHelperNoRefreshToken();
    }

    public interface IEnvironment
    {
        bool IsRunningIntegratedInSense { get; }
        FileSystemAccess FileSystemAccess { get; }
        bool IsProxyEnabled { get; }
        IProxyConfig ProxyConfig { get; }
        string UserID { get; set; }
        XmlElement ExternalConfig { get; }
    }

    /// <summary>
    /// Which local paths a request may read (for example the processParams files).
    /// </summary>
    public class FileSystemAccess
    {
        public static readonly FileSystemAccess Unrestricted = new FileSystemAccess(new PathPermissionChecker(path => true));

        public FileSystemAccess(IPathPermissionChecker pathPermissionChecker)
        {
            PathPermissionChecker = pathPermissionChecker;
        }

        public IPathPermissionChecker PathPermissionChecker { get; }
    }

    public interface IPathPermissionChecker
    {
        bool AllowedAccess(string path);
    }

    public static class PathPermissionCheckerExtensions
    {
        public static void ThrowExceptionIfAccessNotAllowed(this IPathPermissionChecker checker, string path)
        {
            if (!checker.AllowedAccess(path))
            {
                throw new FileSystemAccessPreventedAPIConnectorException($"Access to '{path}' is not permitted in this deployment.", checker);
            }
        }
    }

    public class PathPermissionChecker : IPathPermissionChecker
    {
        private readonly Func<string, bool> _allowed;

        public PathPermissionChecker(Func<string, bool> allowed)
        {
            _allowed = allowed;
        }

        public bool AllowedAccess(string path) => _allowed(path);
    }

    public interface ILogger
    {
        eLogLevel Level { get; }
        void LogToTestOnly(object sender, string msg);
        void Trace(object sender, string msg, AdditionalInfo additionalInfo = null);
        void Info(object sender, string msg, AdditionalInfo additionalInfo = null);
        void Warn(object sender, string msg, AdditionalInfo additionalInfo = null);
        void Warn(object sender, Exception e, string msg, AdditionalInfo additionalInfo = null);
        void Error(object sender, Exception excp, string msg, AdditionalInfo additionalInfo = null);
        void SaveLatestErrorMessageAsHtml(string contents);
        string GetLatestErrorMessageAsHtml();
    }

    public class LogFile
    {
        public string ID;
        public DateTime LastWritten;
        public long Size;
    }

    /// <summary>
    /// Lists, reads and deletes the files a logger or tracker has written.
    /// </summary>
    public interface ILogReader
    {
        IEnumerable<LogFile> GetIDs();
        string GetContents(string id);
        void Delete(string id);
    }

    public interface ISupportSimpleLogListener
    {
        void SetListener(Action<eLogLevel, string> listener);
    }

    public interface ICachedItem
    {
        DateTime CreatedAt { get; }
        string Data { get; }
    }

    public interface ICache
    {
        void ClearCache();
        /// <summary>
        /// Deletes the entries whose key matches the pattern (and older than ifOlderThan when given);
        /// returns how many were deleted.
        /// </summary>
        int ClearCache(string searchPattern, TimeSpan? ifOlderThan);
        void SaveToCache(string key, string data);
        bool DeleteCacheItemIfOlderThan(string key, TimeSpan deleteIfOlderThan);
        string GetFromCache(string key);
        ICachedItem GetCachedItem(string key);
    }

    public interface ISettingsReader
    {
        IEnumerable<string> GetAllKeys();
        object GetSetting(string key);
        object GetSetting(string key, object defaultValue);
    }

    public interface ISettingsStorer : ISettingsReader
    {
        void SaveSetting(string key, object obj);
        void DeleteSetting(string key);
        void DeleteAllSettings();
    }

    public interface IEncryptedSettingsStorer : ISettingsStorer
    {
        object GetEncryptedSetting(string key);
        object GetEncryptedSetting(string key, object defaultValue);
        void SaveEncryptedSetting(string key, object obj);
    }

    /// <summary>
    /// Values describing one API call (table, page...), written as columns of the usage log.
    /// </summary>
    public class TrackingInfo : IEnumerable<string>
    {
        private readonly List<string> _values = new List<string>();

        public TrackingInfo(params string[] values)
        {
            _values.AddRange(values);
        }

        public static TrackingInfo Table(string parentName, string tableName = null)
        {
            return new TrackingInfo(parentName, tableName ?? "");
        }

        /// <summary>
        /// A call that is not part of a table, e.g. the sign-in's ConvertCodeToToken.
        /// </summary>
        public static TrackingInfo Operation(string operationName)
        {
            return new TrackingInfo(operationName);
        }

        public static TrackingInfo Operation(string operationName, string extraInfo)
        {
            return new TrackingInfo(operationName, extraInfo ?? "");
        }

        public static TrackingInfo TableAndPage(string tableName, int page)
        {
            return new TrackingInfo(tableName, "page " + page);
        }

        /// <summary>
        /// The same call, told apart as the given attempt (e.g. "Attempt 2").
        /// </summary>
        public TrackingInfo AddAttempt(string attempt)
        {
            return new TrackingInfo(_values.Concat(new[] { attempt }).ToArray());
        }

        public static TrackingInfo OperationAndPage(string operationName, int page, string extraInfo)
        {
            return new TrackingInfo(operationName, "page " + page, extraInfo);
        }

        public static TrackingInfo TablePageAndAttempt(string tableName, int page, string attempt)
        {
            return new TrackingInfo(tableName, "page " + page, attempt);
        }

        public IEnumerator<string> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static TrackingInfo TableAndPage(string tableName, int page, string extraInfo)
        {
            return new TrackingInfo(tableName, "page " + page, extraInfo);
        }
    }

    /// <summary>
    /// More about an API call, as one value of its TrackingInfo: the parts joined by spaces.
    /// </summary>
    public static class ExtraInfo
    {
        public static string Create(params string[] parts) => string.Join(" ", parts);
    }

    public interface IAPIUsageTracker
    {
        void TrackAPICall(DateTime start, TrackingInfo trackingInfo);
    }

    public interface IEncryptor
    {
        string GenerateNonce(int numberOfCharacters);
        string Base64SHA1Digest(string input);
        string Hash(string input);
        string Encrypt(string data);
        string Decrypt(string data);
    }

    /// <summary>
    /// Values kept in memory for the life of the program, shared by the requests of one scope.
    /// </summary>
    public interface IInMemoryStore
    {
        /// <summary>
        /// The value stored under key, created by create on first use.
        /// </summary>
        T Get<T>(string key, Func<T> create);

        /// <summary>
        /// The same, keyed by the value's type.
        /// </summary>
        T Get<T>(Func<T> create);
    }

    /// <summary>
    /// Keeps small values as text beyond the life of one object (in the integrated host, of one process).
    /// </summary>
    public interface ISerialisationService
    {
        /// <summary>
        /// Null when nothing is kept under key.
        /// </summary>
        string Load(string key);
        void Save(string key, string value);

        SerialisationServiceResult<T> GetObject<T>(string key);
        void SaveObject<T>(string key, T value);
        void RemoveObject<T>(string key);
    }

    public interface IDataHelper
    {
        void RemoveColumns(DataTable dt, params string[] colNames);
        void EnsureTableHasColumns(DataTable dt, params string[] colNames);
        DataTable CreateDataTable(IEnumerable<Selector> sels, bool addDefaultRow = false);
        DataTable CreateEmptyDataTable(params string[] colNames);
        void SetKnownColumnTypes(DataTable dt, Dictionary<string, DataTypeInfo> columnNameToDataTypeInfo);
        XmlDocument ConvertJsonToXml(string json, Func<string, string> troublesomeJSONKeyPatcher = null);
        string ConvertToJsonObject(string json, string jsonProp);
        string EncodeJsString(string s);
        DataTable ConvertJsonToDataTable(string json, Func<string, string> troublesomeJSONKeyPatcher);
        DataTable ConvertJsonToDataTable(string json, string xPathToTable, Func<string, string> troublesomeJSONKeyPatcher = null);
        DataTable ConvertXmlDocToDataTable(XmlDocument doc);
        DataTable ConvertToDataTable(XmlNodeList nodeList);
        DataTable ConvertToDataTable(IEnumerable<XmlNode> nodes);
        DataTable ConvertToDataTable(XmlNodeList nodeList, IEnumerable<Selector> cols, XmlNamespaceManager xmlNamespaceManager = null);
        DataTable ConvertToDataTable(IEnumerable<XmlNode> nodes, IEnumerable<Selector> cols, XmlNamespaceManager xmlNamespaceManager = null);
        DataTable FlattenToDataTable(IEnumerable<XmlNode> nodes);
        void SetAllRowValues(DataTable dt, string columnName, object columnValue);
        DataTable ConvertDelimitedFileToDataTable(string contents, string fieldDelimiter, bool includesHeaderRow, bool runMonoSafeSimpleVersion);
    }
}
