using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace APIConnectorInterfaces
{
    /// <summary>
    /// Names, messages and parameter names shared by the engine, the web host and the connectors.
    /// </summary>
    public static class CONSTS
    {
        public const string ProductName = "TorleNor";
        public const string ProductNameNoSpaces = "TorleNor";
        public const string SupportLink = "support@torlenor.invalid";
        public const string ConnectorsSubDirectory = "Connectors";
        public const string StartupLogFile = "StartupLog.txt";
        public const string ServiceStartupLogFile = "ServiceStartupLog.txt";
        /// <summary>
        /// The folder, under the program's own, that holds its settings files.
        /// </summary>
        public const string SettingsRoot = "Settings";
        public const string RAW_Table_Column_Name = "RawData";
        /// <summary>
        /// The most rows a table fetches for a preview.
        /// </summary>
        public const int SENSE_PREVIEW_ROW_LIMIT = 20;

        /// <summary>
        /// The program's own page where an OAuth2 sign-in returns with its code.
        /// </summary>
        public static string GARVOVEX_REDIRECT_URL_v2 => Helpers.Injected.BaseUrlResolver() + "/oauth2/redirect";

        /// <summary>
        /// The notes of a connector's CanAuthenticate table, with a link to revoke its access when there is one.
        /// </summary>
        public static string BUILD_CAN_AUTH_DESCRIPTION(string revokeAccessUrl)
        {
            return "Says in one row whether the connector can connect with the credentials given." +
                (string.IsNullOrEmpty(revokeAccessUrl) ? "" : $" <a href='{revokeAccessUrl}' target='_blank'>Revoke access</a>.");
        }

        // Startup failures that BaseBootstrap recognises by their exact text.
        public const string LICENCE_TIME_LIMIT_EXCEEDED = "The licence time limit of this version has been exceeded.";
        public const string EULA_NOT_ACCEPTED = "The licence agreement has not been accepted.";
        public const string MULTIPLE_INSTANCES_NOT_PERMITTED = "Multiple instances are not permitted.";

        /// <summary>
        /// Header names whose values never go into logs or error reports.
        /// </summary>
        public static readonly string[] SENSITIVE_HTTP_HEADERS = { "Authorization", "Proxy-Authorization", "Cookie", "Set-Cookie", "X-AYLIEN-TextAPI-Application-Key" };

        /// <summary>
        /// The ids of every connector that may be loaded.
        /// </summary>
        public static readonly string[] WHITELISTED_CONNECTOR_IDs =
        {
            "AmazonConnector", "AYLIEN_NewsConnector", "AYLIEN_SentimentConnector", "BitlyConnector", "BlueYonderConnector",
            "GoogleDFAConnector", "FacebookFanPagesConnector", "AdobeAnalyticsConnector", "MailboxIMAPConnector", "HelperConnector",
            "TextAnalyser_WatsonConnector", "GooglePredictionConnector", "TextAnalyser_AlchemyConnector", "TextAnalyser_RepustateConnector",
            "TwitterConnector", "YouTubeConnector", "TextAnalyser_MeaningCloudConnector", "JIRAConnector", "SurveyMonkeyConnector",
            "YouTubeAnalyticsConnector", "DropboxConnector", "TextAnalyser_RegExConnector", "SugarCRMConnector", "SlackConnector",
            "BoxConnector", "FacebookInsightsConnector", "MongoDBConnector", "GoogleAnalyticsConnector", "FileTransferConnector",
            "GitHubConnector", "GoogleAdSenseConnector", "GoogleAdWordsConnector", "GoogleBigQueryConnector", "GoogleCalendarConnector",
            "GoogleDFPConnector", "GoogleDriveConnector", "GoogleSearchConsoleConnector", "KloutConnector", "MailboxPOP3Connector",
            "MailChimpConnectorV2", "MSCRMConnector", "NotificationConnector", "ODataConnector", "Office365Connector", "OneDriveConnector",
            "OneDriveConnectorV2", "Outlook365Connector", "StravaConnector", "TextAnalyser_SaploConnector", "TextAnalyser_Sentiment140Connector",
            "WebConnector",
        };

        public static class FormatStrings
        {
            public const string DATE_TIME_FORMAT_STRING = "yyyy-MM-dd HH:mm:ss";
            public const string DATE_TIME_FORMAT_STRING_WITH_MS = "yyyy-MM-dd HH:mm:ss.fff";
            public const string UNAMBIGUOUS_DATE_TIME_FORMAT_STRING = "dd MMM yyyy HH:mm:ss";
            public const string UNAMBIGUOUS_DATE_FORMAT_STRING = "dd MMM yyyy";
            /// <summary>
            /// The Graph API's times, e.g. 2011-02-14T13:01:55+0000.
            /// </summary>
            public const string FB_TIMESTAMP = "yyyy-MM-dd'T'HH:mm:ss+0000";
            /// <summary>
            /// ISO 8601 in UTC, e.g. 2017-06-12T19:48:20Z.
            /// </summary>
            public const string DATE_TIME_FORMAT_STRING_WITH_ZULU = "yyyy-MM-ddTHH:mm:ssZ";
            public const string TIME_24_HOUR = "HH:mm:ss";
        }

        /// <summary>
        /// Query string parameters that the engine reads itself; connectors never see them as inputs.
        /// </summary>
        public static class ReservedParameterNames
        {
            public const string table = "table";
            public const string format = "format";
            public const string appID = "appID";
            public const string noCache = "noCache";
            public const string loadAccessToken = "loadAccessToken";
            public const string clearcache = "clearcache";
            public const string clearcache_searchPattern = "clearcache_searchPattern";
            public const string clearcache_ageInHours = "clearcache_ageInHours";
            public const string processParamsSync = "processParamsSync";
            public const string processParamsParallel = "processParamsParallel";
            public const string processParamsAsync_OBSOLETE = "processParamsAsync";
            public const string processParamsBatch = "processParamsBatch";
            public const string processParamsAuto = "processParamsAuto";
            public const string maxThreadsForParallelRequest = "maxThreadsForParallelRequest";
            public const string rowKey = "rowKey";
            public const string rowKey1 = "rowKey1";
            /// <summary>
            /// Names what a table stores for a linked table asked later with the same stamp.
            /// </summary>
            public const string requestStamp = "requestStamp";
            public const string rowKey2 = "rowKey2";
            public const string rowKey3 = "rowKey3";
            public const string ensureColumns = "ensureColumns";
            public const string filterColumns = "filterColumns";
            public const string errorResponseFormat = "errorResponseFormat";
            /// <summary>
            /// "development" in a preview of the config app asks for made-up values.
            /// </summary>
            public const string scriptMode = "scriptMode";
        }

        public static class WellKnownSettingsKeys
        {
            public const string OAUTH2_ENCRYPTED_REFRESH_TOKEN = "encrypted_refresh_token";
            public const string OAUTH2_ENCRYPTED_ACCESS_TOKEN = "OAUTH2_ENCRYPTED_ACCESS_TOKEN";
        }

        /// <summary>
        /// The status column's value for a row that was fetched without error.
        /// </summary>
        public const string STATUS_OK = "OK";
        /// <summary>
        /// Columns telling whether a row came from the connector's cache, and when it was cached.
        /// </summary>
        public const string COL_NAME_DalnebexFromCache = "DalnebexFromCache";
        public const string COL_NAME_DalnebexCachedAt = "DalnebexCachedAt";

        /// <summary>
        /// The connection check table's name.
        /// </summary>
        public const string CAN_AUTH_TABLE_NAME = "CanAuthenticate";

        /// <summary>
        /// The kinds of input a host integrated in Sense may show for a parameter instead of its own.
        /// </summary>
        public static class CustomSensePropertyTypes
        {
            /// <summary>A box that searches the connector's items as the user types.</summary>
            public const string dalnebexSearchControl = "dalnebexSearchControl";
        }
    }

    /// <summary>
    /// Ordered by severity: a logger writes an entry when its level is at or above the configured one.
    /// </summary>
    public enum eLogLevel
    {
        Trace,
        Info,
        Warn,
        Error,
        WARN = Warn,
        ERROR = Error,
    }

    /// <summary>
    /// Name/value pairs attached to a log entry or an exception.
    /// </summary>
    public class AdditionalInfo : IEnumerable<KeyValuePair<string, object>>
    {
        public const string KEY_REQUEST_START = "RequestStart";
        public const string KEY_REQUEST_URL_DECODED = "RequestUrl";
        public const string KEY_LOAD_ACCESS_TOKEN = "LoadAccessToken";
        public const string KEY_CONNECTOR_ID = "ConnectorId";
        public const string KEY_APPID = "AppId";
        public const string KEY_IGNORE_CACHE = "IgnoreCache";
        public const string KEY_TABLE = "Table";
        public const string KEY_REQUEST_ISRAW = "IsRaw";
        public const string KEY_REQUEST_FORMAT = "Format";
        public const string KEY_REQUEST_PARAMSPATH = "ParamsPath";
        public const string KEY_REQUEST_MODE = "Mode";
        public const string KEY_USER_AGENT = "UserAgent";
        public const string KEY_USERIP = "UserIP";

        private readonly List<KeyValuePair<string, object>> _items = new List<KeyValuePair<string, object>>();

        public AdditionalInfo Add(string key, object value)
        {
            _items.Add(new KeyValuePair<string, object>(key, value));
            return this;
        }

        /// <summary>
        /// With replaceExisting, an item already kept under key is dropped first.
        /// </summary>
        public AdditionalInfo Add(string key, object value, bool replaceExisting)
        {
            if (replaceExisting)
            {
                _items.RemoveAll(kv => kv.Key == key);
            }
            return Add(key, value);
        }

        /// <summary>
        /// Pairs are given flat: key, value, key, value...
        /// </summary>
        public static AdditionalInfo FromKeyValuePairArray(params object[] keysAndValues)
        {
            var ai = new AdditionalInfo();
            for (var i = 0; i + 1 < keysAndValues.Length; i += 2)
            {
                ai.Add(Convert.ToString(keysAndValues[i]), keysAndValues[i + 1]);
            }
            return ai;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The XML form of a log entry: one element per entry, written one per line by the file loggers
    /// and turned into the error page by the web server.
    /// </summary>
    public static class XmlLogEntry
    {
        public static XElement GetXmlVersionOfLog(eLogLevel level, object sender, string msg, Exception excp, string id, AdditionalInfo additionalInfo)
        {
            var xml = new XElement("LogEntry",
                new XAttribute("Level", level.ToString().ToUpperInvariant()),
                new XAttribute("Time", DateTime.Now.EXT_ToStringInvariant(CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_MS)));
            if (id != null) xml.Add(new XAttribute("ID", id));
            var source = sender as Type ?? sender?.GetType();
            xml.Add(new XElement("Source", sender is string ? (string)sender : source?.FullName ?? ""));
            xml.Add(new XElement("Message", Helpers.Xml.CleanInvalidXmlChars(msg ?? "")));
            if (excp != null)
            {
                xml.Add(new XElement("ExceptionMessage", Helpers.Xml.CleanInvalidXmlChars(excp.Message)));
                var wed = HTTP_and_Authorisation.WebExceptionDetails.FindAndParseWebException(excp);
                if (wed != null)
                {
                    xml.Add(new XElement("WebExcp", Helpers.Xml.CleanInvalidXmlChars(wed.GetAsSummaryString())));
                    if (!string.IsNullOrEmpty(wed.ResponseText)) xml.Add(new XElement("WebResponse", Helpers.Xml.CleanInvalidXmlChars(wed.ResponseText)));
                }
                xml.Add(new XElement("Exception", Helpers.Xml.CleanInvalidXmlChars(excp.ToString())));
            }
            foreach (var ai in (IEnumerable<KeyValuePair<string, object>>)additionalInfo ?? Enumerable.Empty<KeyValuePair<string, object>>())
            {
                xml.Add(new XElement("Info", new XAttribute("Key", ai.Key), Helpers.Xml.CleanInvalidXmlChars(Convert.ToString(ai.Value) ?? "")));
            }
            return xml;
        }
    }
}
