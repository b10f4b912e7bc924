/*
 * Exposes the analytics admin REST API as a set of named tables that a host application can
 * request. PopulateTableSet declares the input parameters and table definitions. It then takes the
 * shared HTTP helper and attaches a handler that signs every outgoing request with a WSSE
 * UsernameToken header built from the per-request credentials. onRequestTable copies the validated
 * parameter values into a fresh Inputs object, which is passed as request state so the signing
 * handler can read them. It then switches on the table name, posts a JSON body to a versioned REST
 * method, converts the JSON reply to XML, and either flattens chosen nodes into DataTables or
 * writes the XML raw. Several tables are meant to be chained: DWRequestReport gives a request ID
 * for DWCheckRequest and DWGetReportData, DWCheckRequest gives a download URL for DWDownloadRaw,
 * and ReportQueue gives a report ID for ReportGet.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Net;
using System.Data;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;




namespace AdobeAnalyticsConnector
{
    /// <summary>
    /// Connector built on APIConnectorBase. The parameter objects and the HTTP helper are fields
    /// shared by every request, while each request's values are copied into its own Inputs
    /// instance.
    /// </summary>
    class AdobeAnalyticsConnector : APIConnectorBase
    {
        /// <summary>
        /// Known API hosts paired with friendly names. The same list feeds the environment
        /// dropdown, the rows of the ListEndpoints table and the permission list in
        /// GetRequiredPermissions. Each Value is a bare host name that post inserts into the
        /// request address.
        /// </summary>
        readonly IReadOnlyList<PossibleParameterValue> endpoints = new List<PossibleParameterValue>()
        {
            new PossibleParameterValue ("api.omniture.com", "San Jose - Production"),
            new PossibleParameterValue ("api2.omniture.com", "Dallas - Production"),
            new PossibleParameterValue ("api3.omniture.com", "London - Production"),
            new PossibleParameterValue ("api5.omniture.com", "Portland - Production"),
            new PossibleParameterValue ("api4.omniture.com", "Singapore - Production"),
            new PossibleParameterValue ("beta-api.omniture.com", "San Jose - Beta"),
            new PossibleParameterValue ("beta-api2.omniture.com", "Dallas - Beta"),
            new PossibleParameterValue ("api-sbx1.omniture.com", "Sandbox")
        };

        #region "Inputs and Setup"
        /// <summary>
        /// Created in PopulateTableSet and used for every API call. Its ConfigureRequest handler
        /// adds the authentication header to each request.
        /// </summary>
        IHttpHelper _http;
        /// <summary>
        /// Parameter definitions shared by all requests. onRequestTable reads their CurrentValue
        /// only inside the thread-safe validation callback and copies the values into Inputs.
        /// </summary>
        private ParameterSimple pUsername,
            pSecret,
            pCompany,
            pEnvironment,
            pCustomRequestURL,
            pCustomPOSTData,
            pReportSuiteIds,
            pReportSuiteId,
            pRequestId,
            pReportDescription,
            pDWReportDescription,
            pReportId,
            pReportType,
            pDataUrl,
            pMaxMinsWaitForReport;

        /// <summary>
        /// Holds one request's parameter values. The instance is passed as the state argument of
        /// every MakeRequest call, so the ConfigureRequest handler signs with that request's
        /// username and secret rather than reading shared fields.
        /// </summary>
        class Inputs
        {
            /// <summary>
            /// Set to 60 when the parameter is blank, so the timeout check in the
            /// ReportQueueAndWait loop always has a number of minutes to compare against.
            /// </summary>
            internal int? maxMinsToWaitForReport;
            internal string username;
            /// <summary>
            /// Used only as part of the digest input in the signing handler; the header itself
            /// carries the digest, not the secret.
            /// </summary>
            internal String secret;
            internal string company;
            internal string environment;
            /// <summary>
            /// Comma-separated report suite IDs, which quoteCSVString turns into a quoted JSON
            /// list.
            /// </summary>
            internal string reportSuiteIds;
            /// <summary>
            /// Complete URL used as given by CustomRequest, unlike environment, which is only a
            /// host.
            /// </summary>
            internal string customUrl;
            internal string postData;
            internal string reportSuiteId;
            /// <summary>
            /// Sent as Request_Id to DataWarehouse.CheckRequest and as reportID to
            /// DataWarehouse.GetReportData.
            /// </summary>
            internal string requestId;
            internal string reportDescription;
            /// <summary>
            /// Posted verbatim as the body of DataWarehouse.Request.
            /// </summary>
            internal string dwReportDescription;
            internal string reportId;
            internal string reportType;
            /// <summary>
            /// Absolute URL fetched with GET by DWDownloadRaw.
            /// </summary>
            internal string dataUrl;
        }

        public override string Name => "Garvovex Adobe Analytics (Omniture) Connector";

        public override string HelpUrl => "";

        /// <summary>
        /// Both versions are in use; each table passes its own version string to post, which places
        /// it in the request path.
        /// </summary>
        public override string APIVersion => "v1.4, v1.3";

        /// <summary>
        /// Builds every parameter first, then the table definitions that reference them, and
        /// finally takes the HTTP helper and subscribes the signing handler. The table names
        /// registered here must match the case labels in onRequestTable's switch, or the default
        /// branch throws.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            //Parameters
            pEnvironment = new ParameterSimple("environment")
            {
                Label = "Environment",
                ParameterMode = eInputParameterMode.Required,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.EditableDropdown,
                IsConnectionParam = true
            };
            // The dropdown is editable, so a host that is not in the endpoints list can also be
            // entered; post uses whatever string results.
            pEnvironment.SetPossibleValues(endpoints.ToArray<APIConnectorInterfaces.Tables_and_Data.Parameters.PossibleParameterValue>());
            pUsername = new ParameterSimple("username")
            {
                Label = "Username",
                ParameterMode = eInputParameterMode.Required,
                Type = eInputParameterType.String,
                IsConnectionParam = true
            };
            // Marked encrypted with a password UI. As a connection parameter it belongs with
            // environment and username as part of the connection settings.
            pSecret = new ParameterSimple("secret")
            {
                Label = "Secret",
                ParameterMode = eInputParameterMode.Required,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.Password,
                Encrypted = true,
                IsConnectionParam = true
            };

            pCompany = new ParameterSimple("company")
            {
                Label = "Company",
                ParameterMode = eInputParameterMode.Required,
                Type = eInputParameterType.String
            };
            // Accepts a comma-separated list; spaces around each ID are trimmed later by
            // quoteCSVString.
            pReportSuiteIds = new ParameterSimple("reportSuiteIds")
            {
                Label = "Report Suite ID(s)",
                Notes = "You can specify a comma separated list",
                Type = eInputParameterType.String
            };
            // Single suite ID, used by the DataWarehouse report tables and by ReportGetElements
            // and ReportGetMetrics.
            pReportSuiteId = new ParameterSimple("reportSuiteId")
            {
                Label = "Report Suite ID",
                Notes = "",
                Type = eInputParameterType.String
            };

            // The ID written to the request_id column by the DWRequestReport table.
            pRequestId = new ParameterSimple("requestId")
            {
                Label = "Report Request ID",
                Notes = "Returned by DWRequestReport table.",
                Type = eInputParameterType.String
            };

            pDataUrl = new ParameterSimple("dataUrl")
            {
                Label = "Download URL",
                Notes = "Returned by DWCheckRequest table.",
                Type = eInputParameterType.String
            };
            // Rejects URLs pointing at the local machine, because DWDownloadRaw fetches this
            // address directly.
            pDataUrl.AddValidationRule(new BlockLocalhostUrlValidationRule());

            pReportId = new ParameterSimple("reportId")
            {
                Label = "Report ID",
                Notes = "Returned by ReportQueue table.",
                Type = eInputParameterType.String
            };
            // Optional on ReportGetElements and ReportGetMetrics, where it is sent as the "type"
            // property.
            pReportType = new ParameterSimple("reportType")
            {
                Label = "Report Type",
                Notes = "",
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.Dropdown
            }; pReportType.SetPossibleValues("any", "ranked", "trended", "pathing", "fallout", "realtime");
            // Used by the Report API tables (Run, Queue, QueueAndWait). A separate parameter,
            // pDWReportDescription, serves the DataWarehouse request even though both show the
            // same label.
            pReportDescription = new ParameterSimple("reportDescription")
            {
                Label = "Report Description (JSON)",
                Notes = "Check the JSON carefully, for example that there are no unnecessary commas, as this can cause the request to fail.",
                Type = eInputParameterType.Json,
                UiType = eParameterExUIType.Multiline,
                InputHeight = 400
            };
            // Posted as the body of DataWarehouse.Request by the DWRequestReport table.
            pDWReportDescription = new ParameterSimple("dwReportDescription")
            {
                Label = "Report Description (JSON)",
                Notes = "Check the JSON carefully, for example that there are no unnecessary commas, as this can cause the request to fail.",
                Type = eInputParameterType.Json,
                UiType = eParameterExUIType.Multiline,
                InputHeight = 400
            };
            // Read with CurrentValueAsInt; a blank value becomes 60 in onRequestTable.
            pMaxMinsWaitForReport = new ParameterSimple("maxMinsToWaitForReport")
            {
                Label = "Max Minutes To Wait",
                Notes = "If the report takes longer than this to run the request will be aborted and no table will be returned. This defaults to 60 minutes if not specified.",
                Type = eInputParameterType.Integer
            };
            // Full request URL for CustomRequest; the request is signed the same way as every
            // other call.
            pCustomRequestURL = new ParameterSimple("url")
            {
                Label = "Custom Request URL",
                Type = eInputParameterType.String
            };
            // Same localhost block as the download URL, since CustomRequest posts to this address
            // directly.
            pCustomRequestURL.AddValidationRule(new BlockLocalhostUrlValidationRule());
            // Optional body for CustomRequest, passed to MakeRequest unchanged.
            pCustomPOSTData = new ParameterSimple("postData")
            {
                Label = "POST Data",
                Notes = $"e.g. JSON data to POST in API request. {"Check the JSON carefully, for example that there are no unnecessary commas, as this can cause the request to fail."}",
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.Multiline,
                InputHeight = 400
            };

            //Tables

            tableSet.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .AsRequired(pEnvironment, pUsername, pSecret)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()))
                .SetTags("Company API", "1.4");

            // Answered with a single-cell table holding the endpoint string, with its JSON quoting
            // removed.
            tableSet.AddTableDefinition("CompanyGetEndpoint")
                .AsRequired(pEnvironment, pUsername, pSecret)
                .SetNotes("Retrieves the endpoint for the specified company where API calls should be made. You should use this table and then the ListEndpoints table to find out which environment to use to make further subsequent API calls." +
                    "<br /><br />This uses version 1.4 of <a href='https://marketing.adobe.com/developer/api-explorer#Company.GetEndpoint' target='_blank'>Company.GetEndpoint</a>")
                .SetTags("Company API", "1.4");
            // Requires no parameters and makes no API call; the rows come from the endpoints
            // field.
            tableSet.AddTableDefinition("ListEndpoints")
                .SetNotes("Use the GetEndpoint table to check your REST end point and then use this table to find the correct environment for subsequent table requests.");
            // Posts an empty JSON array as the body and returns the raw reply in one cell.
            tableSet.AddTableDefinition("CompanyGetTokenCount")
                .AsRequired(pEnvironment, pUsername, pSecret)
             .SetTags("Company API", "1.3")
                .SetNotes("This uses version 1.3 of <a href='https://marketing.adobe.com/developer/api-explorer#Company.GetTokenCount' target='_blank'>Company.GetTokenCount</a>");
            tableSet.AddTableDefinition("CompanyGetReportSuites")
                .AsRequired(pEnvironment, pUsername, pSecret)
                .SetNotes("Retrieves all report suites associated with the requesting company using version 1.4 of <a href='https://marketing.adobe.com/developer/api-explorer#Company.GetReportSuites' target='_blank'>Company.GetReportSuites</a>")
                .SetTags("Company API", "1.4");
            // Returns one table per report suite, each with rsid and site_title columns added at
            // the front.
            tableSet.AddTableDefinition("ReportSuiteGetEVars")
                .AsRequired(pEnvironment, pUsername, pSecret, pReportSuiteIds)
                .SetNotes("Retrieves the commerce variables for each of the specified report suites using version 1.4 of <a href='https://marketing.adobe.com/developer/api-explorer#ReportSuite.GetEvars' target='_blank'>ReportSuite.GetEvars</a>.")
                .SetTags("ReportSuite API", "1.4");
            tableSet.AddTableDefinition("ReportSuiteGetAvailableElements")
                .AsRequired(pEnvironment, pUsername, pSecret, pReportSuiteIds)
                .SetNotes("Retrieves available elements using version 1.3 of <a href='https://marketing.adobe.com/developer/api-explorer#ReportSuite.GetAvailableElements' target='_blank'>ReportSuite.GetAvailableElements</a>.")
             .SetTags("ReportSuite API", "1.3");
            tableSet.AddTableDefinition("ReportSuiteGetAvailableMetrics")
                .AsRequired(pEnvironment, pUsername, pSecret, pReportSuiteIds)
                .SetNotes("Retrieves available metrics using version 1.3 of <a href='https://marketing.adobe.com/developer/api-explorer#ReportSuite.ReportSuiteGetAvailableMetrics' target='_blank'>ReportSuite.ReportSuiteGetAvailableMetrics</a>.")
                .SetTags("ReportSuite API", "1.3");
            tableSet.AddTableDefinition("ReportSuiteGetSegments")
                .AsRequired(pEnvironment, pUsername, pSecret, pReportSuiteIds)
                .SetNotes("Retrieves the segments that are available in one or more report suites using version 1.4 of <a href='https://marketing.adobe.com/developer/api-explorer#ReportSuite.GetSegments' target='_blank'>ReportSuite.GetSegments</a>.")
                .SetTags("ReportSuite API", "1.4");
            // Returns a status row rather than failing; its request_id feeds DWCheckRequest,
            // DWGetReportData and DWGetReportDataAsXml.
            tableSet.AddTableDefinition("DWRequestReport")
                .AsRequired(pEnvironment, pUsername, pSecret, pReportSuiteId, pDWReportDescription)
                .SetNotes("Submits a one-time report request using version 1.3 of <a href='https://marketing.adobe.com/developer/api-explorer#DataWarehouse.Request' target='_blank'>DataWarehouse.Request</a>." +
                    "<br /><br />Use the request ID returned in the DWCheckRequest and DWGetReportData tables.")
                .SetTags("DataWarehouse API", "1.3");
            // On failure this also writes one row, with status "Error" and the message, in the
            // same columns as a successful reply.
            tableSet.AddTableDefinition("DWCheckRequest")
                .AsRequired(pEnvironment, pUsername, pSecret, pRequestId)
                .SetNotes("Checks the status of a previously submitted request via the DWRequestReport table using version 1.3 of <a href='https://marketing.adobe.com/developer/api-explorer#DataWarehouse.CheckRequest' target='_blank'>DataWarehouse.CheckRequest</a>.")
                .SetTags("DataWarehouse API", "1.3");
            tableSet.AddTableDefinition("DWGetReportData")
                .AsRequired(pEnvironment, pUsername, pSecret, pRequestId, pReportSuiteId)
                .SetNotes("Retrieves the results of a report (previously submitted via the DWRequestReport table) using version 1.3 of <a href='https://marketing.adobe.com/developer/api-explorer#DataWarehouse.GetReportData' target='_blank'>DataWarehouse.GetReportData</a>.")
                .SetTags("DataWarehouse API", "1.3");
            // Same API call as DWGetReportData, but the whole converted XML document is written
            // raw instead of a table.
            tableSet.AddTableDefinition("DWGetReportDataAsXml")
                .SetIsRaw(TableDefinition.eRawDataType.XML)
                .AsRequired(pEnvironment, pUsername, pSecret, pRequestId, pReportSuiteId)
                .SetNotes("Retrieves the results of a report (previously submitted via the DWRequestReport table) as XML using version 1.3 of <a href='https://marketing.adobe.com/developer/api-explorer#DataWarehouse.GetReportData' target='_blank'>DataWarehouse.GetReportData</a>.")
                .SetTags("DataWarehouse API", "1.3");
            // Does not require environment because dataUrl is already absolute; the CSV body is
            // passed through as text.
            tableSet.AddTableDefinition("DWDownloadRaw")
                .SetIsRaw(TableDefinition.eRawDataType.CSV)
                .AsRequired(pUsername, pSecret, pDataUrl)
                .SetNotes("Downloads the CSV report spefified by the data_url retrieved from the DWCheckRequest table");
            tableSet.AddTableDefinition("ReportGetElements")
                .AsRequired(pEnvironment, pUsername, pSecret, pReportSuiteId)
                .AsOptional(pReportType)
                .SetNotes("Retrieves a list of possible valid elements for a report using version 1.4 of <a href='https://marketing.adobe.com/developer/api-explorer#Report.GetElements' target='_blank'>Report.GetElements</a>.")
                .SetTags("Report API", "1.4");
            tableSet.AddTableDefinition("ReportGetMetrics")
                .AsRequired(pEnvironment, pUsername, pSecret, pReportSuiteId)
                .AsOptional(pReportType)
                .SetNotes("Retrieves a list of possible valid metrics for a report using version 1.4 of <a href='https://marketing.adobe.com/developer/api-explorer#Report.GetMetrics' target='_blank'>Report.GetMetrics</a>.")
                .SetTags("Report API", "1.4");
            // Report.Run returns data immediately; the rows are taken from DATA/data/report/data
            // in the converted reply.
            tableSet.AddTableDefinition("ReportRunRealtime")
                .AsRequired(pEnvironment, pUsername, pSecret, pReportDescription)
                .SetNotes("Runs a real-time report immediately without using the queue using version 1.4 of <a href='https://marketing.adobe.com/developer/api-explorer#Report.Run' target='_blank'>Report.Run</a>." +
                    "<br /><br />The report description needs to be specified in JSON, <a href='https://marketing.adobe.com/developer/documentation/analytics-reporting-1-4/r-reportdescription-1' target='_blank'>this page</a> documents the possible elements.")
                .SetTags("Report API", "1.4");
            tableSet.AddTableDefinition("ReportRunRealtimeAsXml")
                .AsRequired(pEnvironment, pUsername, pSecret, pReportDescription)
                .SetNotes("Runs a real-time report immediately without using the queue and returns the results as XML. Uses version 1.4 of <a href='https://marketing.adobe.com/developer/api-explorer#Report.Run'  target='_blank'>Report.Run</a>" +
                "<br /><br />The report description needs to be specified in JSON, <a href='https://marketing.adobe.com/developer/documentation/analytics-reporting-1-4/r-reportdescription-1' target='_blank'>this page</a> documents the possible elements.")
                .SetTags("Report API", "1.4")
                .SetIsRaw(TableDefinition.eRawDataType.XML);
            // Only queues the report and returns its reportID; ReportGet fetches the result later.
            tableSet.AddTableDefinition("ReportQueue")
                .AsRequired(pEnvironment, pUsername, pSecret, pReportDescription)
                .SetNotes("Queues a Report to be run using version 1.4 of <a href='https://marketing.adobe.com/developer/api-explorer#Report.Queue' target='_blank'>Report.Queue</a>." +
                    "<br /><br />The report description needs to be specified in JSON, <a href='https://marketing.adobe.com/developer/documentation/analytics-reporting-1-4/r-reportdescription-1' target='_blank'>this page</a> documents the possible elements.")
                .SetTags("Report API", "1.4");
            // Queues, polls Report.GetQueue until the report leaves the queue or the wait limit
            // passes, then fetches it with Report.Get.
            tableSet.AddTableDefinition("ReportQueueAndWait")
                .AsRequired(pEnvironment, pUsername, pSecret, pReportDescription)
                .AsOptional(pMaxMinsWaitForReport)
                .SetNotes("Queues a Report to be run using version 1.4 of <a href='https://marketing.adobe.com/developer/api-explorer#Report.Queue' target='_blank'>Report.Queue</a>, waits for it to run and then retrieves it using version 1.4 of <a href='https://marketing.adobe.com/developer/api-explorer#Report.Get' target='_blank'>Report.Get</a>." +
                    "<br /><br />The report description needs to be specified in JSON, <a href='https://marketing.adobe.com/developer/documentation/analytics-reporting-1-4/r-reportdescription-1' target='_blank'>this page</a> documents the possible elements.")
                .SetTags("Report API", "1.4");
            tableSet.AddTableDefinition("ReportGetQueue")
                .AsRequired(pEnvironment, pUsername, pSecret)
                .SetNotes("Returns a list of reports in a company's report queue using version 1.4 of <a href='https://marketing.adobe.com/developer/api-explorer#Report.GetQueue' target='_blank'>Report.GetQueue</a>.")
                .SetTags("Report API", "1.4");
            // Calls Report.Get once with the given ID and makes no queue polling.
            tableSet.AddTableDefinition("ReportGet")
                .AsRequired(pEnvironment, pUsername, pSecret, pReportId)
                .SetNotes("Retrieves a report queued using ReportQueue using version 1.4 of <a href='https://marketing.adobe.com/developer/api-explorer#Report.Get' target='_blank'>Report.Get</a>." +
                    "<br /><br />You may find you need to use the ReportGetAsXml table to access all of the data in the response.")
                .SetTags("Report API", "1.4");
            tableSet.AddTableDefinition("ReportGetAsXml")
                .AsRequired(pEnvironment, pUsername, pSecret, pReportId)
                .SetNotes("Retrieves a report queued using ReportQueue using version 1.4 of <a href='https://marketing.adobe.com/developer/api-explorer#Report.Get' target='_blank'>Report.Get</a> and converts it to XML.")
                .SetTags("Report API", "1.4")
                .SetIsRaw(TableDefinition.eRawDataType.XML);
            // Raw XML table: any JSON reply is converted to XML, with non-object replies wrapped
            // first.
            tableSet.AddTableDefinition("CustomRequest")
                .SetIsRaw(TableDefinition.eRawDataType.XML)
                .AsRequired(pUsername, pSecret, pCustomRequestURL)
                .AsOptional(pCustomPOSTData)
                .SetNotes("Allows you to construct a custom REST request (e.g. using the <a href='https://marketing.adobe.com/developer/api-explorer' target='_blank'>API Explorer</a>)." +
                    "<br /><br />This table will then allow you to run this request and get the results back as XML.")
                .SetTags("Advanced");


            // One helper per connector. The handler below is subscribed once here and then runs
            // for every request made through it.
            _http = HostServices.GetHttpHelper();
            // Runs before each request is sent and adds a WSSE UsernameToken header built from
            // that request's Inputs.
            _http.ConfigureRequest += (_, e) =>
            {
                // The state is the Inputs instance; every MakeRequest call in this class passes
                // the current request's i.
                var state = e.State as Inputs;
                // UTC time in the form year-month-day "T" hour:minute:second "Z", which goes into
                // both the digest and the Created field.
                var timestamp = GenerateTimestamp();
                // A fresh nonce for each request, so two requests made in the same second still
                // produce different digests.
                var nonce = Encryptor.GenerateNonce(32);
                // The digest input is nonce, then timestamp, then secret, joined with no
                // separators; the server can only match it if this order and these exact strings
                // are kept.
                var password = nonce + timestamp + state.secret;

                // The digest of that concatenation is the only form in which the secret leaves
                // this handler.
                var digest = Encryptor.Base64SHA1Digest(password);
                // The header carries the nonce as Base64 of its UTF-8 bytes, while the digest
                // above was computed over the raw nonce string.
                string nonce64 = base64Encode(nonce);

                var HTTP = e.WebRequest;
                // WebHeaderCollection.Add with one string splits it at the first colon into the
                // X-WSSE header name and its value.
                HTTP.Headers.Add("X-WSSE: UsernameToken Username=\"" + state.username + "\", PasswordDigest=\"" + digest + "\", Nonce=\"" + nonce64 + "\", Created=\"" + timestamp + "\"");
                // Set on every request made through the helper, including the GET in DWDownloadRaw
                // and CustomRequest's post.
                HTTP.ContentType = "application/x-www-form-urlencoded";
            };
        }

        /// <summary>
        /// Produces the message placed in error rows. If a web exception is found inside ex, its
        /// details are joined with ", ", otherwise ex.Message is used.
        /// </summary>
        private string getStatusError(Exception ex)
        {
            var webException = WebExceptionDetails.FindAndParseWebException(ex);
            if (webException == null) return ex.Message;
            else return webException.GetAsSummaryString(", ", false);
        }

        /// <summary>
        /// Entry point for each table request. It fills a new Inputs, defines the post and
        /// report-fetch helpers that close over it, and then dispatches on r.TableName. Most
        /// branches convert the JSON reply to XML and write a DataTable or raw XML. Status-style
        /// tables (DWRequestReport, DWCheckRequest, ReportQueue) catch errors and write them as a
        /// row; the others let exceptions propagate.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            // A new instance per call, so concurrent requests do not share credentials or
            // parameter values.
            var i = new Inputs();

            // The parameter objects are shared fields, so their current values are read inside
            // this thread-safe callback. This must finish before any post, because the signing
            // handler reads username and secret from i.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                i.company = pCompany.CurrentValue;
                i.environment = pEnvironment.CurrentValue;
                i.secret = pSecret.CurrentValue;
                i.username = pUsername.CurrentValue;
                i.reportSuiteIds = pReportSuiteIds.CurrentValue;
                i.reportSuiteId = pReportSuiteId.CurrentValue;
                i.requestId = pRequestId.CurrentValue;
                i.reportDescription = pReportDescription.CurrentValue;
                i.dwReportDescription = pDWReportDescription.CurrentValue;
                i.reportType = pReportType.CurrentValue;
                i.reportId = pReportId.CurrentValue;
                i.dataUrl = pDataUrl.CurrentValue;
                i.customUrl = pCustomRequestURL.CurrentValue;
                i.postData = pCustomPOSTData.CurrentValue;
                // A blank or non-numeric parameter gives null, which is replaced by a 60-minute
                // limit.
                i.maxMinsToWaitForReport = pMaxMinsWaitForReport.CurrentValueAsInt() ?? 60;
            });

            // Sends one signed POST and returns the reply body as a string. With version "1.4" and
            // method "Report.Get", the request goes to path "/admin/1.4/rest/?method=Report.Get"
            // on the env host. Callers parse the returned string themselves.
            Func<string,string,string, string,  string, string> post = (env, tableName, version, method, postData) =>
            {
                string address = String.Format("https://{0}/admin/{1}/rest/?method={2}", env, version, method);
                // Start time for TrackAPICall, which records the call against the table name with
                // the version and method as extra information.
                var st = DateTime.Now;
                // Passing i as the state is what lets the ConfigureRequest handler sign this
                // request.
                IHttpHelperBasicResponse response = _http.MakeRequest(eHTTPMethod.POST, address, postData, i);
                TrackAPICall(st, TrackingInfo.Table(tableName, ExtraInfo.Create(version, method)));
                var returnValue = response.ReadString();
                return returnValue;
            };

            // Fetches a report by ID with Report.Get and writes it out. Tables ending in "AsXml"
            // get the whole converted document; the others get a flattened table. It is used
            // directly by ReportGet and ReportGetAsXml, and as the last step of
            // ReportQueueAndWait.
            Action<string> reportQueueAndWait = (string reportId) =>
            {
                // The doubled braces in the interpolated string produce literal braces, so
                // reportId 123 gives {"reportID":"123"}.
                var inputs = $"{{\"reportID\":\"{reportId}\"}}";
                var results = post(i.environment, r.TableName, "1.4", "Report.Get", inputs);

                // A top-level JSON array is wrapped in an object under a data key, so the
                // converter always gets an object at the root.
                if (results.Trim().StartsWith("["))
                    results = "{data: " + results + "}";

                var doc = DataHelper.ConvertJsonToXml(results);

                // ReportGetAsXml ends here with the full XML; ReportGet continues to the table
                // conversion.
                if (r.TableName.EndsWith("AsXml"))
                {
                    r.WriteRAW(doc.OuterXml);
                    return;
                }

                // SelectSingleNode("//report") must find a report element, or the next call fails
                // on null. The "//data" path is absolute in XPath, so it matches data elements
                // anywhere in the document, not only under report.
                var nodes = doc.SelectSingleNode("//report").SelectNodes("//data");

                // FlattenToDataTable is used here instead of ConvertToDataTable, and the table is
                // disposed once it has been written.
                using (DataTable dataset = DataHelper.FlattenToDataTable(nodes.Cast<XmlNode>()))
                {
                    r.WriteSingle(dataset);
                }
            };

            // Every case label is a table name registered in PopulateTableSet; any other name
            // reaches the default branch and throws.
            switch (r.TableName)
            {
                case "CanAuthenticate":
                    {
                        // Authentication counts as successful when the lambda returns without
                        // throwing; the content of the Company.GetVersionAccess reply is not
                        // inspected.
                        WriteStandardAuthTable(r, () =>
                        {
                            var results = post(i.environment, r.TableName, "1.4", "Company.GetVersionAccess", null);
                            return null;
                        });
                        break;
                    }
                case "CompanyGetEndpoint":
                    {
                        // The reply is a JSON string, so quotes and escaping backslashes are
                        // stripped: a reply of "a\/b" in quotes becomes a/b.
                        var url = post(i.environment, r.TableName, "1.4", "Company.GetEndpoint", null).Replace("\"", "").Replace("\\", "");
                        using (var table = DataHelper.CreateEmptyDataTable("Endpoint"))
                        {
                            table.Rows.Add(url);
                            r.WriteSingle(table);
                        }
                        break;
                    }
                case "CompanyGetTokenCount":
                    {
                        // "[]" is sent as an empty parameter list. The reply is stored unparsed as
                        // the single TokenCount cell.
                        var count = post(i.environment, r.TableName, "1.3", "Company.GetTokenCount", "[]");
                        using (var table = DataHelper.CreateEmptyDataTable("TokenCount"))
                        {
                            table.Rows.Add(count);
                            r.WriteSingle(table);
                        }
                        break;
                    }
                case "ListEndpoints":
                    {
                        // Builds the table from the endpoints field alone, with no request, so it
                        // works without credentials.
                        using (var table = DataHelper.CreateEmptyDataTable("BaseUrl", "Name"))
                        {
                            foreach (var ep in endpoints)
                            {
                                table.Rows.Add(ep.Value, ep.FriendlyName);
                            }
                            r.WriteSingle(table);
                        }
                        break;
                    }
                case "CompanyGetReportSuites":
                    {
                        var results = post(i.environment, r.TableName, "1.4", "Company.GetReportSuites", null);
                        // The XPath expressions in this method all start at DATA, the root element
                        // the converted document has.
                        var doc = DataHelper.ConvertJsonToXml(results);
                        using (var t = DataHelper.ConvertToDataTable(doc.SelectNodes("DATA/report_suites")))
                        {
                            r.WriteSingle(t);
                        }
                        break;
                    }
                case "ReportSuiteGetEVars":
                    {
                        // "a, b" becomes "\"a\",\"b\"", and the template then yields
                        // {"rsid_list":["a","b"]}. Replace is used instead of string.Format
                        // because the template itself contains braces.
                        var rsidCSV = quoteCSVString(i.reportSuiteIds);
                        var inputs = "{\"rsid_list\":[{csv}]}".Replace("{csv}", rsidCSV);
                        var results = post(i.environment, r.TableName, "1.4", "ReportSuite.GetEvars", inputs);

                        // The array reply is wrapped under an EVars key so that each report suite
                        // becomes its own DATA/EVars element.
                        var doc = DataHelper.ConvertJsonToXml("{EVars:" + results + "}");
                        var rsNodes = doc.SelectNodes("DATA/EVars");

                        // Each suite is written as a separate table through r.Write, so a list of
                        // three IDs gives three result tables.
                        foreach (var rs in rsNodes)
                        {
                            var node = rs as XmlNode;
                            using (var t = DataHelper.ConvertToDataTable(node.SelectNodes("evars").Cast<XmlNode>()))
                            {
                                // The suite's rsid and site_title are added as the first two
                                // columns and copied into every row; each suite node must contain
                                // both elements.
                                t.Columns.Add("rsid").SetOrdinal(0);
                                t.Columns.Add("site_title").SetOrdinal(1);
                                DataHelper.SetAllRowValues(t, "rsid", node.SelectSingleNode("rsid").InnerText);
                                DataHelper.SetAllRowValues(t, "site_title", node.SelectSingleNode("site_title").InnerText);
                                r.Write(t);
                            }
                        }
                        break;
                    }
                case "ReportSuiteGetAvailableElements":
                    {
                        var rsidCSV = quoteCSVString(i.reportSuiteIds);
                        // Same quoting as GetEvars, with return_datawarehouse_elements set to "1"
                        // in the request.
                        var inputs = "{\"return_datawarehouse_elements\":\"1\",\"rsid_list\":[{csv}]}".Replace("{csv}", rsidCSV);
                        var results = post(i.environment, r.TableName, "1.3", "ReportSuite.GetAvailableElements", inputs);

                        // Wrapped under "available" so each suite in the array becomes a
                        // DATA/available element.
                        var doc = DataHelper.ConvertJsonToXml("{available:" + results + "}");
                        var rsNodes = doc.SelectNodes("DATA/available");

                        foreach (var rs in rsNodes)
                        {
                            var node = rs as XmlNode;
                            using (var t = DataHelper.ConvertToDataTable(node.SelectNodes("available_elements").Cast<XmlNode>()))
                            {
                                t.Columns.Add("rsid").SetOrdinal(0);
                                t.Columns.Add("site_title").SetOrdinal(1);
                                DataHelper.SetAllRowValues(t, "rsid", node.SelectSingleNode("rsid").InnerText);
                                DataHelper.SetAllRowValues(t, "site_title", node.SelectSingleNode("site_title").InnerText);
                                r.Write(t);
                            }
                        }
                        break;
                    }
                case "ReportSuiteGetAvailableMetrics":
                    {
                        var rsidCSV = quoteCSVString(i.reportSuiteIds);
                        // Uses the same request shape as GetAvailableElements, with only the
                        // method and the node read from the reply changing.
                        var inputs = "{\"return_datawarehouse_elements\":\"1\",\"rsid_list\":[{csv}]}".Replace("{csv}", rsidCSV);
                        var results = post(i.environment, r.TableName, "1.3", "ReportSuite.GetAvailableMetrics", inputs);
                        var doc = DataHelper.ConvertJsonToXml("{available:" + results + "}");
                        var rsNodes = doc.SelectNodes("DATA/available");
                        foreach (var rs in rsNodes)
                        {
                            var node = rs as XmlNode;
                            // Reads the available_metrics list of each suite, where the elements
                            // table reads available_elements.
                            using (var t = DataHelper.ConvertToDataTable(node.SelectNodes("available_metrics").Cast<XmlNode>()))
                            {
                                t.Columns.Add("rsid").SetOrdinal(0);
                                t.Columns.Add("site_title").SetOrdinal(1);
                                DataHelper.SetAllRowValues(t, "rsid", node.SelectSingleNode("rsid").InnerText);
                                DataHelper.SetAllRowValues(t, "site_title", node.SelectSingleNode("site_title").InnerText);
                                r.Write(t);
                            }
                        }
                        break;
                    }
                case "ReportSuiteGetSegments":
                    {
                        var rsidCSV = quoteCSVString(i.reportSuiteIds);
                        var inputs = "{\"rsid_list\":[{csv}]}".Replace("{csv}", rsidCSV);
                        var results = post(i.environment, r.TableName, "1.4", "ReportSuite.GetSegments", inputs);
                        // The segments reply is wrapped under a data key, giving one DATA/data
                        // element per report suite.
                        var doc = DataHelper.ConvertJsonToXml("{data:" + results + "}");
                        var rsNodes = doc.SelectNodes("DATA/data");
                        foreach (var rs in rsNodes)
                        {
                            var node = rs as XmlNode;
                            // Each suite has two segment lists, sc_segments and segments, so a
                            // suite can produce up to two tables.
                            foreach (var baseElname in new[] { "sc_segments", "segments" })
                            {
                                // SELS.Segments chooses the columns. rsid and element_name are
                                // then filled on every row, with element_name recording which of
                                // the two lists the rows came from.
                                using (var t = DataHelper.ConvertToDataTable(node.SelectNodes(baseElname).Cast<XmlNode>(), SELS.Segments))
                                {
                                    DataHelper.SetAllRowValues(t, "rsid", node.SelectSingleNode("rsid").InnerText);
                                    DataHelper.SetAllRowValues(t, "element_name", baseElname);
                                    r.Write(t);
                                }
                            }
                        }
                        break;
                    }
                case "DWRequestReport":
                    {
                        // Exactly one row is written whether the request succeeds or fails, so a
                        // caller can always read status.
                        using (var table = DataHelper.CreateEmptyDataTable("status", "error_message", "request_id"))
                        {
                            try
                            {
                                var inputs = i.dwReportDescription;
                                var response = post(i.environment, r.TableName, "1.3", "DataWarehouse.Request", inputs);
                                // The reply string is stored unparsed as request_id.
                                table.Rows.Add("OK", "NA", response);
                            }
                            catch (Exception ex)
                            {
                                table.Rows.Add("Error", getStatusError(ex), "");
                            }
                            r.WriteSingle(table);
                        }
                        break;
                    }
                case "DWCheckRequest":
                    {
                        try
                        {
                            // Replace is used on a literal template: requestId 42 gives
                            // {"Request_Id":"42"}.
                            var inputs = "{\"Request_Id\":\"{Request_Id}\"}"
                                .Replace("{Request_Id}", i.requestId);
                            var results = post(i.environment, r.TableName, "1.3", "DataWarehouse.CheckRequest", inputs);
                            var doc = DataHelper.ConvertJsonToXml("{data:" + results + "}");
                            // SELS.DataWarehouseCheckRequest fixes the columns. The error branch
                            // builds a table from the same list, so success and failure have the
                            // same shape.
                            using (var t = DataHelper.ConvertToDataTable(doc.SelectNodes("DATA/data").Cast<XmlNode>(), SELS.DataWarehouseCheckRequest))
                            {
                                r.WriteSingle(t);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The column list must contain "status" and "message", because both
                            // are set on the error row below.
                            using (var table = DataHelper.CreateEmptyDataTable(SELS.DataWarehouseCheckRequest.Select(a => a.Name).ToArray()))
                            {
                                var row = table.NewRow();
                                row["status"] = "Error";
                                row["message"] = getStatusError(ex);
                                table.Rows.Add(row);
                                r.WriteSingle(table);
                            }
                        }
                        break;
                    }
                case "DWDownloadRaw":
                    {
                        var st = DateTime.Now;
                        // A plain GET of the absolute URL. i is still passed, so the WSSE header
                        // is added here too.
                        IHttpHelperBasicResponse response = _http.MakeRequest(eHTTPMethod.GET, i.dataUrl, null, i);
                        TrackAPICall(st, TrackingInfo.Table(r.TableName));
                        var results = response.ReadString();
                        // The body is passed through unparsed, marked as text/plain.
                        r.WriteRAW(results, "text/plain");
                        break;
                    }
                case "DWGetReportData":
                case "DWGetReportDataAsXml":
                    {
                        // Serialises the request ID as reportID together with the suite ID, and
                        // asks for page "0" of the results.
                        var inputs = Json
                                .ToJson(new { reportID = i.requestId, reportSuiteID = i.reportSuiteId, pageNumber = "0" });
                        var results = post(i.environment, r.TableName, "1.3", "DataWarehouse.GetReportData", inputs);
                        // The reply is wrapped under a data key so both variants share the
                        // DATA/data root.
                        var doc = DataHelper.ConvertJsonToXml("{data:" + results + "}");
                        if (r.TableName.EndsWith("AsXml"))
                        {
                            r.WriteRAW(doc.OuterXml);
                            return;
                        }
                        // Keeps only rows elements that have child elements, so empty entries in
                        // the rows array do not produce blank table rows.
                        var nodes = doc.SelectNodes("DATA/data/rows").Cast<XmlNode>().Where(a => a.EXT_HasChildElements());
                        using (var t = DataHelper.ConvertToDataTable(nodes.ToList()))
                        {
                            r.Write(t);
                        }
                        break;
                    }
                case "ReportRunRealtime":
                case "ReportRunRealtimeAsXml":
                    {
                        var inputs = i.reportDescription;
                        // The report description JSON is posted unchanged; invalid JSON reaches
                        // the API as it stands.
                        var results = post(i.environment, r.TableName, "1.4", "Report.Run", inputs);
                        var doc = DataHelper.ConvertJsonToXml("{data:" + results + "}");
                        if (r.TableName.EndsWith("AsXml"))
                        {
                            r.WriteRAW(doc.OuterXml);
                            return;
                        }
                        // Only the data nodes under the report are converted; the report's other
                        // fields are kept only in the AsXml variant.
                        using (var t = DataHelper.ConvertToDataTable(doc.SelectNodes("DATA/data/report/data")))
                        {
                            r.Write(t);
                        }
                        break;
                    }
                // Queues the report, then polls the queue with growing waits until the report no
                // longer appears, and finally fetches it. The wait ends when the queue reply is
                // "[]", when the report's ID is absent from the queue, or by exception after
                // maxMinsToWaitForReport minutes.
                case "ReportQueueAndWait":
                    {
                        var inputs1 = i.reportDescription;
                        var results1 = post(i.environment, r.TableName, "1.4", "Report.Queue", inputs1);
                        // The reply to Report.Queue is an object with a reportID, which is used to
                        // find this report in the queue.
                        var reportId = DataHelper.ConvertJsonToXml(results1).SelectSingleNode("DATA/reportID").InnerText;
                        // First look at the queue before any wait; an empty queue skips the loop
                        // and the fetch happens at once.
                        var queue = post(i.environment, r.TableName, "1.4", "Report.GetQueue", "[]");

                        Stopwatch lWatch; lWatch = Stopwatch.StartNew();
                        // Counts loop passes. The wait grows by one second per pass: pass 3 waits
                        // 3000 ms, and from pass 10 on every wait is 10000 ms.
                        var seconds = 0;

                        //while there is some kind of response...
                        while (queue.Trim() != "[]")
                        {
                            seconds++;
                            var waitMs = seconds * 1000;
                            if (waitMs > 10000) waitMs = 10000; //waitt for a maximum of 10 seconds

                            // The queue array is wrapped under a data key, so each queued report
                            // becomes a DATA/data element with a reportID child.
                            var doc = DataHelper.ConvertJsonToXml("{data:" + queue + "}");

                            //if the data coming back does not include our report, then break out
                            if (doc.SelectNodes("DATA/data[reportID='" + reportId + "']").Count == 0)
                            {
                                // The report is no longer queued, so polling stops and the report
                                // is fetched.
                                break;
                            }

                            //if we wait longer than n mins for our reports to run, throw an exception
                            if (lWatch.Elapsed.TotalMinutes > i.maxMinsToWaitForReport)
                            {
                                // The elapsed time is checked before each sleep, so the total wait
                                // can exceed the limit by at most one sleep plus one queue
                                // request.
                                throw new APIConnectorException("Report ID " + reportId + " did not complete in " + i.maxMinsToWaitForReport, this, null);
                            }
                            Thread.Sleep(waitMs);

                            // Polls again; the loop condition then re-checks whether the queue is
                            // empty.
                            queue = post(i.environment, r.TableName, "1.4", "Report.GetQueue", "[]");
                        }
                       
                        // Report.Get runs only after polling has stopped.
                        reportQueueAndWait(reportId);
                        break;
                    }
                case "ReportQueue":
                    {
                        // Same status-row pattern as DWRequestReport: errors become a row with
                        // status "Error" and the message from getStatusError.
                        using (var table = DataHelper.CreateEmptyDataTable("status", "message", "reportID"))
                        {
                            try
                            {
                                var inputs = i.reportDescription;
                                var results = post(i.environment, r.TableName, "1.4", "Report.Queue", inputs);
                                var doc = DataHelper.ConvertJsonToXml(results);
                                // The reportID written here is the value the ReportGet table takes
                                // as its Report ID parameter.
                                table.Rows.Add("OK", "NA", doc.SelectSingleNode("DATA/reportID").InnerText);
                            }
                            catch (Exception ex)
                            {
                                table.Rows.Add("Error", getStatusError(ex), "");
                            }
                            r.WriteSingle(table);
                        }
                        break;
                    }
                case "ReportGetQueue":
                    {
                        var results = post(i.environment, r.TableName, "1.4", "Report.GetQueue", "[]");
                        // An exact "[]" reply writes an empty table with fixed columns, so the
                        // caller still gets a schema when nothing is queued.
                        if (results == "[]")
                        {
                            using (var table =
                                DataHelper.CreateEmptyDataTable("reportId", "type", "queue", "status", "priority", "estimate", "user"))
                            {
                                r.WriteSingle(table);
                            }
                        }
                        else
                        {
                            // A non-empty queue array is wrapped so that each queued report
                            // becomes one DATA/data row.
                            results = "{data:" + results + "}";
                            var doc = DataHelper.ConvertJsonToXml(results);
                            using (var t = DataHelper.ConvertToDataTable(doc.SelectNodes("DATA/data").Cast<XmlNode>()))
                            {
                                r.WriteSingle(t);
                            }
                        }
                        break;
                    }
                case "ReportGetElements":
                    {
                        // The anonymous object is serialised with Json.ToJson, using the property
                        // names reportSuiteID and type.
                        var inputs = new { reportSuiteID = i.reportSuiteId, type = i.reportType };
                        var results = post(i.environment, r.TableName, "1.4", "Report.GetElements", Json.ToJson(inputs));
                        var doc = DataHelper.ConvertJsonToXml("{data: " + results + "}");
                        // Each returned element becomes one row, taken from the DATA/data nodes.
                        using (var t = DataHelper.ConvertToDataTable(doc.SelectNodes("DATA/data").Cast<XmlNode>()))
                        {
                            r.WriteSingle(t);
                        }
                        break;
                    }
                case "ReportGetMetrics":
                    {
                        // Same request shape as ReportGetElements, sent to Report.GetMetrics.
                        var inputs = new { reportSuiteID = i.reportSuiteId, type = i.reportType };
                        var results = post(i.environment, r.TableName, "1.4", "Report.GetMetrics", Json.ToJson(inputs));
                        var doc = DataHelper.ConvertJsonToXml("{data: " + results + "}");
                        using (var t = DataHelper.ConvertToDataTable(doc.SelectNodes("DATA/data")))
                        {
                            r.WriteSingle(t);
                        }
                        break;
                    }
                case "ReportGet":
                case "ReportGetAsXml":
                    {
                        // Fetches the given report ID once, without checking the queue.
                        reportQueueAndWait(i.reportId);
                        break;
                    }
                case "CustomRequest":
                    {
                        var st = DateTime.Now;
                        // Signed POST to the user's full URL with the optional body; the
                        // environment parameter is not involved.
                        IHttpHelperBasicResponse response = _http.MakeRequest(eHTTPMethod.POST, i.customUrl, i.postData, i);
                        TrackAPICall(st, TrackingInfo.Table(r.TableName));
                        var results = response.ReadString();

                        // A reply that is not a JSON object (an array, string or number) is
                        // wrapped under a DATA key so the converter gets an object.
                        if (!results.Trim().StartsWith("{"))
                            results = "{DATA: " + results + "}";

                        var doc = DataHelper.ConvertJsonToXml(results);
                        r.WriteRAW(doc.OuterXml);
                        break;
                    }
                default:
                    {
                        // Reached for any table name that has no case above.
                        throw new APIConnectorUnsupportedTableException(this, r.TableName, null);
                    }
            }
        }

        /// <summary>
        /// Lists the host names from endpoints as the permissions the connector needs.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            return new SimpleRequiredPermissionsList(endpoints.Select(a => a.Value).ToArray());
        }

        /// <summary>
        /// Base64 of the string's UTF-8 bytes: "abc" gives "YWJj". Used only for the Nonce field of
        /// the WSSE header.
        /// </summary>
        private string base64Encode(string toEncode)
        {
            //Convert To a byte array.
            byte[] encode_byte = UTF8Encoding.UTF8.GetBytes(toEncode);
            //convert to Base64.
            string encoded = Convert.ToBase64String(encode_byte);
            return encoded;
        }

        /// <summary>
        /// Uses testValue when given, otherwise the current UTC time. A supplied value is formatted
        /// as it is, without conversion to UTC. The format is culture-invariant, with T and Z
        /// written as literal characters.
        /// </summary>
        internal static string GenerateTimestamp(DateTime? testValue = null)
        {
            return (testValue ?? DateTime.UtcNow).EXT_ToStringInvariant("yyyy-MM-ddTHH:mm:ssZ");
        }

        /// <summary>
        /// Splits on commas, trims each part and wraps it in double quotes: "rs1, rs2" gives
        /// "\"rs1\",\"rs2\"". An empty string gives a single quoted empty entry, and a trailing
        /// comma also adds one.
        /// </summary>
        internal static string quoteCSVString(string s)
        {
            var chunks = s.Split(',').ToList();
            var newC = chunks.Select(a => "\"" + a.Trim() + "\"");
            return string.Join(",", newC.ToArray());
        }

        public override ePriceBand GetPriceBand()
        {
            // Fixed price band reported by the connector.
            return ePriceBand.Size_Medium_30k_To_50k;
        }

        public override string LefAttributeName => "ADOBEANALYTICS";

        /// <summary>
        /// Returns an empty sequence, so the connector lists no terms-of-use links.
        /// </summary>
        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return Enumerable.Empty<UsefulLink>();
        }
        #endregion
    }
}
