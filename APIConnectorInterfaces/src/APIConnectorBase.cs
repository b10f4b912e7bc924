using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;

namespace APIConnectorInterfaces
{
    /// <summary>
    /// The base class of every connector. The engine makes one per connector and user, calls
    /// Initialise (which builds the table set) and then OnRequestTable for each request.
    /// </summary>
    public abstract class APIConnectorBase : IAPIConnector, IRequireACache
    {
        private const string HELP_ID_PREFIX = "helpid:";
        private const string HELP_ROOT_URL = "https://help.torlenor.invalid/";

        /// <summary>
        /// Turns "helpid:Some_Page" into the URL of that help page; other text is returned as it is.
        /// </summary>
        public static string ConvertHelpIdToURL(string helpId)
        {
            if (helpId != null && helpId.StartsWith(HELP_ID_PREFIX, StringComparison.OrdinalIgnoreCase))
            {
                return HELP_ROOT_URL + helpId.Substring(HELP_ID_PREFIX.Length);
            }
            return helpId;
        }

        /// <summary>
        /// The tables, made by PopulateTableSet.
        /// </summary>
        protected TableSet tableSet;

        /// <summary>
        /// The class name: the connector's DLL and folder are named after it.
        /// </summary>
        public string ConnectorId => GetType().Name;

        public virtual string Name => ConnectorId;

        public virtual string HelpUrl => "";

        /// <summary>
        /// The version of the service's API the connector calls, e.g. "v3".
        /// </summary>
        public virtual string APIVersion => "";

        /// <summary>
        /// False gives the connector a cache that keeps nothing.
        /// </summary>
        public virtual bool NeedCache => false;

        protected IAPIConnectorServices HostServices { get; private set; }
        protected IDataHelper DataHelper => HostServices.DataHelper;
        protected IEncryptor Encryptor => HostServices.Encryptor;
        protected ICache Cache => HostServices.Cache;
        protected ILogger Logger => HostServices.Logger;
        /// <summary>
        /// Shared by every user of the connector, e.g. a call throttler per account.
        /// </summary>
        protected IInMemoryStore ConnectorScopedInMemoryStore => HostServices.ConnectorWideInMemoryStore;

        public abstract ePriceBand GetPriceBand();

        public void Initialise(IAPIConnectorServices services)
        {
            HostServices = services;
            tableSet = new TableSet();
            OnInit();
            PopulateTableSet(tableSet);
        }

        public TableSet GetTableSet() => tableSet;

        protected abstract void PopulateTableSet(TableSet ts);

        /// <summary>
        /// Refuses a table whose special requirements the request does not meet, lets the connector
        /// tweak the query, then hands the request to onRequestTable.
        /// </summary>
        public void OnRequestTable(RequestPackage r)
        {
            var table = tableSet.Find(r.TableName);
            if (table != null && table.SpecialTableRequirements.Contains(eSpecialTableRequirement.NoSense) && HostServices.Environment.IsRunningIntegratedInSense)
            {
                throw new APIConnectorException($"Table {table.Name} is not available in Sense.", this);
            }
            if (table != null && table.SpecialTableRequirements.Contains(eSpecialTableRequirement.OnlyOnLocalhost) && !IsLocal(r.AdditionalRequestInfo?.UserHostAddress))
            {
                throw new APIConnectorException($"Table {table.Name} can only be requested from this machine.", this);
            }
            TweakQueryStringParameters(r.TableName, r.QueryParams);
            onRequestTable(r);
        }

        public abstract void onRequestTable(RequestPackage r);

        /// <summary>
        /// Changes the query of a request before its parameters are read.
        /// </summary>
        protected virtual void TweakQueryStringParameters(string tableName, NameValueCollection queryParams)
        {
        }

        protected void TrackAPICall(DateTime start, TrackingInfo trackingInfo)
        {
            HostServices.APICallTracker.TrackAPICall(start, trackingInfo);
        }

        /// <summary>
        /// Load-script lines (see GetAdditionalFieldsHelper) deriving more fields from a column, e.g. a
        /// date from a timestamp; null for none.
        /// </summary>
        public virtual string[] GetAdditionalFields(string tableName, string columnName, string qualifier) => null;

        /// <summary>
        /// The addresses the connector calls, for firewalls and proxies; null when not listed.
        /// </summary>
        public virtual IRequiredPermissions GetRequiredPermissions() => null;

        public virtual IEnumerable<UsefulLink> GetAPIDocs() => Enumerable.Empty<UsefulLink>();
        public virtual IEnumerable<UsefulLink> GetAPIChangeLog() => Enumerable.Empty<UsefulLink>();
        public virtual IEnumerable<UsefulLink> GetAPIStatusPage() => Enumerable.Empty<UsefulLink>();
        public virtual IEnumerable<UsefulLink> GetAPITermsOfUse() => Enumerable.Empty<UsefulLink>();
        public virtual string GetRSSFeedForAPI() => null;

        /// <summary>
        /// Where a user withdraws the connector's access to the account; null when the service has no such page.
        /// </summary>
        public virtual string GetRevokeAccessURL() => null;

        /// <summary>
        /// An HTML link opening in a new window, for table notes.
        /// </summary>
        protected string buildLink(string url, string text)
        {
            return $"<a href='{url}' target='_blank'>{text}</a>";
        }

        /// <summary>
        /// No address (a request not made over the network) counts as local.
        /// </summary>
        private static bool IsLocal(string userHostAddress)
        {
            IPAddress ip;
            return string.IsNullOrEmpty(userHostAddress) || (IPAddress.TryParse(userHostAddress, out ip) && IPAddress.IsLoopback(ip));
        }

        /// <summary>
        /// Labels shown beside the connector, e.g. "Deprecated"; none by default.
        /// </summary>
        public virtual IEnumerable<string> Tags => Enumerable.Empty<string>();

        /// <summary>
        /// The day the service retires the API version the connector calls; null when none is known.
        /// </summary>
        public virtual DateTime? SunsetDate => null;

        /// <summary>
        /// The connector's attribute name in the licence file; null when it has none.
        /// </summary>
        public virtual string LefAttributeName => null;

        /// <summary>
        /// Shared by the requests of one user of the connector.
        /// </summary>
        protected IInMemoryStore ConnectorAndUserScopedInMemoryStore => HostServices.ConnectorAndUserScopedInMemoryStore;

        /// <summary>
        /// The connector's saved settings.
        /// </summary>
        protected ISettingsStorer Settings => HostServices.Settings;

        /// <summary>
        /// Writes the connection check's one row (authenticated, error_message): "true" when check
        /// returns null, else "false" with the message it returns or the message of what it throws.
        /// </summary>
        protected void WriteStandardAuthTable(RequestPackage r, Func<string> check)
        {
            string error;
            try
            {
                error = check();
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            using (var dt = DataHelper.CreateEmptyDataTable("authenticated", "error_message"))
            {
                dt.Rows.Add(error == null ? "true" : "false", error ?? "NA");
                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Whether the connector wants an OtherData table beside its own; the framework adds none.
        /// </summary>
        public virtual bool AutomaticallyAddOtherDataTable() => false;

        /// <summary>
        /// Runs an API call and tracks it as started now.
        /// </summary>
        protected T TrackAPICall<T>(Func<T> apiCall, TrackingInfo trackingInfo)
        {
            var start = DateTime.Now;
            var result = apiCall();
            TrackAPICall(start, trackingInfo);
            return result;
        }

        /// <summary>
        /// Sets up the connector's own state once, when it is initialised, before its tables are made.
        /// </summary>
        protected virtual void OnInit()
        {
        }

        /// <summary>
        /// The answer to a request for data that the connector does not fetch yet.
        /// </summary>
        protected string GetContactUsMessage()
        {
            return $"{Name} does not fetch this data yet. Please contact us at {CONSTS.SupportLink} if you would like it to.";
        }

        /// <summary>
        /// A line about the connector shown beside its name; none by default.
        /// </summary>
        public virtual string Description => "";

        /// <summary>
        /// In a preview inside Sense, the smaller of maxResults and the preview row limit (the limit
        /// when maxResults is null); elsewhere maxResults as it is.
        /// </summary>
        protected int? GetMinIfRunningInSensePreview(eEnvironment environment, int? maxResults)
        {
            if (environment != eEnvironment.SensePreview || !HostServices.Environment.IsRunningIntegratedInSense)
                return maxResults;
            return maxResults == null ? CONSTS.SENSE_PREVIEW_ROW_LIMIT : Math.Min(CONSTS.SENSE_PREVIEW_ROW_LIMIT, maxResults.Value);
        }

        /// <summary>
        /// An HTML link for table notes, opening in a new window when newWindow is set.
        /// </summary>
        protected string buildLink(string url, string text, bool newWindow)
        {
            return newWindow ? buildLink(url, text) : $"<a href='{url}'>{text}</a>";
        }

        /// <summary>
        /// The service's limits on calls; null when the connector states none.
        /// </summary>
        public virtual APIQuotaInfo GetAPIQuotaInfo() => null;

        /// <summary>
        /// Runs an API call that returns nothing and tracks it as started now.
        /// </summary>
        protected void TrackAPICall(Action apiCall, TrackingInfo trackingInfo)
        {
            var start = DateTime.Now;
            apiCall();
            TrackAPICall(start, trackingInfo);
        }
    }
}
