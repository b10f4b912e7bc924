/*
 * Exposes the DoubleClick for Publishers SOAP services as host tables: reports, saved queries,
 * networks and PQL (Publisher Query Language) results. PopulateTableSet builds the OAuth2 objects
 * and the parameter definitions. onRequestTable copies the validated parameter values into an
 * Inputs snapshot and then dispatches on the table name. Report tables build or fetch a
 * ReportQuery, and runReport starts a job, polls its status, downloads the gzipped tab-separated
 * output and writes it either raw or as a DataTable. Each SOAP service call here goes through
 * runWithHeader, which attaches the bearer token, and all clients reuse the binding that OnInit
 * configures.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;
using APIConnectorInterfaces.HTTP_and_Authorisation.SOAP;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using DoubleClickConnector.DFP_201708_Reports;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Data;
using DateTime = System.DateTime;

namespace DoubleClickConnector
{



    /// <summary>
    /// One instance holds a single set of parameter objects and OAuth2 helpers. Per-request values
    /// are read out of those parameters only inside the validation callback in onRequestTable, and
    /// later steps work from that copy.
    /// </summary>
    public class GoogleDFPConnector : APIConnectorBase, IUseNonStandardHTTPCalls, IAmAnInterfaceWhichCanBeAppliedToAConnector
    {
        public override String Name
        {
            get
            {
                return "Garvovex Google DoubleClick For Publishers Connector";
            }
        }


        /// <summary>
        /// Shared by every runReport call. OnInit sets TSV output, gzip compression, no report
        /// properties and no totals row. The download code depends on this, because it always
        /// gunzips the stream and parses tab-separated text with the first row as headers.
        /// </summary>
        readonly ReportDownloadOptions reportOptions = new ReportDownloadOptions();


        /// <summary>
        /// Returned by APIVersion; the three endpoint addresses below embed the same version
        /// segment, so changing one means changing all four.
        /// </summary>
        const string VERSION = "v201708";
        readonly EndpointAddress networkEndpoint = new EndpointAddress("https://ads.google.com/apis/ads/publisher/v201708/NetworkService");
        readonly EndpointAddress reportEndPoint = new EndpointAddress("https://ads.google.com/apis/ads/publisher/v201708/ReportService");
        readonly EndpointAddress pqlEndPoint = new EndpointAddress("https://ads.google.com/apis/ads/publisher/v201708/PublisherQueryLanguageService");
        /// <summary>
        /// Configured once in OnInit (transport security, large message size, long timeouts) and
        /// passed to every service client this class constructs.
        /// </summary>
        readonly BasicHttpBinding binding = new BasicHttpBinding();
        /// <summary>
        /// Used for the progress-bar total (60 * MAX_MINUTES seconds) and in the timeout message of
        /// the report polling loop.
        /// </summary>
        private const int MAX_MINUTES = 120;

        /// <summary>
        /// Parameter definitions created in PopulateTableSet. Their CurrentValue is read only
        /// inside the callback passed to ValidateAndUpdateParameterCurrentValuesThreadSafe.
        /// </summary>
        ParameterSimple pNetworkCode;
        ParameterSimple pCustomFieldIds;
        ParameterSimple pDimensions;
        ParameterSimple pColumns;

        ParameterSimple pAddUnitView;
        ParameterSimple pDimensionAttributes;
        ParameterSimple pReportFilter;
        ParameterSimple pStartDate;
        ParameterSimple pEndDate;
        ParameterSimple pDateRangeType;

        ParameterSimple pPQL;

        ParameterSimple pSavedQueryId;

        ParameterSimple pDimensionFilters;





        /// <summary>
        /// Built in PopulateTableSet. CanAuthenticate, GetRequiredPermissions and the token helper
        /// all depend on it existing first.
        /// </summary>
        GoogleOAuth2Implementation _oauth2Implementation;

        /// <summary>
        /// Hands out access tokens for a stored refresh token. runReport passes true as a second
        /// argument to force a new token when the current one has expired or authentication has
        /// failed.
        /// </summary>
        IOAuth2WithRefreshTokenAPIHelper _oauth2APIHelper;


        /// <summary>
        /// Token parameter required by every table defined here. Its refresh_token is copied into
        /// Inputs and checked before dispatch.
        /// </summary>
        ParameterOAuth2Token pOAuth2;

        public override String HelpUrl { get { return ConvertHelpIdToURL("helpid:Google_dfp_connector"); } }


        public override string APIVersion
        {
            get { return VERSION; }
        }



        /// <summary>
        /// Reports a fixed sunset date for the API version this connector targets.
        /// </summary>
        public override System.DateTime? SunsetDate { get { return new DateTime(2018, 8, 31);} }


        /// <summary>
        /// Start and end dates stay in the query string only for the two report tables when the
        /// request's dateRangeType (else the stored one) is CUSTOM_DATE. Otherwise they are removed,
        /// so unused dates do not vary the request.
        /// </summary>
        protected override void TweakQueryStringParameters(string tableName, NameValueCollection queryParams)
        {
            // Lowercasing makes the table match case-insensitive, unlike the exact-case switch in
            // onRequestTable.
            string low_table = tableName.ToLower();

            //only include start and end dates in query string when date range type is customDte
            if (low_table == "report" || low_table == "reportraw")
            {
                // Reads the request's value, falling back to the saved setting, then to an empty string.
                string currDateRangeType = queryParams["dateRangeType"] ?? this.Settings.GetSetting("dateRangeType", "").ToString();
                // The enum is compared by name because query parameters hold text. Any other
                // value, including the empty-string fallback, strips both dates.
                if (currDateRangeType != DFP_201708_Reports.DateRangeType.CUSTOM_DATE.ToString())
                {
                    queryParams.Remove("startDate");
                    queryParams.Remove("endDate");
                }
            }
        }


        #region RequestTable

        /// <summary>
        /// Sets defaults on the objects shared by all requests; the download and parsing steps in
        /// runReport assume these export options.
        /// </summary>
        protected override void OnInit()
        {
            reportOptions.exportFormat = ExportFormat.TSV;
            // Generated SOAP proxy types omit value-type fields unless the matching *Specified
            // flag is true, so each option is paired with its flag.
            reportOptions.exportFormatSpecified = true;
            reportOptions.useGzipCompression = true;
            reportOptions.useGzipCompressionSpecified = true;
            reportOptions.includeReportProperties = false;
            reportOptions.includeReportPropertiesSpecified = true;
            reportOptions.includeTotalsRow = false;
            reportOptions.includeTotalsRowSpecified = true;

            binding.Security.Mode = BasicHttpSecurityMode.Transport;
            // One below int.MaxValue, so large SOAP responses such as PQL result sets are not
            // rejected for size.
            binding.MaxReceivedMessageSize = 2147483646;
            // Set timeout to max 60*2
            binding.SendTimeout = TimeSpan.FromMinutes(120);
            // The send and receive timeouts match the 120-minute ceiling that runReport enforces
            // on report polling.
            binding.ReceiveTimeout = TimeSpan.FromMinutes(120);
        }

        /// <summary>
        /// Builds the OAuth2 objects first, because pOAuth2 and the token helper wrap
        /// _oauth2Implementation. It then defines the parameters and registers each table with its
        /// required and optional parameters.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            //This based on values supplied in the Visual Studio Project
            ExternalConfigWrapper wrapper = new ExternalConfigWrapper(this.HostServices.Environment.ExternalConfig);

            // Credentials from the external configuration win when all OAuth2 values are present;
            // only that branch passes a redirect URL.
            if (wrapper.AreAllOAuth2ValuesPresent() == true)
            {
                _oauth2Implementation = new GoogleOAuth2Implementation(HostServices.APICallTracker, wrapper.CLIENT_ID, wrapper.CLIENT_SECRET, "email profile https://www.googleapis.com/auth/dfp", wrapper.REDIRECT_URL);
            }
            else
            {
                //These are used if a Visual Studio release is not being built.
                String CLIENT_ID = Encryptor.Decrypt("<ENCRYPTED_CLIENT_ID>");
                string CLIENT_SECRET = Encryptor.Decrypt("<ENCRYPTED_CLIENT_SECRET>");
                _oauth2Implementation = new GoogleOAuth2Implementation(HostServices.APICallTracker, CLIENT_ID, CLIENT_SECRET, "email profile https://www.googleapis.com/auth/dfp");
            }
            // Must follow the implementation assignment above, since the helper is created from
            // it.
            _oauth2APIHelper = HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2Implementation);

            pOAuth2 = new ParameterOAuth2Token(_oauth2Implementation);

            // Shared input height for the multi-select list boxes.
            int height = 100;

            //note that these are arrays - if you don't assign values to them in PrepareAndValidateSettings
            //they will fall back on their defaults - means you don't have to guess which ones you need to set up

            pDimensions = new ParameterSimple("dimensions") { Label= "Dimensions", Type=eInputParameterType.String, UiType= eParameterExUIType.MultiSelect, InputHeight = height };
            pColumns = new ParameterSimple("columns") { Label= "Columns", Type=eInputParameterType.String, UiType= eParameterExUIType.MultiSelect, InputHeight = height };
            pDimensionAttributes = new ParameterSimple("dimensionAttributes") { Label= "Dimension Attributes", Type=eInputParameterType.String, UiType= eParameterExUIType.MultiSelect, InputHeight = height };
            pDimensionFilters = new ParameterSimple("dimensionFilters") { Label= "Dimension Filters", Type=eInputParameterType.String, UiType= eParameterExUIType.MultiSelect, InputHeight = height };
            pDimensionFilters.Hidden = true;
            // Parsed with EXT_FromCSV in buildReportQueryFromInputParameters, but only when
            // non-empty.
            pCustomFieldIds = new ParameterSimple("customFieldIds") { Label = "Custom Field IDs (comma separated list)", Notes="The corresponding dimension(s) (i.e. LINE_ITEM_NAME, ORDER_NAME or CREATIVE_NAME) should also be selected.", Type = eInputParameterType.String, UiType = eParameterExUIType.Textbox};



            // Choices are the enum member names, so a selected value parses straight back through
            // Enum.Parse in parseEnumArray.
            pDimensions.SetPossibleValues(getSortedEnums(typeof(Dimension)));
            pColumns.SetPossibleValues(getSortedEnums(typeof(Column)));
            pDimensionAttributes.SetPossibleValues(getSortedEnums(typeof(DimensionAttribute)));


            // TOP_LEVEL is the default because parseEnum calls Enum.Parse on this value
            // unconditionally when building a report query.
            pAddUnitView = new ParameterSimple("adUnitView") { Label= "AdUnitView", Type=eInputParameterType.String, DefaultValue="TOP_LEVEL", UiType= eParameterExUIType.Combo };
            pAddUnitView.SetPossibleValues(getSortedEnums(typeof(ReportQueryAdUnitView)));



            // No default, but the report tables list it as required; parseEnum in
            // buildReportQueryFromInputParameters needs a valid member name.
            pDateRangeType = new ParameterSimple("dateRangeType") { Label= "Date Range Type", Type=eInputParameterType.String, UiType= eParameterExUIType.Combo };
            pDateRangeType.SetPossibleValues(getSortedEnums(typeof(DateRangeType)));



            // Matched by string equality against each saved query's id.ToString() in
            // onRequestTable.
            pSavedQueryId = new ParameterSimple("savedQueryId") { Label= "ID of Saved Query", Notes="You can retrieve this using ths SavedQueries table.", ParameterMode=eInputParameterMode.Required, Type = eInputParameterType.String };



            pPQL = new ParameterSimple("pql") { Label="PQL (Publisher Query Language)", Notes="e.g. 'select CountryCode, Name from Geo_Target'", ParameterMode=eInputParameterMode.Required, Type = eInputParameterType.String};
            // Copied into the SOAP header of report, saved-query and PQL calls; the Networks call
            // does not use it.
            pNetworkCode = new ParameterSimple("networkCode") { Label= "Network Code", ParameterMode=eInputParameterMode.Required, Type = eInputParameterType.String };

            pStartDate = new ParameterSimple("startDate") { Label= "Start Date", Type=eInputParameterType.Date, UiType = eParameterExUIType.Textbox };
            pEndDate = new ParameterSimple("endDate") { Label= "End Date", Type=eInputParameterType.Date, UiType = eParameterExUIType.Textbox };

            // When non-empty, runReport wraps this text in a Statement on the ReportQuery before
            // starting the job.
            pReportFilter = new ParameterSimple("reportFilter") { Label= "Statement", Notes="e.g. WHERE status = 'ACTIVE' ORDER BY id LIMIT 30", Type = eInputParameterType.String, UiType = eParameterExUIType.Textbox};




            // Serves as the host's connection check table, using the schema and check table
            // supplied by GoogleOAuth2Implementation.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable(GoogleOAuth2Implementation.CheckAuthTable)
                .SetSchema(GoogleOAuth2Implementation.CanAuthTableSchema)
                .AsRequired(pOAuth2)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));
            // Needs only the token; its output includes the networkCode values the other tables
            // require.
            ts.AddTableDefinition("Networks")
                .AsRequired(pOAuth2);


            // Report and ReportRaw share parameters and code; only the table name's "Raw" suffix
            // decides the output form in runReport.
            ts.AddTableDefinition("Report")
                .AsRequired(pOAuth2, pNetworkCode, pDateRangeType, pDimensions, pColumns)
                .AsOptional(pStartDate, pEndDate, pAddUnitView, pDimensionAttributes, pDimensionFilters,pReportFilter, pCustomFieldIds)
                .SetNotes("See <a href='https://developers.google.com/doubleclick-publishers/docs/reference/v201708/ReportService.ReportQuery' target='_blank'>this page</a> for a more detailed description of the dimensions, metrics and other input parameters and <a href='https://developers.google.com/doubleclick-publishers/docs/reference/v201708/ReportService.Statement' target='_blank'>this page</a> for notes on the Statement parameter.<br /><br />If you see anything on the <a href='https://developers.google.com/doubleclick-publishers/docs/reference/v201708/ReportService.ReportQuery' target='_blank'>report query</a> which you think is missing please let us know.")
                ;

            // Declared raw with tab-separated data, matching the unparsed TSV that runReport
            // writes for names ending in "Raw".
            ts.AddTableDefinition("ReportRaw")
               .SetIsRaw(TableDefinition.eRawDataType.TabSeparatedVariables)
               .AsRequired(pOAuth2, pNetworkCode, pDateRangeType, pDimensions, pColumns)
               .AsOptional(pStartDate, pEndDate, pAddUnitView, pDimensionAttributes, pDimensionFilters, pReportFilter,  pCustomFieldIds)
                .SetNotes("See <a href='https://developers.google.com/doubleclick-publishers/docs/reference/v201708/ReportService.ReportQuery' target='_blank'>this page</a> for a more detailed description of the dimensions, metrics and other input parameters and <a href='https://developers.google.com/doubleclick-publishers/docs/reference/v201708/ReportService.Statement' target='_blank'>this page</a> for notes on the Statement parameter.<br /><br />If you see anything on the <a href='https://developers.google.com/doubleclick-publishers/docs/reference/v201708/ReportService.ReportQuery' target='_blank'>report query</a> which you think is missing please let us know.<br /><br />This table returns the unprocessed result from the API (currently set to tab separated values).")
                ;


            // The columns must match exactly; savedQueries builds its table from the same
            // SavedQueriesTable_Columns array, in the same order.
            ts.AddTableDefinition("SavedQueries")
               .AsRequired(pOAuth2, pNetworkCode)
               .SetColumns(SavedQueriesTable_Columns, eSchemaErrorMode.SchemaMustMatchExactly, eSchemaColumnMode.ColumnCountMustMatchExactly)
               .SetNotes("Retrieves a list of saved queries which are compatible with the current API version used by the connector (v201708) using <a href='https://developers.google.com/doubleclick-publishers/docs/reference/v201708/ReportService#getsavedqueriesbystatement' target='_blank'>this</a>. Note that you will only be able to run reports which are compatible with the current API version.");

            // Runs a stored ReportQuery looked up by savedQueryId instead of one built from
            // individual parameters.
            ts.AddTableDefinition("ReportViaSavedQuery")
               .AsRequired(pOAuth2, pNetworkCode, pSavedQueryId)
                .SetNotes("Allows you to run a saved query (see SavedQueries table).")
                ;


            ts.AddTableDefinition("ReportViaSavedQueryRaw")
               .SetIsRaw(TableDefinition.eRawDataType.TabSeparatedVariables)
               .AsRequired(pOAuth2, pNetworkCode, pSavedQueryId)
                .SetNotes("Allows you to run a saved query (see SavedQueries table).<br /><br />This table returns the unprocessed result from the API (currently set to tab separated values).")
                ;


            // The query text is sent as-is to the PQL select call, and the result set is flattened
            // into a DataTable.
            ts.AddTableDefinition("PQL")
               .AsRequired(pOAuth2, pNetworkCode, pPQL)
               .SetNotes("Allows you to run a <a href='https://developers.google.com/doubleclick-publishers/docs/reference/v201708/PublisherQueryLanguageService.Statement' target='_blank'>PQL Statement</a> and select columns of interest from various <a href='https://developers.google.com/doubleclick-publishers/docs/reference/v201708/PublisherQueryLanguageService' target='_blank'>various tables</a>.");


            // runPQL checks for the "AsXml" suffix and writes the captured SOAP response instead
            // of a DataTable.
            ts.AddTableDefinition("PQLAsXml")
              .SetIsRaw(TableDefinition.eRawDataType.XML)
              .AsRequired(pOAuth2, pNetworkCode, pPQL)
              .SetNotes("Allows you to run a <a href='https://developers.google.com/doubleclick-publishers/docs/reference/v201708/PublisherQueryLanguageService.Statement' target='_blank'>PQL Statement</a> and select columns of interest from various <a href='https://developers.google.com/doubleclick-publishers/docs/reference/v201708/PublisherQueryLanguageService' target='_blank'>various tables</a>.<br /><br />This tables returns the raw XML SOAP response from the DFP API for direct processing in your application. This might be useful if your results contain some of the more complex data types such as SetValue and ObjectValue which the 'PQL' table does not yet support.")
              ;



        }



        /// <summary>
        /// Snapshot of parameter values for one request, so the work after validation does not read
        /// the shared parameter objects.
        /// </summary>
        class Inputs
        {
            internal string pql;
            internal string networkCode;
            internal string refresh_token;
            internal string dimensions;
            internal string columns;
            internal string adUnitView;
            internal string customFieldIds;
            internal string dimensionAttributes;
            internal string reportFilter;
            internal string startDate;
            internal string endDate;
            internal string dateRangeType;
            internal string savedQueryId;
        }

        /// <summary>
        /// Validates parameters and snapshots them, rejects unauthenticated requests except
        /// CanAuthenticate, then routes by exact table name to the matching worker method.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            Inputs inputs = new Inputs();
            // Every value is copied inside the callback, where the parameters hold this request's
            // validated values.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                inputs.dateRangeType = pDateRangeType.CurrentValue;
                inputs.pql = this.pPQL.CurrentValue;

                inputs.customFieldIds = pCustomFieldIds.CurrentValue;
                inputs.networkCode = this.pNetworkCode.CurrentValue;
                inputs.dimensions = pDimensions.CurrentValue;
                inputs.columns = pColumns.CurrentValue;
                inputs.adUnitView = this.pAddUnitView.CurrentValue;
                inputs.dimensionAttributes = pDimensionAttributes.CurrentValue;
                inputs.reportFilter = pReportFilter.CurrentValue;
                inputs.startDate = pStartDate.CurrentValue;
                inputs.endDate = pEndDate.CurrentValue;
                inputs.refresh_token = this.pOAuth2.refresh_token;

                inputs.savedQueryId = this.pSavedQueryId.CurrentValue;
            });


            // All tables here require pOAuth2, so a missing refresh token always shows the
            // balloon. CanAuthenticate still proceeds so it can report the unauthenticated state;
            // every other table throws.
            if (string.IsNullOrEmpty(inputs.refresh_token) && tableSet.ContainsTableAndParameter(r.TableName, pOAuth2))
            {
                HostServices.AttemptToShowUserBalloon(Name + " not authenticated.");
                if (r.TableName.EXT_AreSameLetters("CanAuthenticate", true) == false)
                {
                    throw new APIConnectorException(String.Format("No refresh_token found for {0}", this.Name), this);
                }
            }

            // Case-sensitive match: a name differing only in case falls through to default and is
            // reported as unsupported.
            switch (r.TableName)
            {
                case "CanAuthenticate":
                    {
                        using (DataTable dt = _oauth2Implementation.GetAuthCheckTable(inputs.refresh_token, DataHelper, Logger))
                        {
                            r.WriteSingle(dt);
                        }

                        break;
                    }


                case "Networks":
                    network(inputs, r);
                    break;

                case "SavedQueries":
                    savedQueries(inputs, r);
                    break;


                case "Report":
                // Both names build the query from parameters; runReport handles the Raw
                // difference.
                case "ReportRaw":
                    //ReportService

                    ReportQuery rq = buildReportQueryFromInputParameters(inputs);

                    runReport(inputs, r, rq);

                    break;

                case "ReportViaSavedQuery":
                case "ReportViaSavedQueryRaw":
                    {
                        // Fetches all saved queries for the network and filters by id locally,
                        // rejecting both a null and an empty result.
                        SavedQuery[] queries = getSavedQueries(inputs, r);
                        if (queries == null || queries.Count() == 0)
                        {
                            throw new APIConnectorException("No saved queries found.", this);
                        }

                        //find the one we're after from the input parameter
                        SavedQuery sq = queries.SingleOrDefault(a => a.id.ToString() == inputs.savedQueryId);
                        // SingleOrDefault yields null when no id matches and throws if more than
                        // one entry shares the id.
                        if (sq == null)
                        {
                            throw new APIConnectorException("No saved query found for id " + inputs.savedQueryId, this);
                        }
                        else if (sq.isCompatibleWithApiVersion == false)
                        {
                            throw new APIConnectorException("Saved query found for id " + inputs.savedQueryId + " but isCompatibleWithApiVersion is false.", this);
                        }
                        else
                        {
                            runReport(inputs, r, sq.reportQuery);

                        }
                        break;
                    }

                case "PQL":
                case "PQLAsXml":
                    runPQL(inputs, r, _oauth2APIHelper);
                    break;

                // These names are handled explicitly but end the same way as the default case.
                case "AdUnitsByStatement":
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);

                case "AdUnitSizesByStatement":
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);

                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }

        /// <summary>
        /// Gets an alphabetically sorted enum - used to populate combo boxes.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private String[] getSortedEnums(Type e)
        {
            // Sorting uses the default string comparison of the current culture.
            List<String> names = Enum.GetNames(e).ToList();
            names.Sort();

            return names.ToArray();
        }


        /// <summary>
        /// Enum.Parse is case-sensitive here; a null value or an unknown name throws, so callers
        /// must pass a valid member name.
        /// </summary>
        private T parseEnum<T>(String s)
        {
            return (T)Enum.Parse(typeof(T), s);
        }

        /// <summary>
        /// Returns null for null or empty input, which leaves the ReportQuery field unset.
        /// Otherwise it splits on commas and logs and skips any piece that fails to parse. For
        /// example, "X,Y" where only X is a member gives a one-element array. Input where no piece
        /// is a member gives an empty array, not null.
        /// </summary>
        private T[] parseEnumArray<T>(String s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }

            List<T> l = new List<T>();
            string[] subStrings = s.Split(char.Parse(","));
            foreach (string subString in subStrings)
            {

                try
                {
                    T val = (T)Enum.Parse(typeof(T), subString);
                    l.Add(val);
                }
                catch (Exception ex)
                {
                    Logger.Error(this, ex, "Error parsing " + subString);
                }
            }

            return l.ToArray();
        }

        #endregion


        /// <summary>
        /// Turns the Inputs strings into a ReportQuery. Enum names are parsed, explicit dates are
        /// added only for custom ranges, and optional lists are left null when empty.
        /// </summary>
        private ReportQuery buildReportQueryFromInputParameters(Inputs i)
        {
            ReportQuery rq = new ReportQuery();

            //date range type is always required
            DateRangeType drt = parseEnum<DateRangeType>(i.dateRangeType);
            // Each *Specified flag set true makes the serializer actually send the matching value.
            rq.dateRangeType = drt;
            rq.dateRangeTypeSpecified = true;

            //but only need start and end dates if it's custom date range
            if (drt == DateRangeType.CUSTOM_DATE)
            {
                // Only custom ranges send dates. Each parsed DateTime is split into the day, month
                // and year fields of the SOAP Date, so any time of day is dropped.
                DateTime from = APIConnectorInterfaces.Helpers.Parsing.ParseStandardDateString(i.startDate);
                DateTime to = APIConnectorInterfaces.Helpers.Parsing.ParseStandardDateString(i.endDate);

                rq.startDate = new Date()
                {
                    day = from.Day,
                    month = from.Month,
                    year = from.Year
                };
                // Without these flags the day, month and year fields would be omitted from the
                // serialized request.
                rq.startDate.daySpecified = true;
                rq.startDate.monthSpecified = true;
                rq.startDate.yearSpecified = true;

                rq.endDate = new Date()
                {
                    day = to.Day,
                    month = to.Month,
                    year = to.Year
                };
                rq.endDate.daySpecified = true;
                rq.endDate.monthSpecified = true;
                rq.endDate.yearSpecified = true;
            }




            // Left null when empty, so no custom field ids are sent.
            if (string.IsNullOrEmpty(i.customFieldIds) == false)
            {
                rq.customFieldIds = i.customFieldIds.EXT_FromCSV();
            }


            //parse the enums and assign they found something
            ReportQueryAdUnitView adUnitView = parseEnum<ReportQueryAdUnitView>(i.adUnitView);
            // parseEnum throws before this point if adUnitView is empty or not a member name.
            rq.adUnitView = adUnitView;
            rq.adUnitViewSpecified = true;



            // Each of these is null when its input is empty, and an array of the parsed members
            // otherwise.
            rq.dimensions = parseEnumArray<Dimension>(i.dimensions);
            rq.columns = parseEnumArray<Column>(i.columns);
            rq.dimensionAttributes = parseEnumArray<DimensionAttribute>(i.dimensionAttributes);

            return rq;
        }

        /// <summary>
        /// Starts a report job, polls until COMPLETED (or FAILED, timeout or cancellation), gets a
        /// download URL and writes the gunzipped TSV. Every service call goes through the local run
        /// wrapper, which retries once.
        /// </summary>
        private void runReport(Inputs i, RequestPackage r, ReportQuery rq)
        {
            //SET SOAP PROPERTIES

            SoapRequestHeader srh = new SoapRequestHeader();
            // token is captured by both lambdas below and reassigned by refreshToken, so later
            // calls pick up the new access token.
            var token = _oauth2APIHelper.GetCurrentToken(i.refresh_token);
            int noRefreshes = 0;

            //close method scope so we can easily refresh access token as necessary
            Action<bool> refreshToken = (bool force) =>
            {

                // The non-short-circuit | still evaluates both sides. A forced refresh ignores the
                // expiry time, and each refresh increments noRefreshes for the trace message.
                if (DateTime.Now >= token.Expires | force)
                {
                    noRefreshes += 1;
                    Logger.Trace(this, "Access token refreshed for " + noRefreshes + " time.");
                    token = _oauth2APIHelper.GetCurrentToken(i.refresh_token, true);
                }
            };


            // Runs one SOAP call with the current token. On an ApiException fault it waits 5 s for
            // a quota error, forces a token refresh for an authentication failure, rethrows
            // unsupported-attribute errors, and otherwise waits 1 s. It then makes exactly one
            // more attempt. Other exception types propagate without a retry.
            Action<IClientChannel, Action, TrackingInfo> run = (IClientChannel channel, Action a, TrackingInfo trackingInfo) =>
            {
                try
                {
                    DateTime start = DateTime.Now;
                    runWithHeader(channel, token.AccessToken, a);

                    // Attempt 1 is tracked only when it succeeds; a failed first attempt is
                    // tracked as part of the retry below.
                    TrackAPICall(start, trackingInfo.AddAttempt("Attempt 1"));
                }
                catch (FaultException<ApiException> ex)
                {
                    // Matched by exact message text, so any variation falls to the generic branch
                    // with its 1-second wait.
                    if (ex.Message == "[QuotaError.EXCEEDED_QUOTA @ ]")
                    {
                        Logger.Warn(this, ex, "[QuotaError.EXCEEDED_QUOTA @ ] Will wait 5 seconds and try one more time.");
                        //pause

                        Thread.Sleep(5000);
                    }
                    else if (ex.Message == "[AuthenticationError.AUTHENTICATION_FAILED @ ]")
                    {
                        Logger.Warn(this, ex, "[AuthenticationError.AUTHENTICATION_FAILED @ ] Will attempt to refresh token, and try one more time.");

                        //force refresh
                        refreshToken(true);

                    }
                    else
                    {
                        if (ex.Message.Contains("ATTRIBUTES_NOT_SUPPORTED_FOR_REQUEST"))
                        {
                            // A bare throw keeps the original stack and skips the second attempt.
                            throw;
                        }

                        Logger.Error(this, ex, "Error on first attempt at running a DFP request. Will wait 1 second and try once more.");

                        Thread.Sleep(1000);

                    }

                    // The retry reads token again, so it uses a token refreshed in the
                    // authentication branch.
                    DateTime start = DateTime.Now;
                    try
                    {
                        runWithHeader(channel, token.AccessToken, a);
                    }
                    finally
                    {
                        // The finally block records Attempt 2 whether it succeeds or throws.
                        TrackAPICall(start, trackingInfo.AddAttempt("Attempt 2"));
                    }
                }
            };




            // The same header object is reused for every call on this job.
            srh.networkCode = i.networkCode;
            srh.applicationName = CONSTS.ProductName;

            ReportJob reportJob = new ReportJob()
            {
                reportQuery = rq
            };

            // Replaced through the out parameter of runReportJob; its id identifies the job for
            // all later calls.
            ReportJob rjJobOutput = new ReportJob();
            // Written by each getReportJobStatus call before the loop tests it, so the initial
            // COMPLETED is never what the loop sees.
            ReportJobStatus rw_pout = ReportJobStatus.COMPLETED;



            // One client is reused for the start, status, URL and download-URL calls.
            ReportServiceInterfaceClient reportClient = new ReportServiceInterfaceClient(binding, reportEndPoint);





            // The filter is attached to rq before the job is submitted, which also alters a saved
            // query's ReportQuery when one is passed in.
            if (string.IsNullOrEmpty(i.reportFilter) == false)
            {
                rq.statement = new Statement() { query = i.reportFilter };
            }


            run(reportClient.InnerChannel, () => { reportClient.runReportJob(srh, reportJob, out rjJobOutput); }, TrackingInfo.Table(r.TableName, ExtraInfo.Create("RunReportJob")));

            long jobId = rjJobOutput.id;

            // Fixed one-second pause between starting the job and the first status check.
            Thread.Sleep(1000);

            run(reportClient.InnerChannel, () => { reportClient.getReportJobStatus(srh, jobId, out rw_pout); }, TrackingInfo.Table(r.TableName, ExtraInfo.Create("GetReportJob", jobId.ToString())));

            Stopwatch sw = Stopwatch.StartNew();

            // Backoff: wait increments while it is at most 8, so polls sleep 2, 3, … 9 seconds and
            // then stay at 9 seconds.
            int wait = 1;
            int maxWait = 8;


            // rw_pout starts as COMPLETED, but the status call above always overwrites it before
            // this test. COMPLETED ends this loop and FAILED throws; otherwise only cancellation
            // or the time limit does.
            while (rw_pout != ReportJobStatus.COMPLETED)
            {
                if (rw_pout == ReportJobStatus.FAILED)
                {
                    throw new APIConnectorException("Report (" + jobId + ") failed.", this);
                }

                if (wait <= maxWait)
                {
                    wait++;
                }

                Thread.Sleep(wait * 1000);

                // Refreshes only if the token has expired, since long polls can outlive an access
                // token.
                refreshToken(false);
                run(reportClient.InnerChannel, () => { reportClient.getReportJobStatus(srh, jobId, out rw_pout); }, TrackingInfo.Table(r.TableName, ExtraInfo.Create("GetReportJob", jobId.ToString())));

                // The total is 7200 seconds, with elapsed seconds as progress; for example, 90 s
                // elapsed shows as 1:30.
                r.Progress.Set(60 * MAX_MINUTES, (int)sw.Elapsed.TotalSeconds, "Report (" + jobId + ") still not completed in " + sw.Elapsed.ToString("m\\:ss") + ". Will wait up to " + MAX_MINUTES + " minutes...");

                if (r.Progress.Cancelled == true)
                {
                    // Returns without downloading or writing any result.
                    return;
                }

                // 60 * 2 equals MAX_MINUTES, so polling stops with an exception after more than
                // 120 minutes.
                if (sw.Elapsed.TotalMinutes > 60 * 2)
                {
                    throw new APIConnectorException("Report has exceeded " + MAX_MINUTES + " minutes execution time. This is a " + CONSTS.ProductName + " defined setting - please contact us if you believe you require a longer threshold.", this);
                }

            } // End while


            // Progress from here on is step 2, 3 and 4 of 4.
            r.Progress.Set(4, 2, "Report complete, downloading results.");

            refreshToken(false);
            string url = "";

            // The download URL is requested with the shared reportOptions, which is why the body
            // is gzipped TSV.
            run(reportClient.InnerChannel, () => { reportClient.getReportDownloadUrlWithOptions(srh, jobId, reportOptions, out url); }, TrackingInfo.Table(r.TableName, ExtraInfo.Create("getReportDownloadUrlWithOptions")));

            using (WebClient wc = new WebClient())
            {

                // Uses the host's proxy settings for the file download, which is separate from the
                // SOAP binding.
                wc.Proxy = APIConnectorInterfaces.Helpers.Web.GetProxy();

                r.Progress.Set(4, 3, "Report complete, unzipping results.");

                string unzippedData = "";

                DateTime start = DateTime.Now;

                // Decompresses the stream while reading, and the whole report is held in memory as
                // one string.
                using (GZipStream gzip = new GZipStream(wc.OpenRead(url), CompressionMode.Decompress))
                {

                    using (StreamReader reader = new StreamReader(gzip))
                    {
                        unzippedData = reader.ReadToEnd();

                        TrackAPICall(start, TrackingInfo.Table(r.TableName, ExtraInfo.Create("DownloadedAndUnzippedFile")));

                        r.Progress.Set(4, 4, "Report complete, results unzipped.");

                        // Raw tables receive the text unparsed; other tables get it parsed as
                        // tab-delimited with a header row.
                        if (r.TableName.EndsWith("Raw"))
                        {
                            r.WriteRAW(unzippedData, "text/tab-separated-values", false);
                        }
                        else
                        {
                            //csv is default but because it's tab separated we need to specify this
                            using (var dt = DataHelper.ConvertDelimitedFileToDataTable(unzippedData, delimiter: "\t", firstRowAreHeader:true))
                            {
                                foreach (DataColumn dataColumn in dt.Columns)
                                {
                                    // Square brackets in header names become underscores, for
                                    // example "A[B]" becomes "A_B_".
                                    dataColumn.ColumnName = dataColumn.ColumnName.Replace("[", "_");
                                    dataColumn.ColumnName = dataColumn.ColumnName.Replace("]", "_");
                                }


                                r.WriteSingle(dt);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Reflects over T's public properties to make one column per property, then adds one row
        /// per element, filling each cell from the matching property value.
        /// </summary>
        private DataTable convertArrayOfObjects<T>(T[] vals)
        {

            PropertyInfo[] Pr = typeof(T).GetProperties();

            DataTable dt = new DataTable();

            foreach (PropertyInfo pi in Pr)
            {
                String cName = pi.Name;
                dt.Columns.Add(cName);
            }

            foreach (T val in vals)
            {
                DataRow dr = dt.NewRow();
                foreach (PropertyInfo pi in Pr)
                {
                    String cName = pi.Name;
                    Object value = pi.GetValue(val, null);
                    dr[cName] = value;
                }

                dt.Rows.Add(dr);
            }

            return dt;
        }

        /// <summary>
        /// Sets the Authorization: Bearer header on the outgoing HTTP request. The SOAP call must
        /// run inside this OperationContextScope, because the property is attached to the scope's
        /// current context.
        /// </summary>
        private void runWithHeader(IClientChannel channel, String token, Action ac)
        {
            using (OperationContextScope scope = new OperationContextScope(channel))
            {
                HttpRequestMessageProperty requestMessage = new HttpRequestMessageProperty();
                requestMessage.Headers["Authorization"] = "Bearer " + token;
                OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = requestMessage;

                ac();
            }
        }

        /// <summary>
        /// Gets the saved querys for the specified network code.
        /// </summary>
        /// <param name="i"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        private SavedQuery[] getSavedQueries(Inputs i, RequestPackage r)
        {
            // Makes a single call with an empty Statement, so it returns only the results of that
            // one response page. There is no retry or token refresh here.
            ReportServiceInterfaceClient report = new ReportServiceInterfaceClient(binding, reportEndPoint);
            SavedQueryPage sqp = null;



            SoapRequestHeader srh = new SoapRequestHeader();
            srh.networkCode = i.networkCode;
            srh.applicationName = CONSTS.ProductName;
            string token = _oauth2APIHelper.GetCurrentToken(i.refresh_token).AccessToken;

            DateTime start = DateTime.Now;
            Statement filter = new Statement();
            runWithHeader(report.InnerChannel, token, () =>
            {
                report.getSavedQueriesByStatement(srh, filter, out sqp);
            });
            TrackAPICall(start, TrackingInfo.Table(r.TableName, ExtraInfo.Create("GetSavedQueries")));

            return sqp.results;
        }
       

        private void savedQueries(Inputs i, RequestPackage r)
        {
            SavedQuery[] results = getSavedQueries(i, r);

            using (DataTable dt = DataHelper.CreateEmptyDataTable (SavedQueriesTable_Columns))
            {
                // A null result still produces an empty table with the expected columns.
                if (results != null)
                {
                    foreach (var result in results)
                    {
                        dt.Rows.Add(result.id, result.name, result.isCompatibleWithApiVersion);
                    }
                }

                r.WriteSingle(dt);
            }


        }

        /// <summary>
        /// Lists every network the token can access. The header carries no network code, and the
        /// token is fetched once without the retry logic of runReport.
        /// </summary>
        private void network(Inputs i, RequestPackage r)
        {
            DFP_201708_Network.NetworkServiceInterfaceClient network = new DFP_201708_Network.NetworkServiceInterfaceClient(binding, networkEndpoint);
            DFP_201708_Network.Network[] netz = null;
            DFP_201708_Network.SoapRequestHeader srhNetwork = new DFP_201708_Network.SoapRequestHeader();

            string token = _oauth2APIHelper.GetCurrentToken(i.refresh_token).AccessToken;
            DateTime start = DateTime.Now;
            runWithHeader(network.InnerChannel, token, () => { network.getAllNetworks(srhNetwork, out netz); });
            TrackAPICall(start, TrackingInfo.Table(r.TableName, ExtraInfo.Create("GetAllNetworks")));

            

            // Column order matches the values added per row below.
            using (DataTable dt = DataHelper.CreateEmptyDataTable (new string[] { "currencyCode", "displayName", "id", "isTest", "networkCode", "propertyCode", "timeZone" }))
            {
                foreach (var net in netz)
                {
                    dt.Rows.Add(net.currencyCode, net.displayName, net.id, net.isTest, net.networkCode, net.propertyCode, net.timeZone);
                }
                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Runs a PQL select. The endpoint behaviour records the raw SOAP response, which the AsXml
        /// table returns directly; other tables get a DataTable built from the typed result set.
        /// </summary>
        private void runPQL(Inputs i, RequestPackage r, IOAuth2WithRefreshTokenAPIHelper gapi)
        {
            DFP_201708_PQLEx.Statement s = new DFP_201708_PQLEx.Statement();
            s.query = i.pql;

            DFP_201708_PQLEx.PublisherQueryLanguageServiceInterfaceClient pi = new DFP_201708_PQLEx.PublisherQueryLanguageServiceInterfaceClient(binding, pqlEndPoint);
            LoggingEndPointBehaviour leb = new LoggingEndPointBehaviour();
            // The behaviour must be added before the call so that leb.SOAPResponse holds this
            // response.
            pi.Endpoint.Behaviors.Add(leb);

            DFP_201708_PQLEx.SoapRequestHeader srh = new DFP_201708_PQLEx.SoapRequestHeader()
            {
                networkCode = i.networkCode,
                applicationName = CONSTS.ProductName
            };

            DateTime start = DateTime.Now;
            String token = gapi.GetCurrentToken(i.refresh_token).AccessToken;
            // Fetching the token is tracked as its own API call, separate from the select call
            // tracked below.
            TrackAPICall(start, TrackingInfo.Table(r.TableName, ExtraInfo.Create("GetToken")));


            DFP_201708_PQLEx.ResultSet results = null;

            start = DateTime.Now;
            runWithHeader(pi.InnerChannel, token, () => { pi.select(srh, s, out results); });
            TrackAPICall(start, TrackingInfo.Table(r.TableName));

            if (r.TableName.EndsWith("AsXml"))
            {
                r.WriteRAW(leb.SOAPResponse, RequestPackage.eCommonRawForm.SOAPResponse, false);
            }
            else
            {



                using (DataTable dt = new DataTable())
                {
                    // One column per returned column type, named by its labelName; with no rows
                    // the table holds headers only.
                    foreach (DFP_201708_PQLEx.ColumnType c in results.columnTypes)
                    {
                        dt.Columns.Add(c.labelName);
                    }

                    if (results.rows != null)
                    {
                        foreach (DFP_201708_PQLEx.Row row in results.rows)
                        {
                            List<Object> rv = new List<Object>();
                            // Every value adds one entry, with unsupported types as placeholder
                            // text, so each row's length stays equal to the column count.
                            foreach (DFP_201708_PQLEx.Value v in row.values)
                            {
                                if (v is DFP_201708_PQLEx.TextValue)
                                {
                                    rv.Add(((DFP_201708_PQLEx.TextValue)v).value);
                                }
                                else if (v is DFP_201708_PQLEx.SetValue)
                                {
                                    rv.Add("SetValue not yet supported.");
                                }
                                else if (v is DFP_201708_PQLEx.NumberValue)
                                {
                                    rv.Add(((DFP_201708_PQLEx.NumberValue)v).value);
                                }
                                else if (v is DFP_201708_PQLEx.DateValue)
                                {
                                    // Date and date-time values are converted to strings with
                                    // EXT_AsQVSourceString.
                                    rv.Add(((DFP_201708_PQLEx.DateValue)v).value.EXT_AsQVSourceString());
                                }
                                else if (v is DFP_201708_PQLEx.DateTimeValue)
                                {
                                    rv.Add(((DFP_201708_PQLEx.DateTimeValue)v).value.EXT_AsQVSourceString());
                                }
                                else if (v is DFP_201708_PQLEx.BooleanValue)
                                {
                                    rv.Add(((DFP_201708_PQLEx.BooleanValue)v).value);
                                }
                                else if (v is DFP_201708_PQLEx.TargetingValue)
                                {
                                    rv.Add("TargetingValue not yet supported.");
                                }
                                else
                                {
                                    // Unknown value types yield their type name plus " not yet
                                    // supported." instead of failing the row.
                                    rv.Add(v.GetType() + " not yet supported.");
                                }
                            }
                            dt.Rows.Add(rv.ToArray());
                        }
                    }

                    r.WriteSingle(dt);

                }
            }
        }



        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return new List<UsefulLink>() { new UsefulLink("DFP API Terms and Conditions", "https://www.google.com/intl/en_ALL/doubleclick/tos/dfp-api-terms.html", "") };
        }

        /// <summary>
        /// Starts from the OAuth URLs of _oauth2Implementation, so it needs PopulateTableSet to
        /// have run, then adds the three service endpoints used here.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            var urls = _oauth2Implementation.GetOAuthUrls();
            SimpleRequiredPermissionsList rp = new SimpleRequiredPermissionsList(urls.ToArray());


            // AddIfNotPresent keeps the list free of duplicates if these URLs already came from
            // the OAuth set.
            rp.AddIfNotPresent ("https://ads.google.com/apis/ads/publisher/v201708/NetworkService");
            rp.AddIfNotPresent ("https://ads.google.com/apis/ads/publisher/v201708/ReportService");
            rp.AddIfNotPresent ("https://ads.google.com/apis/ads/publisher/v201708/PublisherQueryLanguageService");

            return rp;
        }

        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return UsefulLink.Single("Change Log (v201708)", "https://developers.google.com/doubleclick-publishers/docs/rel_notes#v201708");
        }

        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("API Docs (v201708)", "https://developers.google.com/doubleclick-publishers/docs/reference/v201708/ReportService");

        }

        public override String GetRevokeAccessURL()
        {
            return GoogleOAuth2Implementation.OAUTH_REVOKE_URL;
        }

        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return UsefulLink.Single("Ads Status Dashboard", "https://ads.google.com/status");
        }

        public override string GetRSSFeedForAPI()
        {
            return "http://feeds.feedburner.com/blogspot/BgIHu";
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.OneHundred;
        }

        public override string LefAttributeName { get { return "GOOGLEDFP"; } }


        /// <summary>
        /// Used both for the SavedQueries schema check and for building its table, and its order
        /// matches the values added per row in savedQueries.
        /// </summary>
        private static readonly string[] SavedQueriesTable_Columns = new string[] { "id", "name", "isCompatibleWithApiVersion" };
    }



}
