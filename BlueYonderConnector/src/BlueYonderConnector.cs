/*
 * Exposes a demand-prediction web service as a connector with a DemandPredictions table and, only
 * when running integrated, a CanAuthenticate connection-check table. PopulateTableSet must run
 * first: it declares the parameters and tables and hooks the HTTP helper's request event. Then
 * onRequestTable copies the validated parameter values into an Inputs object, which travels
 * through writeTable into @get. @get builds the query URL and reads the cache by a hashed key. On
 * a cache miss it fetches, throttled by a minimum spacing and a semaphore shared across all
 * instances. The same Inputs object is passed as HTTP request state, so the event handler can add
 * credentials and a versioned Accept header, and the returned XML's Prediction nodes become rows.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Xml;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Helpers;

namespace BlueYonderConnector
{
    class BlueYonderConnector : APIConnectorBase
    {
        /// <summary>
        /// Limits the missing-filter warning to at most once per connector instance; onRequestTable
        /// sets it after logging.
        /// </summary>
        private bool _hasLoggedOnce = false;
        private ParameterSimple pTenantID;
        private ParameterSimple pLocationID;
        private ParameterSimple pProductID;
        private ParameterSimple pUserName;
        private ParameterSimple pPassword;
        private ParameterSimple pBaseUrl;
        private ParameterSimple pVersion;
        private ParameterSimple pPredictionDay;
        /// <summary>
        /// Per-request snapshot of parameter values, filled inside the thread-safe validation
        /// callback so later steps never read the shared parameter objects; it is also the state
        /// object handed to the HTTP helper.
        /// </summary>
        private class Inputs
        {
            internal string pTenantID;
            internal string pLocationID;
            internal string pProductID;
            internal string pUserName;
            internal string pPassword;
            internal string pBaseUrl;
            internal string pVersion;
            internal DateTime? pPredictionDay;
        }

        private IHttpHelper _http;

        private readonly TimeSpan SPACING = TimeSpan.FromMilliseconds(20);
        private DateTime _lastRun = DateTime.Now;
        /// <summary>
        /// Static, so at most three HTTP fetches run at once across every instance of this
        /// connector.
        /// </summary>
        private static readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(3);

        public override string Name => "Garvovex Blue Yonder Connector";
        public override string HelpUrl => "";
        /// <summary>
        /// Prefix of every cache key; changing it makes previously cached responses unreachable.
        /// </summary>
        private const string CACHE_VERSION = "1.0_";
        private const string DEFAULT_VERSION = "1.14.7";
        private const string DEFAULT_BASE = "https://secure.blue-yonder.com/forward/demand/c03/retrieval/";

        public override bool NeedCache => true;

        public override IEnumerable<string> Tags => new[] { "Deprecated" };

        protected override void PopulateTableSet(TableSet ts)
        {
            // HTTP setup.
            _http = HostServices.GetHttpHelper();
            // Every request made through _http passes through this handler, which reads
            // credentials and version from the Inputs passed as state to Get.
            _http.ConfigureRequest += _http_ConfigureRequest;

            // Inputs.
            pBaseUrl = new ParameterSimple("BaseURL") { Label = "Base URL", Notes = "e.g. https://secure.blue-yonder.com/forward/demand/c03/retrieval/" };
            pBaseUrl.ParameterMode = eInputParameterMode.Required;
            pBaseUrl.Type = eInputParameterType.String;
            pBaseUrl.IsConnectionParam = true;
            // Both rules receive the integrated-environment flag, so their checks may differ by
            // host.
            pBaseUrl.AddValidationRule(new HttpHttpsValidationRule(HostServices.Environment.IsRunningIntegratedInSense));
            pBaseUrl.AddValidationRule(new BlockLocalhostUrlValidationRule(HostServices.Environment.IsRunningIntegratedInSense));

            pVersion = new ParameterSimple("Version") { Label = "Interface Version", Notes = "e.g. 1.14.7" };
            pVersion.ParameterMode = eInputParameterMode.Required;
            pVersion.Type = eInputParameterType.String;
            pVersion.UiType = eParameterExUIType.List;
            pVersion.IsConnectionParam = true;
            // DEFAULT_VERSION is the only offered value; the chosen value ends up in the Accept
            // header's media type.
            pVersion.SetPossibleValues(DEFAULT_VERSION);

            pUserName = new ParameterSimple("UserName") { Label = "User Name" };
            pUserName.ParameterMode = eInputParameterMode.Required;
            pUserName.Type = eInputParameterType.String;
            pUserName.IsConnectionParam = true;

            pPassword = new ParameterSimple("Password") { Label = "Password" };
            pPassword.ParameterMode = eInputParameterMode.Required;
            pPassword.Type = eInputParameterType.String;
            pPassword.UiType = eParameterExUIType.Password;
            pPassword.Encrypted = true;
            pPassword.IsConnectionParam = true;

            pTenantID = new ParameterSimple("TenantID") {Label = "Tenant ID"};
            pTenantID.ParameterMode = eInputParameterMode.Required;
            pTenantID.Type = eInputParameterType.String;
            pTenantID.IsConnectionParam = true;

            // LocationID and ProductID are not connection parameters, so they can vary per table
            // request; @get adds each as a query filter only when non-empty.
            pLocationID = new ParameterSimple("LocationID") { Label = "Location ID", Notes = $"It is recommended you specify either this or the Product ID.{Environment.NewLine}See the docs for more information on how to optimise your requests." };
            pLocationID.ParameterMode = eInputParameterMode.Optional;
            pLocationID.Type = eInputParameterType.String;

            pProductID = new ParameterSimple("ProductID") {Label = "Product ID", Notes = $"It is recommended you specify either this or the Location ID.{Environment.NewLine}See the docs for more information on how to optimise your requests."};
            pProductID.ParameterMode = eInputParameterMode.Optional;
            pProductID.Type = eInputParameterType.String;

            // A null value leaves PredictionDay out of the query, which requests the full horizon.
            pPredictionDay = new ParameterSimple("PredictionDay") { Label = "Prediction Day", Notes = "Leave empty for full prediction horizon. You can also enter a date in the past." };
            pPredictionDay.ParameterMode = eInputParameterMode.Optional;
            pPredictionDay.Type = eInputParameterType.Date;

            // For Garvovex only - used to check the connection settings can authenticate OK.
            if (HostServices.Environment.IsRunningIntegratedInSense)
            {
                // Requires only the connection parameters; its check delegate does nothing, and
                // writeTable answers it with an empty table named NA.
                ts.AddTableDefinition("CanAuthenticate")
                   .AsRequired(pBaseUrl, pVersion, pUserName, pPassword, pTenantID)
                   .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()))
                   .SetIsConnectionCheckTable(dt => { });
            }

            // The connection parameters form the required set; the three filters form the optional
            // one.
            ts.AddTableDefinition("DemandPredictions")
                .SetNotes("Generates either a full horizon of predictions (if no date is specified) or a prediction for the specified date.<br /><br />It is recommended that you specify at least a Product or Location ID.<br /><br />Note that you can also specify a date in the past to retrieve it's historical prediction.")
                .AddParameterSets(ParameterSetCreator.Required(pBaseUrl, pVersion, pUserName, pPassword, pTenantID), ParameterSetCreator.Optional(pLocationID, pProductID, pPredictionDay));
        }

        private static void _http_ConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            Inputs i = e.State as Inputs;

            e.SetBasicAuthentication(i.pUserName, i.pPassword);
            e.WebRequest.Accept = $"application/com.blue-yonder-v{i.pVersion}+xml";
        }

        public override void onRequestTable(RequestPackage r)
        {
            Inputs i = new Inputs();

            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                i.pTenantID = pTenantID.CurrentValue;
                i.pLocationID = pLocationID.CurrentValue;
                i.pProductID = pProductID.CurrentValue;
                i.pUserName = pUserName.CurrentValue;
                i.pPassword = pPassword.CurrentValue;
                i.pBaseUrl = pBaseUrl.CurrentValue;
                // Appending the slash lets @get concatenate the resource name directly, so a base
                // ending in "retrieval" becomes "retrieval/".
                if (!i.pBaseUrl.EndsWith("/")) { i.pBaseUrl += "/"; }
                i.pVersion = pVersion.CurrentValue;
                i.pPredictionDay = pPredictionDay.CurrentValueAsDate();
            });

            // Warns only in the script environment when neither filter is set.
            if (r.Environment == eEnvironment.GarvovexScript && string.IsNullOrEmpty(i.pLocationID) && string.IsNullOrEmpty(i.pProductID) && !_hasLoggedOnce)
            {
                Logger.Warn(this, $"It is recommended you specify at least a Product ID or a Location ID for efficient usage of the API. We would recommend you contact Blue Yonder for optimum guidance on this.");
                _hasLoggedOnce = true;
            }

            writeTable(r, r.TableName, i);
        }

        private void writeTable(RequestPackage r, string tbl, Inputs i)
        {
            // The table name selects the output; any other name throws the unsupported-table
            // exception.
            switch (tbl)
            {
                case "CanAuthenticate":
                    r.WriteSingle(DataHelper.CreateEmptyDataTable("NA"));
                    break;
                case "DemandPredictions":
                    string predictions = @get(i, r);
                    XmlDocument xmlDocument = Xml.CreateSafeXmlDocument();
                    xmlDocument.LoadXml(predictions);
                    // Each Prediction element under the DemandPredictions root becomes one row;
                    // the table is disposed once written.
                    using (DataTable dt = DataHelper.ConvertToDataTable(xmlDocument.SelectNodes("DemandPredictions/Prediction")))
                    {
                        r.WriteSingle(dt);
                    }
                    break;
                default:
                    throw new APIConnectorUnsupportedTableException(this, tbl);
            }
        }

        public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
        {
            // Only the PredictionDay column gets an extra date field in YYYY-MM-DD form; every
            // other column gets null.
            if (columnName == "PredictionDay")
            {
                return new string[] { GetAdditionalFieldsHelper.Date("PredictionDay", "YYYY-MM-DD", qualifier, columnName) };
            }
            return null;
        }

        internal static string FormatDate(DateTime dt)
        {
            // Invariant formatting keeps the query value independent of the current culture.
            return dt.EXT_ToStringInvariant("yyyy-MM-dd");
        }

        private string @get(Inputs i, RequestPackage r)
        {
            // Values are URL-encoded, and optional filters follow TenantID in a fixed order; e.g.
            // tenant T1 and product A1 with no date give
            // "DemandPredictions?TenantID=T1&ProductID=A1" after the base URL.
            string url = $"{i.pBaseUrl}DemandPredictions?TenantID={Web.UrlEncode(i.pTenantID)}";
            if (!string.IsNullOrEmpty(i.pLocationID))
            {
                url += $"&LocationID={Web.UrlEncode(i.pLocationID)}";
            }
            if (!string.IsNullOrEmpty(i.pProductID))
            {
                url += $"&ProductID={Web.UrlEncode(i.pProductID)}";
            }
            if (i.pPredictionDay != null)
            {
                url += $"&PredictionDay={Web.UrlEncode(FormatDate(i.pPredictionDay.Value))}";
            }

            // Build up cache key.
            string key = url + i.pVersion;
            // If we are not looking for historical data, include the current date in the cache key.
            if (i.pPredictionDay == null || i.pPredictionDay.Value >= DateTime.Today) { key += DateTime.Today.EXT_ToStringInvariant("yyyyMMdd"); } // We include today in our cache key so if they run load script tomorrow, the cache is fresh.
            // Hashing gives a fixed-length key regardless of URL length.
            string cacheKey = $"{CACHE_VERSION}_{Util.Sha1HashNotSecure(key)}";

            // Get from cache.
            string resp = Cache.GetFromCache(cacheKey);
            if (string.IsNullOrEmpty(resp))
            {
                // Elapsed time since the last fetch minus the 20 ms gap; e.g. a fetch 5 ms ago
                // gives -15, so the thread sleeps 15 ms. At first use _lastRun holds the
                // construction time.
                double spacing = (DateTime.Now - _lastRun - SPACING).TotalMilliseconds;
                if (spacing < 0)
                {
                    // The cast truncates fractional milliseconds before negating, so the sleep may
                    // be up to one millisecond short.
                    Thread.Sleep(-1 * (int)spacing);
                }
                try
                {
                    _semaphoreSlim.Wait();
                    resp = _http.Get(url, i);
                    // Updated only when Get returns; if Get throws, the previous timestamp stays.
                    _lastRun = DateTime.Now;
                }
                finally
                {
                    _semaphoreSlim.Release();
                }

                // Empty response is written for no data, and therefore we don't want to cache it
                XmlDocument doc = Xml.CreateSafeXmlDocument();
                doc.LoadXml(resp);
                // A root with empty inner XML means no predictions; leaving it uncached makes the
                // next identical request call the service again.
                if (doc.SelectSingleNode("DemandPredictions").InnerXml != "")
                {
                    Cache.SaveToCache(cacheKey, resp);
                }
            }
            return resp;
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.PriceBand3_Items;
        }
    }
}
