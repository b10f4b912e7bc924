/*
 * Exposes Google AdWords data as named tables. PopulateTableSet sets up the OAuth2 client, the
 * developer token and the parameters, then registers each table with the parameters it needs.
 * onRequestTable copies the current parameter values into an Inputs object inside the table set's
 * thread-safe validation callback and then dispatches on the table name. The account and
 * report-field tables call SOAP services through WCF clients; runWithOAuthHeader attaches a bearer
 * token to each call, and convertArrayOfObjects turns the results into DataTables by reflection.
 * The two ad hoc report tables POST to the report download endpoint through the OAuth2 helper,
 * whose ConfigureRequest event adds headers from a Request state object, and processResponse
 * parses the reply. PopulateTableSet sets the fields that the request path reads, so it has to run
 * before any request.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Helpers;
using GoogleAdWordsConnector.CustomerService_201710;
using GoogleAdWordsConnector.ManagedCustomerService_201710;
using GoogleAdWordsConnector.ReportDefinitionService_201710;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace Connector
{
    /// <summary>
    /// State here is set once in PopulateTableSet and shared by all requests. Each request works
    /// from its own copy of the parameter values rather than reading the parameter fields directly.
    /// </summary>
    internal class GoogleAdWordsConnector : APIConnectorBase, IUseNonStandardHTTPCalls, IAmAnInterfaceWhichCanBeAppliedToAConnector
    {
        #region Parameters

        /// <summary>
        /// Copied into Inputs on every request and sent either as the developerToken SOAP header or
        /// as an HTTP header on report downloads.
        /// </summary>
        private string ADWORDS_DEVELOPER_TOKEN;

        /// <summary>
        /// These parameter objects are shared across requests. Their CurrentValue is read only
        /// inside the ValidateAndUpdateParameterCurrentValuesThreadSafe callback in onRequestTable,
        /// which copies it into a per-request Inputs.
        /// </summary>
        private ParameterSimple pAWQL;
        private ParameterSimple pXMLQuery;
        private ParameterSimple pClientId;
        /// <summary>
        /// Hidden boolean parameters that are optional on both ad hoc report tables. When one is
        /// true, HttpHelper_ConfigureRequest adds the matching skip header to the download request.
        /// </summary>
        private ParameterSimple pSkipReportHeaderHidden;
        private ParameterSimple pSkipReportSummaryHidden;
        private ParameterSimple pReportDefType;
        /// <summary>
        /// Turns a refresh token into a current access token and performs the report download POST.
        /// Its ConfigureRequest event is wired to HttpHelper_ConfigureRequest in PopulateTableSet.
        /// </summary>
        private IOAuth2WithRefreshTokenAPIHelper _oauth2APIHelper;
        private ParameterOAuth2Token pOAuth2;
        /// <summary>
        /// Built in PopulateTableSet from either the external config's client values or embedded
        /// encrypted ones. It also backs the CanAuthenticate table, the OAuth2 parameter and the
        /// permission list.
        /// </summary>
        private GoogleOAuth2Implementation _oauth2Implementation;

        #endregion

        // uses primitive strings for AWQL and XML to make this version easier to maintain - no objects to change with each release
        // https://developers.google.com/adwords/api/docs/appendix/reports

        #region Constructors and Standard Functions

        public override string Name
        {
            get { return "Garvovex Google AdWords Connector"; }
        }

        /// <summary>
        /// Returns the enum's member names sorted with the default string comparer. This is used to
        /// fill the report type dropdown alphabetically.
        /// </summary>
        private string[] getSortedEnums(Type e)
        {
            var ret = Enum.GetNames(e).ToList();
            ret.Sort();

            return ret.ToArray();
        }

        public override string HelpUrl
        {
            get { return ConvertHelpIdToURL("helpid:Google_adwords_connector"); }
        }

        public override string APIVersion
        {
            get { return API_VERSION; }
        }



        /// <summary>
        /// Fixed SOAP endpoints for the three services. Each request builds a new client against
        /// one of them using the shared _binding.
        /// </summary>
        private readonly EndpointAddress _managedCustomerServiceEndpoint =
            new EndpointAddress(
                "https://adwords.google.com/api/adwords/mcm/v201710/ManagedCustomerService");

        private readonly EndpointAddress _customerServiceEndpoint =
            new EndpointAddress(
                "https://adwords.google.com/api/adwords/mcm/v201710/CustomerService");

        private readonly EndpointAddress _reportDefServiceEndpoint =
            new EndpointAddress(
                "https://adwords.google.com/api/adwords/cm/v201710/ReportDefinitionService");


        /// <summary>
        /// Shared by all three SOAP clients. The receive limit is raised to just under
        /// Int32.MaxValue so large responses are not rejected at the default limit. Transport
        /// security is switched on in PopulateTableSet.
        /// </summary>
        private readonly BasicHttpBinding _binding = new BasicHttpBinding()
        {
            MaxReceivedMessageSize = 2147483646L
        };

        /// <summary>
        /// Builds all connector state and the table definitions. Each table lists the parameters it
        /// requires or accepts, and onRequestTable relies on that mapping, for example to decide
        /// whether a missing refresh token is an error.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            // Transport mode means the SOAP clients expect https endpoints, which matches all
            // three addresses above.
            _binding.Security.Mode = BasicHttpSecurityMode.Transport;

            var wrapper = new ExternalConfigWrapper(HostServices.Environment.ExternalConfig);
            // If the external config supplies all OAuth2 client values, those values are used
            // together with its redirect URL. Otherwise the client ID and secret are decrypted
            // from embedded values and no redirect URL is passed. Both branches request the email,
            // profile and AdWords scopes.
            if (wrapper.AreAllOAuth2ValuesPresent())
            {
                _oauth2Implementation = new GoogleOAuth2Implementation
                    (HostServices.APICallTracker, wrapper.CLIENT_ID, wrapper.CLIENT_SECRET, "email profile https://www.googleapis.com/auth/adwords", wrapper.REDIRECT_URL);
            }
            else
            {
                string CLIENT_ID =
                    Encryptor.Decrypt(
                        "E97CLLsJ62tR/Vk+904jFA==:d75gc7SEcqOe5F2pUicBVWq+DDl942oU8C974oUPwDzK5nFMMHeq/wRQY1hhwlHl7bQIpADIOgHHgIsOkT5vqEW9GeR2n/2FHrlD5WZhFH4=");
                string CLIENT_SECRET =
                    Encryptor.Decrypt("6IX4DaBUhmrNFTCPO5w4Jw==:1N0ycP/hKQsGM695FqmU6qhhCYM5z9fVcgWIOSMIalk=");

                _oauth2Implementation = new GoogleOAuth2Implementation
                    (HostServices.APICallTracker, CLIENT_ID, CLIENT_SECRET, "email profile https://www.googleapis.com/auth/adwords");
            }

            // A deployment's ExternalConfig may give its own developer token, as it gives its own client.
            ADWORDS_DEVELOPER_TOKEN = wrapper.Config?["DeveloperToken"]?.InnerText ??
                Encryptor.Decrypt(
                    "Ov2RHL4CWJG/e5ZdLWT4ew==:/YOLxm0Jl74pPZ7MZZNIlJDcKywwfEdH28QhajE2LaQ=");

            // The helper is tied to whichever OAuth2 implementation was chosen above. Subscribing
            // here means every request it sends raises HttpHelper_ConfigureRequest, but only
            // requests carrying a Request state object are changed there.
            _oauth2APIHelper = HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2Implementation);
            _oauth2APIHelper.ConfigureRequest += HttpHelper_ConfigureRequest;

            pOAuth2 = new ParameterOAuth2Token(_oauth2Implementation);
            pAWQL = new ParameterSimple("awqlQuery")
            {
                Label = "AWQL Query",
                ParameterMode = eInputParameterMode.Required,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.LongInput,
                InputHeight = 200
            };

            pClientId = new ParameterSimple("clientCustomerId")
            {
                Label = "Customer ID",
                ParameterMode = eInputParameterMode.Required,
                Type = eInputParameterType.String
            };

            // The customer ID must be exactly ten characters, all digits. For example, 1234567890
            // passes, while a form with dashes such as 123-456-7890 fails both rules.
            pClientId.AddValidationRule(new LengthValidationRule(10, 10));
            pClientId.AddValidationRule(new NumericValidationRule());

            pXMLQuery = new ParameterSimple("xmlReportDefinition")
            {
                Label = "XML Report Definition",
                ParameterMode = eInputParameterMode.Required,
                Type = eInputParameterType.XmlOutputFormat,
                UiType = eParameterExUIType.LongInput,
                InputHeight = 200
            };


            // The dropdown offers every ReportDefinitionReportType name except UNKNOWN, in sorted
            // order. onRequestTable reads the chosen name back with CurrentValueAsEnum.
            var enums = getSortedEnums(typeof(ReportDefinitionReportType)).Where(a => a != "UNKNOWN");
            pReportDefType = new ParameterSimple("reportType")
            {
                Label = "Report Type",
                ParameterMode = eInputParameterMode.Required,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.Dropdown
            }.SetPossibleValues(enums.ToArray());

            pSkipReportHeaderHidden = new ParameterSimple("skipReportHeader")
            {
                Label = "Exclude Report Header",
                ParameterMode = eInputParameterMode.Required,
                Type = eInputParameterType.Boolean,
                Hidden = true
            };

            pSkipReportSummaryHidden = new ParameterSimple("skipReportSummary")
            {
                Label = "Exclude Report Summary",
                ParameterMode = eInputParameterMode.Required,
                Type = eInputParameterType.Boolean,
                Hidden = true
            };

            // The connection check table needs only the OAuth2 token. Its notes include the revoke
            // access URL.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable(GoogleOAuth2Implementation.CheckAuthTable)
                .SetSchema(GoogleOAuth2Implementation.CanAuthTableSchema)
                .AsRequired(pOAuth2)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            // Customers needs only the token, whereas ManagedCustomers also requires the customer
            // ID, which is sent in the SOAP header.
            ts.AddTableDefinition("Customers")
                .SetColumns(Customers_Columns, eSchemaErrorMode.Fail, eSchemaColumnMode.AllowAdditionalColumns)
                .AsRequired(pOAuth2)
                .SetNotes("Returns details of all the customers directly accessible by the user authenticating the call.");

            ts.AddTableDefinition("ManagedCustomers")
                .SetColumns(ManagedCustomers_Columns, eSchemaErrorMode.Fail, eSchemaColumnMode.AllowAdditionalColumns)
                .AsRequired(pOAuth2, pClientId);

            // ReportDefinition needs a report type. The customer ID is optional here and, when
            // given, goes into the SOAP header.
            ts.AddTableDefinition("ReportDefinition")
                .SetColumns(ReportDefinition_Columns, eSchemaErrorMode.Fail, eSchemaColumnMode.AllowAdditionalColumns)
                .AsRequired(pOAuth2, pReportDefType)
                .AsOptional(pClientId)
                .SetNotes("Returns information about the requested report type - this might be useful for building your report queries (in AWQL or XML). Also available " +
                          buildLink("https://developers.google.com/adwords/api/docs/appendix/reports", "here") + ".");

            // This note is appended to the notes of both ad hoc report tables.
            var NOTES =
                "<br /><br />NOTE: If you are using the CountryCriteriaId field in the " +
                buildLink("https://developers.google.com/adwords/api/docs/appendix/reports/geo-performance-report",
                    "Geo Performance Report") + ", you should be able to use " +
                buildLink("https://developers.google.com/adwords/api/docs/appendix/geotargeting", "this page") +
                " to generate a CSV file allowing you to map between the numeric IDs of the location and their string names.";

            // The ad hoc tables are schemaless because their columns depend on the query.
            // processResponse builds the columns from the report that comes back.
            ts.AddTableDefinition("AdHocReportFromAWQL")
                .AsRequired(pOAuth2, pClientId, pAWQL)
                .SetSchemaless(eSchemaErrorMode.Fail)
                .AsOptional(pSkipReportHeaderHidden, pSkipReportSummaryHidden)
                .SetNotes(
                    "Allows you to specify an AdHoc report query using AWQL - see <a href='https://developers.google.com/adwords/api/docs/guides/awql' target='_blank'>this page</a> in conjunction with <a href='https://developers.google.com/adwords/api/docs/appendix/reports' target='_blank'>this page</a> for further information." +
                    NOTES);

            ts.AddTableDefinition("AdHocReportFromXML")
                .AsRequired(pOAuth2, pClientId, pXMLQuery)
                .SetSchemaless(eSchemaErrorMode.Fail)
                .AsOptional(pSkipReportHeaderHidden, pSkipReportSummaryHidden)
                .SetNotes("Allows you to specify an AdHoc report query using an XML report definition - see <a href='https://developers.google.com/adwords/api/docs/guides/reporting' target='_blank'>this page</a> in conjunction with <a href='https://developers.google.com/adwords/api/docs/appendix/reports' target='_blank'>this page</a> for further information." + NOTES);
        }

        /// <summary>
        /// Column order for the ManagedCustomers table. convertArrayOfObjects copies a property
        /// only when a column with its name exists, and DataColumnCollection.Contains ignores case.
        /// accountLabels is then overwritten by a custom callback.
        /// </summary>
        private static readonly string[] ManagedCustomers_Columns =
        {
            "customerId",
            "name",
            "currencyCode",
            "canManageClients",
            "dateTimeZone",
            "testAccount",
            "accountLabels"
        };

        /// <summary>
        /// Column order for the Customers table, filled by reflection from each returned Customer's
        /// matching properties.
        /// </summary>
        private static readonly string[] Customers_Columns =
        {
            "customerId",
            "descriptiveName",
            "currencyCode",
            "canManageClients",
            "dateTimeZone",
            "testAccount"
        };

        /// <summary>
        /// Column order for the ReportDefinition table, one row per ReportDefinitionField returned
        /// for the chosen report type.
        /// </summary>
        private static readonly string[] ReportDefinition_Columns =
        {
            "fieldName",
            "displayFieldName",
            "xmlAttributeName",
            "fieldType",
            "fieldBehavior",
            "canSelect",
            "canFilter",
            "isBeta",
            "isZeroRowCompatible"
        };

        #region SOAP

        /// <summary>
        /// A per-request snapshot of parameter values, so later steps never read the shared
        /// parameter objects. reportType is nullable, and the ReportDefinition case rejects the
        /// request when it has no value.
        /// </summary>
        private class Inputs
        {
            public string developerToken;
            public string xml;
            public string awql;
            public string refresh_token;
            public string clientId;
            public bool skipReportHeader;
            public bool skipReportSummary;
            public ReportDefinitionReportType? reportType;
        }

        /// <summary>
        /// State object passed with the report download POST. HttpHelper_ConfigureRequest
        /// recognises it by type and turns its customer ID, developer token and skip flags into
        /// headers.
        /// </summary>
        private class Request
        {
            public string clientCustomerId;
            public string developerToken;
            public string refresh_token;
            public bool skipReportHeader;
            public bool skipReportSummary;
        }

        #endregion

        /// <summary>
        /// Report download timeout in milliseconds: 1,800,000 ms is 30 minutes. It is applied only
        /// to requests that carry a Request state.
        /// </summary>
        private const int TIMEOUT = 1800000;

        private const string API_VERSION = "v201710";

        private const string REPORT_DOWNLOAD_URL = "https://adwords.google.com/api/adwords/reportdownload/v201710";

        /// <summary>
        /// Snapshots the inputs, checks authentication, then serves one table per call. Every SOAP
        /// case follows the same order: create a client, fetch an access token, run the call inside
        /// runWithOAuthHeader, then convert and write the result.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            var inputs = new Inputs();
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                inputs.refresh_token = pOAuth2.refresh_token;
                inputs.clientId = pClientId.CurrentValue;
                inputs.awql = pAWQL.CurrentValue;
                inputs.xml = pXMLQuery.CurrentValue;
                inputs.developerToken = ADWORDS_DEVELOPER_TOKEN;
                inputs.skipReportHeader = pSkipReportHeaderHidden.CurrentValueAsBool();
                inputs.skipReportSummary = pSkipReportSummaryHidden.CurrentValueAsBool();
                inputs.reportType = pReportDefType.CurrentValueAsEnum<ReportDefinitionReportType>();
            });

            // The refresh token is checked only for tables that use the OAuth2 parameter. The user
            // is notified, and every such table except CanAuthenticate then fails, so
            // CanAuthenticate can still report the unauthenticated state.
            if (String.IsNullOrEmpty(inputs.refresh_token) && tableSet.ContainsTableAndParameter(r.TableName, pOAuth2))
            {
                HostServices.AttemptToShowUserBalloon(Name + " not authenticated.");

                if (!r.TableName.EXT_AreSameLetters("CanAuthenticate"))
                    throw new APIConnectorException(String.Format("No refresh_token found for {0}", Name), this);
            }

            // A string switch matches table names exactly, so a name not listed here writes
            // nothing.
            switch (r.TableName)
            {
                case "CanAuthenticate":
                    r.WriteSingle(_oauth2Implementation.GetAuthCheckTable(inputs.refresh_token, DataHelper, Logger));
                    break;
                case "ReportDefinition":

                    ReportDefinitionField[] reporDef = null;
                    var reportDefSvc = new ReportDefinitionServiceInterfaceClient(_binding, _reportDefServiceEndpoint);
                    // The report type is checked after the client is created but before any token
                    // is fetched or any call is made.
                    if (!inputs.reportType.HasValue)
                        throw new APIConnectorException("No reportType specified.", this);

                    // The call is wrapped in an Action so runWithOAuthHeader can run it inside a
                    // scope that carries the bearer header. The out argument assigns reporDef
                    // through the closure, so reporDef is only set once reportInvoke has run.
                    Action reportInvoke = () =>
                    {
                        var hdr = new global::GoogleAdWordsConnector.ReportDefinitionService_201710.SoapHeader();
                        hdr.clientCustomerId = inputs.clientId;
                        hdr.developerToken = inputs.developerToken;

                        TrackAPICall(() => reportDefSvc.getReportFields(hdr, inputs.reportType.Value, out reporDef),
                            TrackingInfo.Table(r.TableName));
                    };


                    // A current access token is fetched from the refresh token just before the
                    // SOAP call.
                    var authToken =
                        _oauth2APIHelper.GetCurrentToken(inputs.refresh_token)
                            .AccessToken;
                    runWithOAuthHeader(reportDefSvc.InnerChannel, authToken, reportInvoke);

                    using (var dtOut = convertArrayOfObjects(reporDef, ReportDefinition_Columns))
                    {
                        r.WriteSingle(dtOut);
                    }

                    break;
                case "ManagedCustomers":
                    var msvc = new ManagedCustomerServiceInterfaceClient(_binding, _managedCustomerServiceEndpoint);
                    ManagedCustomerPage res = null;

                    // The Selector names the API fields the service should return. The table's
                    // columns use the returned entries' property names instead.
                    Action ac = () =>
                    {
                        var hdr = new global::GoogleAdWordsConnector.ManagedCustomerService_201710.SoapHeader()
                        {
                            clientCustomerId = inputs.clientId,
                            developerToken = inputs.developerToken
                        };

                        var sel = new Selector();
                        sel.fields = new[]
                        {
                                "Name",
                                "CustomerId",
                                "CanManageClients",
                                "CurrencyCode",
                                "DateTimeZone",
                                "TestAccount",
                                "AccountLabels"
                            };

                        TrackAPICall(() => msvc.get(hdr, sel, out res), TrackingInfo.Table(r.TableName));
                    };

                    string authToken2 =
                        _oauth2APIHelper.GetCurrentToken(inputs.refresh_token)
                            .AccessToken;
                    runWithOAuthHeader(msvc.InnerChannel, authToken2, ac);

                    // A page without entries still writes a table with the same columns and no
                    // rows, rather than writing nothing.
                    if (res.entries != null)
                    {
                        using (
                            var dt = convertArrayOfObjects(res.entries, (customer, row) =>
                            {
                                // accountLabels is an array of label objects, so the callback
                                // overwrites the cell with their names joined by commas. For
                                // example, labels named A and B give "A,B".
                                if (customer.accountLabels != null)
                                    row["accountLabels"] =
                                        String.Join(",", customer.accountLabels.Select(a => a.name).ToArray());
                            }, ManagedCustomers_Columns))
                        {
                            r.WriteSingle(dt);
                        }
                    }
                    else
                    {
                        using (var dt = DataHelper.CreateEmptyDataTable(ManagedCustomers_Columns))
                        {
                            r.WriteSingle(dt);
                        }
                    }

                    break;
                case "Customers":
                    // This follows the same pattern as ManagedCustomers, except that getCustomers
                    // returns an array directly and takes no selector.
                    var csvc = new CustomerServiceInterfaceClient(_binding, _customerServiceEndpoint);
                    Customer[] res2 = null;

                    Action ac2 = () =>
                    {
                        var hdr2 = new global::GoogleAdWordsConnector.CustomerService_201710.SoapHeader();
                        hdr2.clientCustomerId = inputs.clientId;
                        hdr2.developerToken = inputs.developerToken;

                        TrackAPICall(() => csvc.getCustomers(hdr2, out res2), TrackingInfo.Table(r.TableName));
                    };

                    string authToken3 =
                        _oauth2APIHelper.GetCurrentToken(inputs.refresh_token)
                            .AccessToken;
                    runWithOAuthHeader(csvc.InnerChannel, authToken3, ac2);

                    using (var dtOut = convertArrayOfObjects(res2, Customers_Columns))
                    {
                        r.WriteSingle(dtOut);
                    }

                    break;
                case "AdHocReportFromXML":
                    // The definition must ask for XML output, so the reply reaches the XML branch
                    // of processResponse. A definition with zero, several or non-XML
                    // downloadFormat elements is rejected before any request is sent.
                    var xmlDoc = Xml.CreateSafeXmlDocument();
                    xmlDoc.LoadXml(inputs.xml);
                    var downloadNodes = xmlDoc.GetElementsByTagName("downloadFormat");
                    if (downloadNodes.Count != 1 || downloadNodes[0].InnerText != "XML")
                        throw new APIConnectorException(
                            "You must include the element <downloadFormat>XML</downloadFormat>", this);

                    // The reserialised document is URL-encoded into the __rdxml form field.
                    var result = makePost(r, inputs, "__rdxml=" + WebUtility.UrlEncode(xmlDoc.OuterXml));

                    processResponse(r, result);

                    break;
                case "AdHocReportFromAWQL":
                    // The AWQL goes in the __rdquery field, and __fmt=XML asks for an XML reply
                    // here as well.
                    string result2 = makePost(r, inputs, "__rdquery=" + WebUtility.UrlEncode(inputs.awql) + "&__fmt=XML");

                    processResponse(r, result2);

                    break;
            }
        }

        /// <summary>
        /// Message properties added within an OperationContextScope apply to calls made on that
        /// channel while the scope is open. ac therefore has to make its call synchronously inside
        /// this method. The Authorization header is "Bearer " followed by the token.
        /// </summary>
        private void runWithOAuthHeader(IClientChannel channel, string token, Action ac)
        {
            using (new OperationContextScope(channel))
            {
                var requestProperty = new HttpRequestMessageProperty();
                requestProperty.Headers["Authorization"] = "Bearer " + token;
                OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = requestProperty;

                ac();
            }
        }


        /// <summary>
        /// Convenience overload with no per-row callback.
        /// </summary>
        private DataTable convertArrayOfObjects<T>(T[] vals, params string[] fieldsToInclude)
        {
            return convertArrayOfObjects(vals, null, fieldsToInclude);
        }



        /// <summary>
        /// Columns are fieldsToInclude in the given order, or every public property of T when none
        /// are given. For each object, every property whose name matches a column is copied, and
        /// then addCustom may adjust the row. Properties without a column are ignored, and a column
        /// without a matching property stays empty unless addCustom fills it.
        /// </summary>
        private DataTable convertArrayOfObjects<T>(T[] vals, Action<T, DataRow> addCustom, params string[] fieldsToInclude)
        {
            PropertyInfo[] pis = typeof(T).GetProperties();

            var dt = new DataTable();

            if (fieldsToInclude.Length > 0)
            {
                foreach (var fi in fieldsToInclude)
                    dt.Columns.Add(fi);
            }
            else
            {
                foreach (var pi in pis)
                    dt.Columns.Add(pi.Name);
            }

            foreach (T t in vals)
            {
                var dr = dt.NewRow();

                foreach (PropertyInfo pi in pis)
                    if (dt.Columns.Contains(pi.Name))
                    {
                        var name = pi.Name;
                        var value = pi.GetValue(t, null);

                        dr[name] = value;
                    }

                if (addCustom != null)
                    addCustom(t, dr);

                dt.Rows.Add(dr);
            }

            return dt;
        }



        /// <summary>
        /// A reply that starts with an XML declaration is parsed into a table. Columns come from
        /// the name attributes of report/table/columns/column, and rows come from report/table/row
        /// elements, each row reading one attribute per column; a missing attribute leaves the cell
        /// empty. Any other reply is handed to DataHelper as comma-delimited text.
        /// </summary>
        private void processResponse(RequestPackage r, string result)
        {
            if (result.StartsWith("<?xml "))
            {
                var xmlDoc = Xml.CreateSafeXmlDocument();
                xmlDoc.LoadXml(result);

                // The report name from the reply selects the per-report column typing in
                // setColumnType.
                var reportName = xmlDoc.SelectSingleNode("report/report-name").Attributes["name"].Value;

                using (var data = new DataTable())
                {
                    foreach (XmlNode node in xmlDoc.SelectNodes("report/table/columns/column"))
                    {
                        var name = node.Attributes["name"].InnerText;
                        var dc = data.Columns.Add(name);

                        setColumnType(reportName, name, dc);
                    }


                    var dColumns = data.Columns;
                    foreach (XmlNode node in xmlDoc.SelectNodes("report/table/row"))
                    {
                        var dr = data.NewRow();

                        foreach (DataColumn dc in dColumns)
                        {
                            var cNode = node.Attributes[dc.ColumnName];
                            if (cNode != null)
                                dr[dc.ColumnName] = cNode.InnerText;
                        }

                        data.Rows.Add(dr);
                    }

                    r.WriteSingle(data);
                }
            }
            else
            {

                using (var dt = DataHelper.ConvertDelimitedFileToDataTable(result, ",", true, false))
                {
                    r.WriteSingle(dt);
                }
            }
        }

        /// <summary>
        /// A column named day is tagged as a DateTime in yyyy-MM-dd form for every report. For the
        /// campaign performance report, startDate and endDate are dates too; the placeholder feed
        /// item report keeps them as strings. In both reports the IsValueNull check flags the value
        /// "--" as null, so an endDate of "--" is not parsed as a date.
        /// </summary>
        private void setColumnType(string reportName, string name, DataColumn dc)
        {
            // enforce core fields 
            if (name == "day")
            {
                dc.EXT_SetDataColumnTag(eDataType.DateTime, "yyyy-MM-dd");
                return;
            }

            switch (reportName)
            {
                case "CAMPAIGN_PERFORMANCE_REPORT":
                    if (name == "startDate" || name == "endDate")
                    {
                        dc.EXT_SetDataColumnTag(eDataType.DateTime, "yyyy-MM-dd");
                        dc.EXT_GetDataColumnTag().IsValueNull = str => str == "--";
                    }
                    break;
                case "PLACEHOLDER_FEED_ITEM_REPORT":
                    if (name == "startDate" || name == "endDate")
                    {
                        dc.EXT_SetDataColumnTag(eDataType.String, null);
                        dc.EXT_GetDataColumnTag().IsValueNull = str => str == "--";
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs for every request the OAuth2 helper sends. Only requests with a Request state, the
        /// report downloads from makePost, get the long timeout, the form content type and the
        /// clientCustomerId and developerToken headers. The skip headers are added only when their
        /// flag is true and are never sent as false.
        /// </summary>
        private void HttpHelper_ConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            var req = e.State as Request;
            if (req != null)
            {
                e.WebRequest.Timeout = TIMEOUT;

                e.WebRequest.ContentType = "application/x-www-form-urlencoded";

                var hd = e.WebRequest.Headers;
                hd["clientCustomerId"] = req.clientCustomerId;
                hd["developerToken"] = req.developerToken;

                if (req.skipReportSummary)
                    hd["skipReportSummary"] = "true";

                if (req.skipReportHeader)
                    hd["skipReportHeader"] = "true";
            }
        }

        /// <summary>
        /// Fetches a current access token and POSTs the form data to the report download URL,
        /// passing a Request whose values become headers, and returns the body as a string. A
        /// WebException with an XML body is rethrown with each child of the first ApiError element
        /// written as name: text, joined by commas; for example, a child &lt;a&gt;b&lt;/a&gt; gives
        /// "a: b". Any other WebException is wrapped in a generic message.
        /// </summary>
        private string makePost(RequestPackage r, Inputs inputs, string postData)
        {
            var xmlDoc = Xml.CreateSafeXmlDocument();

            string result = "";
            try
            {
                string token = _oauth2APIHelper.GetCurrentToken(inputs.refresh_token).AccessToken;

                result = _oauth2APIHelper.RequestWithAccessToken(eHTTPMethod.POST,
                    REPORT_DOWNLOAD_URL, token,
                        postData,
                        new Request
                        {
                            refresh_token = inputs.refresh_token,
                            developerToken = inputs.developerToken,
                            clientCustomerId = inputs.clientId,
                            skipReportHeader = inputs.skipReportHeader,
                            skipReportSummary = inputs.skipReportSummary
                        }, TrackingInfo.Table(r.TableName)
                    ).ReadString();
            }
            catch (WebException ex)
            {
                string responseBody = new WebExceptionDetails(ex).ResponseBody;
                if (!String.IsNullOrEmpty(responseBody) && responseBody.StartsWith("<?xml"))
                {
                    xmlDoc.LoadXml(responseBody);
                    var msgs = new List<string>();

                    foreach (XmlNode errorNode in xmlDoc.SelectSingleNode("//ApiError").ChildNodes)
                    {
                        msgs.Add(errorNode.Name + ": " + errorNode.InnerText);
                    }

                    throw new APIConnectorException("Error downloading AdWords report: " + String.Join(",", msgs), ex);
                }
                else
                    throw new APIConnectorException("Error downloading AdWords report.", ex);
            }

            return result;
        }

        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return UsefulLink.Single("AdWords API Release Notes",
                "https://developers.google.com/adwords/api/docs/reference/");
        }

        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("Reporting API", "https://developers.google.com/adwords/api/docs/guides/reporting");
        }

        /// <summary>
        /// Permissions are the OAuth2 implementation's URLs plus a wildcard for the AdWords API
        /// path, which is added only if not already in the list.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            return new SimpleRequiredPermissionsList(_oauth2Implementation.GetOAuthUrls().ToArray())
                .AddIfNotPresent(new[] { "https://adwords.google.com/api/adwords/*" });
        }

        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return UsefulLink.Single("AdWords API Terms and Conditions", "https://developers.google.com/adwords/api/docs/terms");
        }

        /// <summary>
        /// Reuses the OAuth2 implementation's revoke URL, which also appears in the CanAuthenticate
        /// table notes.
        /// </summary>
        public override string GetRevokeAccessURL()
        {
            return GoogleOAuth2Implementation.OAUTH_REVOKE_URL;
        }

        public override string GetRSSFeedForAPI()
        {
            return "http://feeds.feedburner.com/blogspot/lQlzL";
        }

        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return UsefulLink.Single("Ads Status Dashboard", "https://ads.google.com/status");
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.TierEnterpriseE;
        }

        public override string LefAttributeName
        {
            get { return "GOOGLEADWORDS"; }
        }
        #endregion
    }
}
