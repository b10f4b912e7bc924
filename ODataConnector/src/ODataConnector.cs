/*
 * Exposes an OData service as a set of tables: a connection check, the resource list, paged
 * resource data, and raw XML views of a service, a resource or any URL. PopulateTableSet builds
 * the parameters and table definitions and subscribes onConfigureRequest to the HTTP helper.
 * onRequestTable copies the validated parameter values into an Inputs snapshot, and WriteTable
 * then picks a writer by table name. Every fetch goes through GetData, which reads either an
 * HTTP(S) URL via MakeRequest or a local file. MakeRequest packs the auth settings into a State
 * object, and onConfigureRequest reads that object back to set credentials and the Accept header.
 * The parameter fields and _httpHelper are only assigned in PopulateTableSet, so it has to run
 * before any table is requested.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Xml;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using APIConnectorInterfaces.Helpers;

namespace ODataConnector
{
    /// <summary>
    /// Connector built on APIConnectorBase; the base supplies tableSet, HostServices, Logger and
    /// TrackAPICall, which the members below rely on.
    /// </summary>
    public class ODataConnector : APIConnectorBase
    {
        #region Constants

        private const string AuthTypeNone = "None";
        private const string AuthTypeBasic = "Basic";
        private const string AuthTypeNTLM = "NTLM";
        private const string AuthTypeAuthHeader = "AuthHeader";
        /// <summary>
        /// The values offered by the authentication parameter. The switch in onConfigureRequest has
        /// a case for each of these four and throws NotImplementedException for any other string.
        /// </summary>
        private static readonly string[] AuthTypes = new[] { AuthTypeNone, AuthTypeBasic, AuthTypeNTLM, AuthTypeAuthHeader };
        #endregion

        #region Parameters

        /// <summary>
        /// Created in PopulateTableSet and read only inside the validation delegate in
        /// onRequestTable. The table definitions decide which of them each table requires or
        /// accepts.
        /// </summary>
        private ParameterSimple pODataEndpoint;
        private ParameterSimple pODataCollection;
        private ParameterSimple pODataQueryOptions;
        private ParameterSimple pAcceptContentType;
        private ParameterSimple pAuthType;
        private ParameterSimple pDomain;
        private ParameterSimple pUserName;
        private ParameterSimple pPassword;
        private ParameterSimple pAuthHeader;
        private ParameterSimple pMaxResults;
        private ParameterSimple pRawUrl;

        #endregion

        /// <summary>
        /// Every HTTP request goes through this helper. It is fetched from HostServices in
        /// PopulateTableSet, and onConfigureRequest is attached to its ConfigureRequest event
        /// there.
        /// </summary>
        private IHttpHelper _httpHelper;


        public override string Name
        {
            // Fixed display name reported to the host.
            get { return "Garvovex OData Connector"; }
        }

        public override string HelpUrl
        {
            // Turns the help id into a URL through the base class helper.
            get { return ConvertHelpIdToURL("helpid:Odata_connector"); }
        }

        /// <summary>
        /// Registers every parameter, then the six tables that reference them. The parameters must
        /// exist before the AddTableDefinition calls, because those calls take the parameter
        /// objects directly.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            _httpHelper = HostServices.GetHttpHelper();
            // From here on, each request the helper makes passes through onConfigureRequest before
            // it is sent, and that is how auth and Accept settings reach the request.
            _httpHelper.ConfigureRequest += onConfigureRequest;

            // Required by every table except RawAsXml, and marked as a connection parameter
            // together with the accept and auth parameters.
            pODataEndpoint = new ParameterSimple("oDataServiceRoot")
            {
                Label = "OData Service Root",
                ParameterMode = eInputParameterMode.ExplicitOrSelect,
                Type = eInputParameterType.String,
                Notes = "The OData Service Root URI.",
                IsConnectionParam = true
            };
            // Appended to the service root with ConcatenateUrls, and only by the GetData and
            // GetDataAsXml tables.
            pODataCollection = new ParameterSimple("oDataResourcePath")
            {
                Label = "OData Resource Path",
                ParameterMode = eInputParameterMode.ExplicitOrSelect,
                Type = eInputParameterType.String,
                Notes = "The OData Resource Path. Use one of the values returned by ListResources."
            };

            // BuildParameterString turns this delimited list of name/value pairs into the query
            // string that WriteTable appends to each URL.
            pODataQueryOptions = new ParameterSimple("oDataQueryOptions")
            {
                Label = "OData Query Options",
                ParameterMode = eInputParameterMode.ExplicitOrSelect,
                Type = eInputParameterType.String,
                Notes = "The OData Query Options e.g. $orderby=Name asc. " +
                        "If you use multiple options, each name/value pair must be separated by " + ConnectorHelpers.ParameterDelimiter + ". " +
                        "Values will be automatically URL encoded. Note that not all query options are supported by all services."
            };
            // IncludeWhenBlank keeps this parameter in additional URL parameters even when it is
            // empty. onConfigureRequest only sets the Accept header when the value is non-empty.
            pAcceptContentType = new ParameterSimple("acceptContentType")
            {
                Label = "Accept",
                ParameterMode = eInputParameterMode.ExplicitOrSelect,
                DefaultValue = ODataHelper.AcceptContentTypeNotSpecified,
                AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.IncludeWhenBlank,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.Combo,
                Notes = "The HTTP Accept Header. This specifies content types that are acceptable for the response. Some endpoints do not return XML by default, in which case you will need to specify a value here. 406 or 415 status codes may indicate a mismatch. Note you may be able to use the $format query option instead if supported.",
                IsConnectionParam = true
            };
            // Fills the combo box with the content types defined in ODataHelper.
            pAcceptContentType.SetPossibleValues(ODataHelper.AcceptContentTypes);
            pAuthType = new ParameterSimple("authType")
            {
                Label = "Authentication Type",
                ParameterMode = eInputParameterMode.ExplicitOrSelect,
                DefaultValue = AuthTypeNone,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.ListBox,
                Notes = "Select the authentication type. The default value is 'None'.",
                IsConnectionParam = true
            };
            // Restricts the list box to the four names in AuthTypes.
            pAuthType.SetPossibleValues(AuthTypes);

            // Only read by the NTLM branch of onConfigureRequest, and only when both username and
            // password are non-empty.
            pDomain = new ParameterSimple("domain")
            {
                Label = "Domain",
                ParameterMode = eInputParameterMode.ExplicitOrSelect,
                Type = eInputParameterType.String,
                Notes = "Your domain name, used for NTLM authentication.",
                IsConnectionParam = true
            };
            pUserName = new ParameterSimple("username")
            {
                Label = "Username",
                ParameterMode = eInputParameterMode.ExplicitOrSelect,
                Type = eInputParameterType.String,
                Notes = "Your user name",
                IsConnectionParam = true
            };
            // Marked Encrypted. The value read into Inputs.password is passed unchanged into State
            // and then into the credentials.
            pPassword = new ParameterSimple("passwordEncrypted")
            {
                Label = "Password",
                ParameterMode = eInputParameterMode.ExplicitOrSelect,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.Password,
                Encrypted = true,
                Notes = "Your password",
                IsConnectionParam = true
            };
            // Sent verbatim as the Authorization header value when the AuthHeader type is chosen.
            pAuthHeader = new ParameterSimple("authHeader")
            {
                Label = "Auth header",
                ParameterMode = eInputParameterMode.ExplicitOrSelect,
                Type = eInputParameterType.String,
                Notes = "Authorisation header e.g. 'Bearer &lt;YOUR_ACCESS_TOKEN&gt;'.",
                IsConnectionParam = true
            };
            // Read as a nullable int. When it is null, WriteLoopedTable follows next links until
            // none remain. Only GetData accepts it; the raw tables fetch a single response anyway.
            pMaxResults = new ParameterSimple("maxResults")
            {
                Label = "Max results",
                ParameterMode = eInputParameterMode.ExplicitOrSelect,
                Type = eInputParameterType.Integer,
                Minimum = 1,
                Notes = string.Format("Value should be greater than {0}.", 1)
            };
            // Used only by RawAsXml, which takes no query options and no resource path.
            pRawUrl = new ParameterSimple("rawUrl")
            {
                Label = "Raw data url",
                ParameterMode = eInputParameterMode.ExplicitOrSelect,
                Type = eInputParameterType.String,
                Notes = "Any valid url."
            };


            // The column names and the "true" value given here must match the row that
            // WriteAuthCheckTable writes, because the host reads these columns to decide whether
            // the connection works.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .AsRequired(pODataEndpoint)
                .AsOptional(pAcceptContentType, pAuthType, pDomain, pUserName, pPassword, pAuthHeader)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()))
                .AddSpecialTableRequirements(eSpecialTableRequirement.DoesNotSupportSelect);

            // Lists each collection in the service document at the root, with its title and href.
            ts.AddTableDefinition("ListResources")
                .AsRequired(pODataEndpoint)
                .AsOptional(pODataQueryOptions, pAcceptContentType, pAuthType, pDomain, pUserName, pPassword, pAuthHeader)
                .AddSpecialTableRequirements(eSpecialTableRequirement.DoesNotSupportSelect)
                .SetNotes("This is used to get available resources/tables.");

            // Same request as ListResources, but the response text is written raw after any
            // JSON-to-XML conversion.
            ts.AddTableDefinition("ListResourcesAsXml")
                .AsRequired(pODataEndpoint)
                .AsOptional(pODataQueryOptions, pAcceptContentType, pAuthType, pDomain, pUserName, pPassword, pAuthHeader)
                .SetIsRaw()
                .SetNotes("This is used to get the raw XML response for the available resources/tables." +
                          "<br /><br />NOTE: If a JSON response is detected this table will attempt to convert this first to XML. You may be able to request XML from the endpoint using accept header or $format query option."
                          )
                .AddSpecialTableRequirements(eSpecialTableRequirement.DoesNotSupportSelect);

            // The only table that pages. WriteLoopedTable follows next links, and maxResults caps
            // the row count.
            ts.AddTableDefinition("GetData")
                .AsRequired(pODataEndpoint, pODataCollection)
                .AsOptional(pODataQueryOptions, pAcceptContentType, pAuthType, pDomain, pUserName, pPassword, pAuthHeader, pMaxResults)
                .AddSpecialTableRequirements(eSpecialTableRequirement.DoesNotSupportSelect)
                .SetNotes("This is used to get resource/table data." +
                          "<br /><br />NOTE: that column names ending in _Feed or _Entry can be used as new inputs for Resource parameters.");

            // Makes a single request, so only the first page is returned, as the notes state.
            ts.AddTableDefinition("GetDataAsXml")
                .AsRequired(pODataEndpoint, pODataCollection)
                .AsOptional(pODataQueryOptions, pAcceptContentType, pAuthType, pDomain, pUserName, pPassword, pAuthHeader)
                .SetIsRaw()
                .AddSpecialTableRequirements(eSpecialTableRequirement.DoesNotSupportSelect)
                .SetNotes("This is used to get the raw XML response for the resource/table. "+
                            "<br /><br />NOTE: This only returns the first page of data (if there are multiple pages).<br /><br />NOTE: If a JSON response is detected this table will attempt to convert this first to XML. You may be able to request XML from the endpoint using accept header or $format query option.");

            // Needs only rawUrl, so any URL or file path accepted by GetData works, for example a
            // metadata document.
            ts.AddTableDefinition("RawAsXml")
                .AsRequired(pRawUrl)
                .AsOptional(pAcceptContentType, pAuthType, pDomain, pUserName, pPassword, pAuthHeader)
                .SetIsRaw()
                .AddSpecialTableRequirements(eSpecialTableRequirement.DoesNotSupportSelect)
                .SetNotes("Returns raw data. For example can be used to view complete service or metadata documents." +
                          "<br /><br />NOTE: If a JSON response is detected this table will attempt to convert this first to XML. "
                );
        }

        /// <summary>
        /// Runs before each helper request. Only requests sent from MakeRequest carry a State
        /// object; for any other state the request is left as it is.
        /// </summary>
        private void onConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            // HttpWebRequest timeouts are in milliseconds, so 3600000 allows up to one hour per
            // request, which leaves room for large pages.
            e.WebRequest.Timeout = 3600000;

            if (e.State is State)
            {
                State s = e.State as State;
                switch (s.AuthType)
                {
                    case AuthTypeBasic:
                        // The header is set directly, and the credential cache below is also
                        // filled, keyed by scheme and authority only, so a challenge from any path
                        // on the same host can be answered.
                        e.SetBasicAuthentication(s.Username, s.Password);
                        var credCache = new CredentialCache();
                        credCache.Add(new Uri(s.UriPrefix), AuthTypeBasic, new NetworkCredential(s.Username, s.Password)); //needed for GarvovexView - full trust to prevent ConfigurationErrorsException
                        e.WebRequest.Credentials = credCache;
                        break;

                    case AuthTypeNTLM:
                        // NTLM asks for mutual authentication and sends credentials up front on
                        // later requests.
                        e.WebRequest.PreAuthenticate = true;
                        e.WebRequest.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
                        // Explicit credentials are used only when both username and password are
                        // present. Otherwise the process's default network credentials are used,
                        // and the domain is ignored.
                        if (!string.IsNullOrEmpty(s.Username) && !string.IsNullOrEmpty(s.Password))
                        {
                            if (!string.IsNullOrEmpty(s.Domain))
                            {
                                e.WebRequest.Credentials = new NetworkCredential(s.Username, s.Password, s.Domain); //needed for GarvovexView - full trust
                            }
                            else
                            {
                                e.WebRequest.Credentials = new NetworkCredential(s.Username, s.Password); //needed for GarvovexView - full trust
                            }
                        }
                        else
                        {
                            e.WebRequest.Credentials = CredentialCache.DefaultNetworkCredentials;
                        }
                        break;

                    case AuthTypeAuthHeader:
                        // An empty header value adds nothing, so the request goes out
                        // unauthenticated.
                        if (!string.IsNullOrEmpty(s.AuthHeader))
                        {
                            e.WebRequest.Headers.Add("Authorization", s.AuthHeader);
                        }
                        break;

                    case AuthTypeNone:
                        break;

                    default:
                        // Reached for any authentication type outside AuthTypes, and the request
                        // fails.
                        throw new NotImplementedException();
                }

                // Applied after auth for every auth type; an empty value leaves the default Accept
                // header of the request.
                if (!string.IsNullOrEmpty(s.AcceptContentType))
                {
                    e.WebRequest.Accept = s.AcceptContentType;
                }
            }
        }



        /// <summary>
        /// Entry point for each table request. The parameter values are copied inside the
        /// thread-safe update so that the rest of the request works on its own Inputs copy and not
        /// on the shared parameter objects.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            // Local to this request, so concurrent requests do not share input values.
            var i = new Inputs();

            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, delegate
            {
                i.oDataServiceRoot = pODataEndpoint.CurrentValue;
                i.oDataResourcePath = pODataCollection.CurrentValue;
                i.oDataQueryOptions = pODataQueryOptions.CurrentValue;
                i.acceptContentType = pAcceptContentType.CurrentValue;
                i.authType = pAuthType.CurrentValue;
                i.domain = pDomain.CurrentValue;
                i.username = pUserName.CurrentValue;
                i.password = pPassword.CurrentValue;
                i.authHeader = pAuthHeader.CurrentValue;
                // CurrentValueAsInt yields a nullable int, so a blank maxResults stays null and
                // means no limit.
                i.maxResults = pMaxResults.CurrentValueAsInt();
                i.rawUrl = pRawUrl.CurrentValue;
            });

            // Dispatches by the requested table name; names without a case throw.
            WriteTable(r, r.TableName, i);


        }

        /// <summary>
        /// Treats trimmed text as JSON when it starts with { or [. For example, "  [1]" is
        /// converted to XML, while "&lt;service/&gt;" is returned as is. An empty string is
        /// returned empty. The trimmed text is returned in both cases.
        /// </summary>
        private string convertJSONToXmlIfNecessary(string jsonOrXml)
        {
            string ret = jsonOrXml.Trim();
            if ((ret.StartsWith("{")) || (ret.StartsWith("[")))
            {
                Logger.Trace(this, "Needed to convert json response to XML.");
                ret = DataHelper.ConvertJsonToXml(ret).OuterXml;
            }

            return ret;
        }


        private void WriteTable(RequestPackage r, string tbl, Inputs inputs)
        {
            // Each case builds its own URL and fetches it. Only CanAuthenticate, ListResources and
            // GetData parse the XML themselves; the raw cases write the response text after any
            // conversion.
            switch (tbl)
            {
                case "CanAuthenticate":
                    WriteAuthCheckTable(r, inputs);
                    break;

                case "ListResources":
                    {
                        // The service root is cleaned up and the query options are appended as a
                        // query string.
                        string url = ConnectorHelpers.CleanupUrl(inputs.oDataServiceRoot, false) + ConnectorHelpers.BuildParameterString(inputs.oDataQueryOptions);
                        WriteResourcesTable(r, inputs, url);
                    }
                    break;

                case "ListResourcesAsXml":
                    {
                        string url = ConnectorHelpers.CleanupUrl(inputs.oDataServiceRoot, false) + ConnectorHelpers.BuildParameterString(inputs.oDataQueryOptions);
                        // One request only; the response is written without parsing, and JSON is
                        // converted first.
                        string xmlStr = GetData(url, inputs, tableName: "ListResourcesAsXml");
                        xmlStr = convertJSONToXmlIfNecessary(xmlStr);


                        r.WriteRAW(xmlStr);
                    }
                    break;

                case "GetData":
                    {
                        // The resource path is joined onto the root before the query options are
                        // added, and the result is the first page URL for the paging loop.
                        string url = ConnectorHelpers.ConcatenateUrls(inputs.oDataServiceRoot, inputs.oDataResourcePath) + ConnectorHelpers.BuildParameterString(inputs.oDataQueryOptions);
                        WriteLoopedTable(url, r, inputs);
                    }
                    break;

                case "GetDataAsXml":
                    {
                        string url = ConnectorHelpers.ConcatenateUrls(inputs.oDataServiceRoot, inputs.oDataResourcePath) + ConnectorHelpers.BuildParameterString(inputs.oDataQueryOptions);
                        string xmlStr = GetData(url, inputs, tableName: "GetDataAsXml");
                        xmlStr = convertJSONToXmlIfNecessary(xmlStr);

                        r.WriteRAW(xmlStr);
                    }
                    break;

                case "RawAsXml":
                    {
                        // The raw URL is cleaned up and used without query options, and GetData
                        // also accepts a local file path here.
                        string url = ConnectorHelpers.CleanupUrl(inputs.rawUrl, false);
                        string xmlStr = GetData(url, inputs, tableName: "RawAsXml");
                        xmlStr = convertJSONToXmlIfNecessary(xmlStr);

                        r.WriteRAW(xmlStr);
                    }
                    break;

                default:
                    // Any table name not registered in PopulateTableSet.
                    throw new APIConnectorUnsupportedTableException(this, tbl);
            }
        }

        /// <summary>
        /// Always writes exactly one row. Fetch, parse and XPath failures are caught and reported
        /// as "false" with the exception message, so the check table never throws.
        /// </summary>
        private void WriteAuthCheckTable(RequestPackage r, Inputs inputs)
        {
            using (DataTable t = new DataTable())
            {
                t.Columns.Add("authenticated");
                t.Columns.Add("error_message");

                try
                {
                    string url = ConnectorHelpers.CleanupUrl(inputs.oDataServiceRoot, false);
                    string xmlStr = GetData(url, inputs, tableName: "CanAuthenticate");
                    var doc = Xml.CreateSafeXmlDocumentEx(Logger);
                    // The URL is passed as extra info to the load, so parse failures can be tied
                    // to the request.
                    doc.SanitiseAndLoad(xmlStr, new AdditionalInfo() { { "url", url } });


                    // The namespace manager supplies the app and x prefixes used by the XPath
                    // below.
                    XmlNamespaceManager nsmgr = ODataHelper.GetNameSpaceManager(doc.NameTable);
                    // The check passes only when the response is a service document whose
                    // workspace title is exactly "Default". Any other document, including a login
                    // page returned with a success status, gives "false".
                    XmlNode titleNode = doc.SelectSingleNode("/app:service/app:workspace/x:title", nsmgr);

                    //check service xml is returned - can fail for NTLM able login service
                    if ((titleNode != null) && (titleNode.InnerText == "Default"))
                    {
                        t.Rows.Add("true", "NA");
                    }
                    else
                    {
                        t.Rows.Add("false", "Something went wrong getting the service workspace title");
                    }
                }
                catch (Exception ex)
                {
                    // The exception message becomes the error_message column.
                    t.Rows.Add("false", ex.Message);
                }

                r.WriteSingle(t);
            }
        }
        /// <summary>
        /// Fetches the service document and returns one row per app:collection, with its title and
        /// href. Parse errors are not caught here, unlike the auth check.
        /// </summary>
        private void WriteResourcesTable(RequestPackage r, Inputs i, string url)
        {
            string xmlStr = GetData(url, i, tableName: "ListResources");

            var xmlDoc = Xml.CreateSafeXmlDocumentEx(Logger);
            xmlDoc.SanitiseAndLoad(xmlStr, new AdditionalInfo() { { "url", url } });

            XmlNamespaceManager nsmgr = ODataHelper.GetNameSpaceManager(xmlDoc.NameTable);

            XmlNodeList nodes = xmlDoc.SelectNodes("/app:service/app:workspace/app:collection", nsmgr);

            // XPaths relative to each collection node: the x:title child for Title and the href
            // attribute for Resource.
            var selectors = new List<Selector>()
                        {
                            new SelectorXPath() {Name = "Title", XPath = "x:title", Type = eDataType.String},
                            new SelectorXPath() {Name = "Resource", XPath = "@href", Type = eDataType.String},
                        };
            // Each selected node becomes one row. The table is disposed after it is written.
            using (DataTable t = DataHelper.ConvertToDataTable(nodes.Cast<XmlNode>(), selectors, nsmgr))
            {
                r.WriteSingle(t);
            }
        }

        /// <summary>
        /// Pages through a feed. Each loop fetches nextUrl, writes its entries, and takes the next
        /// link from the response. It stops when there is no next link, when currentCount reaches
        /// maxResults, on cancellation, or when Write returns true. For example, with maxResults
        /// 250 and 100 entries per page, Write is given the cap and the running count, so a third
        /// page can stop the count at 250.
        /// </summary>
        private void WriteLoopedTable(string url, RequestPackage r, Inputs inputs)
        {
            string nextUrl = url;
            int currentCount = 0;

            // A null maxResults disables the count check, so only the next link or cancellation
            // ends the loop.
            while ((nextUrl != null) && ((!inputs.maxResults.HasValue) || (currentCount < inputs.maxResults.Value)))
            {
                //make request
                string xmlStr = GetData(nextUrl, inputs, tableName: r.TableName);
                var xmlDoc = Xml.CreateSafeXmlDocumentEx(Logger);
                xmlDoc.SanitiseAndLoad(xmlStr, new AdditionalInfo() { { "url", nextUrl } });

                // Checked after the fetch, so a page fetched after cancellation is discarded and
                // not written.
                if (r.Progress.Cancelled)
                {
                    break;
                }

                XmlNamespaceManager nsmgr = ODataHelper.GetNameSpaceManager(xmlDoc.NameTable);
                // currentCount is passed by ref, so Write advances it by the rows it writes, and
                // that updated count drives the loop condition.
                if ((ODataHelper.Write(r, inputs.maxResults, xmlDoc, nsmgr, ref currentCount)) || (r.Progress.Cancelled))
                    break;  //error or user cancelled

                // Progress is reported from the page just loaded and the running count.
                ODataHelper.UpdateProgress(r.Progress, xmlDoc, nsmgr, inputs.maxResults, currentCount);


                // A null return ends the loop after the last page.
                nextUrl = ODataHelper.GetNextUrl(xmlDoc, nsmgr);
            }
        }


        /// <summary>
        /// Reads the text behind a URL. HTTP(S) URLs go through MakeRequest, a path that exists as
        /// a file is read from disk after a permission check, and anything else throws. The error
        /// message names the service root parameter even when the value came from rawUrl.
        /// </summary>
        private string GetData(string url, Inputs inputs, object enclosedEntityStringOrByteArray = null, string tableName = null)
        {
            if (url.IsHttpOrHttps())
            {
                var cfg = new ExternalConfigWrapper(HostServices.Environment.ExternalConfig);
                // Localhost URLs are refused when the connector runs integrated in the host, or
                // when the external configuration does not allow localhost access.
                if ((HostServices.Environment.IsRunningIntegratedInSense) || (!cfg.AllowLocalHostAccess))
                {
                    //Need to prevent access to Localhost if running with Sense Integration, or
                    //config variable not set.
                    pODataEndpoint.Key.ValidateUrlIsNotLocalhost(url);
                }

                // The tableName is passed through so that usage tracking records which table made
                // the call.
                return MakeRequest(eHTTPMethod.GET, url, inputs, enclosedEntityStringOrByteArray: enclosedEntityStringOrByteArray, tableName:tableName).ReadString();
            }
            else if (IsFile(url))
            {
                // Throws when the host's file system permissions do not allow this path.
                HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(url);
                // Reads the file even if another process holds it open.
                return Files.ReadTextFileEvenIfOpen(url);
            }

            throw new APIConnectorException(string.Format("Value for {0} '{1}' is invalid.", pODataEndpoint.Key, url), this);
        }
        private static bool IsFile(string url)
        {
            // Surrounding whitespace is trimmed before the existence test.
            url = url.Trim();
            return File.Exists(url);
        }

        private IHttpHelperBasicResponse MakeRequest(eHTTPMethod method, string url, Inputs inputs, object enclosedEntityStringOrByteArray = null, string tableName = null)
        {
            object state = null;
            // A new State is built for every request, so each page of a paged read carries the
            // same settings independently.
            state = new State(new Uri(url).GetLeftPart(UriPartial.Authority), inputs.authType, inputs.domain, inputs.username, inputs.password, inputs.authHeader, inputs.acceptContentType);



            DateTime start = DateTime.Now;
            // onConfigureRequest receives this state through the helper's ConfigureRequest event.
            IHttpHelperBasicResponse ret = _httpHelper.MakeRequest(method, url, enclosedEntityStringOrByteArray, state: state);
            
            // Recorded after the call returns, once per HTTP request, so each page of a GetData
            // read is tracked separately.
            TrackAPICall(start, TrackingInfo.Table(tableName));   //API calls are charged for - even if we format data into brand new tables from a single Web Request

            return ret;
        }
   

        public override ePriceBand GetPriceBand()
        {
            // Fixed price band for this connector.
            return ePriceBand.D;
        }


        /// <summary>
        /// Per-request copy of the parameter values taken in onRequestTable. Fields unused by a
        /// given table are still copied.
        /// </summary>
        private class Inputs
        {
            internal string oDataServiceRoot;
            internal string oDataResourcePath;
            internal string oDataQueryOptions;
            internal string acceptContentType;
            internal string authType;
            internal string domain;
            internal string username;
            internal string password;
            internal string authHeader;
            internal string rawUrl;
 
            /// <summary>
            /// Null when no maximum was given.
            /// </summary>
            internal int? maxResults;

        }


        /// <summary>
        /// Immutable bundle of request settings. MakeRequest creates it and onConfigureRequest
        /// reads it through the request event's State.
        /// </summary>
        class State
        {
            private readonly string _uriPrefix;
            private readonly string _authType;
            private readonly string _domain;
            private readonly string _username;
            private readonly string _password;
            private readonly string _authHeader;
            private readonly string _acceptContentType;

            public string UriPrefix { get { return _uriPrefix; } }
            public String AuthType { get { return _authType; } }
            public string Domain { get { return _domain; } }
            public String Username { get { return _username; } }
            public String Password { get { return _password; } }
            public string AuthHeader { get { return _authHeader; } }
            public string AcceptContentType { get { return _acceptContentType; } }


            /// <summary>
            /// Stores the values as given; nothing is checked or defaulted here.
            /// </summary>
            public State(string uriPrefix, string authType, string domain, String username, String password, string authHeader, string acceptContentType)
            {
                _uriPrefix = uriPrefix;
                _authType = authType;
                _domain = domain;
                _username = username;
                _password = password;
                _authHeader = authHeader;
                _acceptContentType = acceptContentType;
            }
        }

        public override string LefAttributeName
        {
            // Fixed attribute name returned to the host.
            get { return "ODATA"; }
        }
    }

}
