/*
 * Serves tables for a general web connector. Each table request copies its parameters into an
 * Inputs object, fetches a web response or local file, and turns it into raw text, bytes, XML or a
 * data table. getWebOrFileResult sits in front of makeHTTPRequest and adds permission checks, an
 * optional hash-keyed cache and regex filtering. makeHTTPRequest throttles by a stored
 * last-request time and passes a State object to the HTTP helper, whose ConfigureRequest event
 * applies it through _http_ConfigureRequest. Afterwards it stores the received cookies and, when
 * stamped, the response headers, which the Cookies and ResponseMetaData tables read back on later
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;

namespace WebConnector
{
    /// <summary>
    /// Carries per-request settings from makeHTTPRequest to _http_ConfigureRequest, which gets it
    /// back as the event's State object. The setters return this, so they chain straight onto the
    /// object initializer.
    /// </summary>
    internal class State
    {
        internal string userAgent;
        internal string contentType;
        internal string userName;
        internal string pwd;
        internal string accept;
        internal string url;
        /// <summary>
        /// In milliseconds. Left null, the web request keeps its own default timeout.
        /// </summary>
        internal int? timeout;

        internal readonly List<string> headers = new List<string>();
        /// <summary>
        /// Added to the request's cookie container after their domain is set to the URL host.
        /// </summary>
        internal readonly List<Cookie> cookies = new List<Cookie>();

        /// <summary>
        /// Parses the cookie parameter. For example, "a=1, b=x=y" gives cookies a=1 and b with
        /// value "x=y", because each entry is split only at its first '='. An empty string leaves
        /// the list untouched; otherwise earlier entries are cleared first.
        /// </summary>
        internal State SetCookies(string csv)
        {
            if (string.IsNullOrEmpty(csv))
            {
                return this;
            }
            string[] parts = csv.Split(new char[] { ',' });
            cookies.Clear();
            parts.ToList().ForEach(x =>
            {
                if (!string.IsNullOrEmpty(x))
                {
                    // The limit of 2 keeps any later '=' inside the value; the trim removes spaces
                    // left after each comma.
                    string[] pair = x.Trim().Split(new char[] { '=' }, 2);
                    cookies.Add(new Cookie(pair[0], pair[1]));
                }
            });
            return this;
        }

        /// <summary>
        /// Splits the headers text on the given delimiter, newline by default, and trims each
        /// entry. For "A: 1|B: 2" with sep "|" the list holds "A: 1" and "B: 2". Each entry is
        /// later passed whole to WebHeaderCollection.Add, which expects "name: value" form.
        /// </summary>
        internal State SetHeaders(string csv, string sep)
        {
            if (string.IsNullOrEmpty(csv))
            {
                return this;
            }
            // RemoveEmptyEntries drops the empty pieces that doubled or trailing delimiters leave
            // behind.
            string[] parts = csv.Split(new string[] { sep }, StringSplitOptions.RemoveEmptyEntries);
            headers.Clear();
            parts.ToList().ForEach(x =>
            {
                if (!string.IsNullOrEmpty(x))
                {
                    headers.Add(x.Trim());
                }
            });
            return this;
        }
    }

    /// <summary>
    /// PopulateTableSet declares tables and parameters, TweakQueryStringParameters reshapes the
    /// query, and onRequestTable answers each table through the private helpers below.
    /// </summary>
    internal class WebConnector : APIConnectorBase
    {
        /// <summary>
        /// Rewrites JSON keys during JSON-to-XML conversion for JsonToXmlRaw and for JsonToTable
        /// without xpath; the xpath branch passes null instead.
        /// </summary>
        private static readonly Func<string, string> TROUBLESOME_JSON_KEY_PATCHER = APIConnectorInterfaces.Helpers.Json.DEFAULT_JSON_PATCHER;

        /// <summary>
        /// Connector-and-user scoped store where stamped response headers wait until a
        /// ResponseMetaData request reads them.
        /// </summary>
        private PostReponseTables _postResponseTables;
        private ParameterSimple _pURL;
        private ParameterSimple _pVerb;
        private ParameterSimple _pEncryptUrl;
        private ParameterSimple _pCacheTimeInHours;
        private ParameterSimple _pData;
        private ParameterSimple _pOverwriteIfFileExists;
        private ParameterSimple _pUserAgent;
        private ParameterSimple _pContentType;
        private ParameterSimple _pAccept;
        private ParameterSimple _pCookie;
        private ParameterSimple _pHeaders;
        private ParameterSimple _pHeadersDelimeter;
        private ParameterSimple _pMinimumTimeBetweenRequests;
        private ParameterSimple _pXPATH;
        private ParameterSimple _pUserName;
        private ParameterSimple _pPwd;
        private ParameterSimple _pFileLocation;
        private ParameterSimple _pRequestStampParent;
        private ParameterSimple _pRequestStampChild;
        private ParameterSimple _pRemoveInvalidChars;
        private ParameterSimple _pRetryAfterGap;
        private ParameterSimple _pTimout;
        private ParameterSimple _pFlattenChildHierarchies;
        private ParameterSimple _pIncludeAttributes;
        private ParameterSimple _pRegEx;
        private ParameterSimple _pIsFile;
        /// <summary>
        /// Holds the cookies from the most recent request under the key "Cookies"; makeHTTPRequest
        /// overwrites or removes them after each call.
        /// </summary>
        private ISerialisationService _cookieSeriasationService;

        public override string Name
        {
            get { return "Qlik General Web Connector"; }
        }

        public override bool NeedCache
        {
            get { return true; }
        }

        public override string HelpUrl
        {
            get { return ConvertHelpIdToURL("helpid:General_web_connector"); }
        }

        public override string LefAttributeName
        {
            get { return "WEBCONN"; }
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.Premium;
        }

        /// <summary>
        /// Fetches both stores and builds every parameter before declaring tables, because the
        /// definitions and the request handlers use these fields. The shared request array gives
        /// each fetching table the same HTTP options. SaveToDisk leaves out the cached set because
        /// it calls makeHTTPRequest directly and never reads the cache.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            _postResponseTables = HostServices.ConnectorAndUserScopedInMemoryStore.Get("PostReponseTable_WebConnector", () => new PostReponseTables("WebConnector"));
            _cookieSeriasationService = HostServices.GetConnectorAndUserScopedSerializationServiceCreator("Cookies");

            _pURL = new ParameterSimple("url") { Label = "URL", Type = eInputParameterType.STRING, Notes = "The address to request, or with verb FILE the path of a local file." };
            _pVerb = new ParameterSimple("verb") { Label = "Verb", Type = eInputParameterType.STRING, UiType = eParameterExUIType.DropDown, DefaultValue = "GET", Notes = "The HTTP method, or FILE to read a local file." }
                .SetPossibleValues("GET", "POST", "PUT", "PATCH", "DELETE", "HEAD", "FILE");
            _pEncryptUrl = new ParameterSimple("encryptUrl") { Label = "Encrypt URL", Type = eInputParameterType.BOOL, DefaultValue = "false", Notes = "Keeps the URL encrypted in the request." };
            // Whole hours. getWebOrFileResult consults the cache only when this is above zero.
            _pCacheTimeInHours = new ParameterSimple("cacheTimeInHours") { Label = "Cache time in hours", Type = eInputParameterType.INTEGER, DefaultValue = "0", Minimum = 0, Notes = "0 caches nothing." };
            _pData = new ParameterSimple("data") { Label = "Request body", Type = eInputParameterType.STRING, UiType = eParameterExUIType.MultiLine, Notes = "Sent with POST, PUT and PATCH." };
            _pOverwriteIfFileExists = new ParameterSimple("overwriteIfFileExists") { Label = "Overwrite if file exists", Type = eInputParameterType.BOOL, DefaultValue = "false" };
            _pUserAgent = new ParameterSimple("userAgent") { Label = "User agent", Type = eInputParameterType.STRING };
            _pContentType = new ParameterSimple("contentType") { Label = "Content type", Type = eInputParameterType.STRING };
            _pAccept = new ParameterSimple("accept") { Label = "Accept", Type = eInputParameterType.STRING };
            _pCookie = new ParameterSimple("cookie") { Label = "Cookies", Type = eInputParameterType.STRING, Notes = "name=value pairs separated by commas." };
            _pHeaders = new ParameterSimple("headers") { Label = "Headers", Type = eInputParameterType.STRING, UiType = eParameterExUIType.MultiLine, Notes = "Name: value, one a line (or split by the headers delimiter)." };
            // The default newline means one header per line of the multi-line input.
            _pHeadersDelimeter = new ParameterSimple("headersDelimiter") { Label = "Headers delimiter", Type = eInputParameterType.STRING, DefaultValue = "\n" };
            _pMinimumTimeBetweenRequests = new ParameterSimple("minimumTimeBetweenRequests") { Label = "Minimum time between requests (ms)", Type = eInputParameterType.INTEGER, DefaultValue = "0", Minimum = 0 };
            _pXPATH = new ParameterSimple("xpath") { Label = "XPath", Type = eInputParameterType.STRING, Notes = "The nodes that become rows." };
            _pUserName = new ParameterSimple("userName") { Label = "User name", Type = eInputParameterType.STRING, Notes = "For basic authentication." };
            _pPwd = new ParameterSimple("pwd") { Label = "Password", Type = eInputParameterType.STRING, UiType = eParameterExUIType.Password, Encrypted = true, Notes = "For basic authentication." };
            _pFileLocation = new ParameterSimple("fileLocation") { Label = "File location", Type = eInputParameterType.STRING, Notes = "The local path the response is saved to." };
            _pRequestStampParent = new ParameterSimple("requestStampParent") { Label = "Request stamp", Type = eInputParameterType.STRING, Notes = "Keeps the response headers under this stamp for the ResponseMetaData table." };
            _pRequestStampChild = new ParameterSimple("requestStampChild") { Label = "Request stamp", Type = eInputParameterType.STRING, Notes = "The stamp a request kept its response headers under." };
            _pRemoveInvalidChars = new ParameterSimple("removeInvalidChars") { Label = "Remove invalid characters", Type = eInputParameterType.BOOL, DefaultValue = "false" };
            // When set, it becomes the HTTP helper's single retry wait.
            _pRetryAfterGap = new ParameterSimple("retryAfterGap") { Label = "Retry after gap (ms)", Type = eInputParameterType.INTEGER, Minimum = 0, Notes = "One retry of a failed request after this wait." };
            _pTimout = new ParameterSimple("timeout") { Label = "Timeout (ms)", Type = eInputParameterType.INTEGER, Minimum = 1 };
            _pFlattenChildHierarchies = new ParameterSimple("flattenChildHierarchies") { Label = "Flatten child hierarchies", Type = eInputParameterType.BOOL, DefaultValue = "false" };
            _pIncludeAttributes = new ParameterSimple("includeAttributes") { Label = "Include attributes", Type = eInputParameterType.BOOL, DefaultValue = "false" };
            _pRegEx = new ParameterSimple("regEx") { Label = "Regular expression", Type = eInputParameterType.STRING, Notes = "Keeps the first match's group 1 of the response text." };
            _pIsFile = new ParameterSimple("isFile") { Label = "Binary response", Type = eInputParameterType.BOOL, DefaultValue = "false" };

            // requestStampParent is offered on every fetching table; requestStampChild belongs
            // only to ResponseMetaData, which reads what a parent stamp stored.
            var request = new[] { _pVerb, _pData, _pUserAgent, _pContentType, _pAccept, _pCookie, _pHeaders, _pHeadersDelimeter, _pMinimumTimeBetweenRequests,
                _pUserName, _pPwd, _pRequestStampParent, _pRetryAfterGap, _pTimout, _pEncryptUrl };
            var cached = new[] { _pCacheTimeInHours, _pRegEx, _pIsFile };

            ts.AddTableDefinition("RawResponse").AsRequired(_pURL).AsOptional(request).AsOptional(cached).AsOptional(_pRemoveInvalidChars)
                .SetIsRaw(TableDefinition.eRawDataType.Text).SetNotes("The response as it comes (bytes when isFile is true).");
            ts.AddTableDefinition("JsonToXmlRaw").AsRequired(_pURL).AsOptional(request).AsOptional(cached).AsOptional(_pRemoveInvalidChars)
                .SetIsRaw(TableDefinition.eRawDataType.Xml).SetNotes("A JSON response turned into XML.");
            ts.AddTableDefinition("JsonToTable").AsRequired(_pURL).AsOptional(request).AsOptional(cached).AsOptional(_pXPATH, _pFlattenChildHierarchies)
                .SetNotes("A JSON response as a table; xpath picks the nodes that become rows.");
            ts.AddTableDefinition("RawXmlToTable").AsRequired(_pURL).AsOptional(request).AsOptional(cached).AsOptional(_pXPATH, _pFlattenChildHierarchies, _pIncludeAttributes)
                .SetNotes("An XML response as a table; xpath picks the nodes that become rows.");
            ts.AddTableDefinition("SaveToDisk").AsRequired(_pURL, _pFileLocation).AsOptional(request).AsOptional(_pOverwriteIfFileExists)
                .AddSpecialTableRequirements(eSpecialTableRequirement.NoSense).SetNotes("Saves the response to a local file.");
            // Makes no request. It reads the header table stored by an earlier request whose
            // requestStampParent equals this requestStampChild.
            ts.AddTableDefinition("ResponseMetaData").AsRequired(_pRequestStampChild).SetNotes("The response headers of the request made with this requestStampParent.");
            ts.AddTableDefinition("Cookies").SetNotes("The cookies the last request received.");
        }

        /// <summary>
        /// With encryptUrl true the URL in the query is replaced by its encrypted form, which
        /// onRequestTable decrypts in production. The FILE verb drops the HTTP-only options and the
        /// binary flag. Verbs other than POST, PUT and PATCH drop the body.
        /// </summary>
        protected override void TweakQueryStringParameters(string tableName, NameValueCollection queryParams)
        {
            if (queryParams.EXT_CaseInensitiveMatch(_pEncryptUrl.Key, "true"))
            {
                queryParams[_pURL.Key] = Encryptor.Encrypt(queryParams[_pURL.Key]);
            }
            string verb = queryParams[_pVerb.Key];
            // The comparison is case-sensitive, so only the exact text "FILE" takes this branch.
            if (verb == "FILE")
            {
                queryParams.Remove(_pCookie.Key);
                queryParams.Remove(_pData.Key);
                queryParams.Remove(_pContentType.Key);
                queryParams.Remove(_pMinimumTimeBetweenRequests.Key);
                queryParams.Remove(_pHeaders.Key);
                queryParams.Remove(_pHeadersDelimeter.Key);
                queryParams.Remove(_pAccept.Key);
                queryParams.Remove(_pUserName.Key);
                queryParams.Remove(_pPwd.Key);
                queryParams.Remove(_pIsFile.Key);
                return;
            }
            if (verb != "POST" && verb != "PUT" && verb != "PATCH")
            {
                queryParams.Remove(_pData.Key);
            }
        }

        /// <summary>
        /// Copies parameter values into a local Inputs, decrypts the URL and clears the body where
        /// needed, then dispatches on the table name. Each case either writes one result through r
        /// or throws.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            Inputs i = new Inputs();
            // The parameter fields belong to the connector instance, so every value is read inside
            // this callback. Later steps use only the Inputs copy.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                i.accept = _pAccept.CurrentValue;
                i.cacheTimeInHours = _pCacheTimeInHours.CurrentValueAsInt().Value;
                i.contentType = _pContentType.CurrentValue;
                i.cookies = _pCookie.CurrentValue;
                i.data = _pData.CurrentValue;
                i.encryptUrl = _pEncryptUrl.CurrentValueAsBool();
                i.headers = _pHeaders.CurrentValue;
                i.headersDelimiter = _pHeadersDelimeter.CurrentValue;
                i.minimumTimeBetweenRequests = _pMinimumTimeBetweenRequests.CurrentValueAsInt().Value;
                i.pwd = _pPwd.CurrentValue;
                i.requestStampParent = _pRequestStampParent.CurrentValue;
                i.requestStampChild = _pRequestStampChild.CurrentValue;
                i.url = _pURL.CurrentValue;
                i.userName = _pUserName.CurrentValue;
                i.verb = _pVerb.CurrentValue;
                i.xpath = _pXPATH.CurrentValue;
                i.flattenChildHierarchies = _pFlattenChildHierarchies.CurrentValueAsBool();
                i.includeAttributes = _pIncludeAttributes.CurrentValueAsBool();
                i.fileLocation = _pFileLocation.CurrentValue;
                i.userAgent = _pUserAgent.CurrentValue;
                i.overwriteIfFileExists = _pOverwriteIfFileExists.CurrentValueAsBool();
                // Kept nullable: null means no retry wait for retryAfterGap and no timeout
                // override for timeout.
                i.retryAfterGap = _pRetryAfterGap.CurrentValueAsInt();
                i.timeout = _pTimout.CurrentValueAsInt();
                i.isFile = _pIsFile.CurrentValueAsBool();
                if (_pRegEx != null)
                {
                    i.regEx = _pRegEx.CurrentValue;
                }
                i.removeInvalidChars = _pRemoveInvalidChars.CurrentValueAsBool();
            });

            // Decryption happens only in the production environment; elsewhere i.url keeps the
            // value the query supplied.
            if (i.encryptUrl && r.Environment == eEnvironment.Production)
            {
                i.url = Encryptor.Decrypt(i.url);
            }

            // Only POST, PUT and PATCH keep a body, which matches the parameter pruning done in
            // TweakQueryStringParameters. FILE is no HTTP method and skips this; another unknown
            // verb makes Enum.Parse throw here.
            if (!string.IsNullOrEmpty(i.verb) && i.verb != "FILE")
            {
                switch (i.verbAsEnum())
                {
                    case eHTTPMethod.POST:
                    case eHTTPMethod.PUT:
                    case eHTTPMethod.PATCH:
                        break;
                    default:
                        i.data = "";
                        break;
                }
            }

            // The progress text shows the URL after any decryption.
            r.Progress.Set(0, 0, "Making request to " + i.url);

            switch (r.TableName)
            {
                case "ResponseMetaData":
                    // Returns before any request is made; the data comes from _postResponseTables.
                    _postResponseTables.WriteTable(r, i.requestStampChild, "ResponseMetaData");
                    return;

                case "JsonToXmlRaw":
                    {
                        // A top-level JSON array has already been wrapped as {DATA:[...]} by
                        // getWebOrFileResult, so the converter receives an object root.
                        string json = getWebOrFileResult(r, i).String;
                        if (string.IsNullOrEmpty(json))
                        {
                            throw new APIConnectorException("Empty response returned, unable to parse into XML.", this, (AdditionalInfo)null);
                        }
                        XmlDocument doc = DataHelper.ConvertJsonToXml(json, TROUBLESOME_JSON_KEY_PATCHER);
                        string xml = doc.OuterXml;
                        if (i.removeInvalidChars)
                        {
                            // Sanitises the same OuterXml text again and replaces the unsanitised
                            // copy taken above.
                            xml = XmlSanitiser.SanitiseForQlik(doc.OuterXml);
                        }
                        r.WriteRAW(xml, RequestPackage.eCommonRawForm.Xml, false);
                        return;
                    }

                case "Cookies":
                    using (DataTable table = DataHelper.CreateEmptyDataTable(new string[] { "Timestamp", "Name", "Domain", "Path", "Value", "Expired", "Expires", "HttpOnly", "Port", "Secure" }))
                    {
                        // SetIfNotFound supplies an empty sequence, so with no stored cookies the
                        // table has its columns and no rows.
                        foreach (Cookie cookie in _cookieSeriasationService.GetObject<IEnumerable<Cookie>>("Cookies").SetIfNotFound(Enumerable.Empty<Cookie>()).Value)
                        {
                            table.Rows.Add(new object[] { cookie.TimeStamp, cookie.Name, cookie.Domain, cookie.Path, cookie.Value, cookie.Expired, cookie.Expires, cookie.HttpOnly, cookie.Port, cookie.Secure });
                        }
                        r.WriteSingle(table);
                    }
                    break;

                case "JsonToTable":
                    {
                        string json = getWebOrFileResult(r, i).String;
                        if (string.IsNullOrWhiteSpace(json))
                        {
                            throw new APIConnectorException("Empty response returned, unable to parse into table.", this, (AdditionalInfo)null);
                        }
                        // Without xpath the whole JSON becomes one table. With xpath the JSON is
                        // first converted to XML, without key patching, and the selected nodes
                        // become rows.
                        if (string.IsNullOrWhiteSpace(i.xpath))
                        {
                            using (DataTable table = DataHelper.ConvertJsonToDataTable(json, TROUBLESOME_JSON_KEY_PATCHER))
                            {
                                table.TableName = r.TableName;
                                r.WriteSingle(table);
                            }
                        }
                        else
                        {
                            XmlNodeList nodes = DataHelper.ConvertJsonToXml(json, (Func<string, string>)null).SelectNodes(i.xpath);
                            if (nodes == null)
                            {
                                throw new APIConnectorException("No nodes found for xpath " + i.xpath, this, (AdditionalInfo)null);
                            }
                            // Flattening turns child hierarchies into columns; otherwise each
                            // selected node is converted as it stands.
                            if (i.flattenChildHierarchies)
                            {
                                using (DataTable table = DataHelper.FlattenToDataTable(nodes.Cast<XmlNode>()))
                                {
                                    r.WriteSingle(table);
                                }
                            }
                            else
                            {
                                using (DataTable table = DataHelper.ConvertToDataTable(nodes))
                                {
                                    r.WriteSingle(table);
                                }
                            }
                        }
                        break;
                    }

                case "RawResponse":
                    {
                        StringOrByteArray result = getWebOrFileResult(r, i);
                        // Bytes is set only on the isFile path, so a null here means the result is
                        // text.
                        if (result.Bytes == null)
                        {
                            string text = result.String;
                            if (i.removeInvalidChars)
                            {
                                text = XmlSanitiser.SanitiseForQlik(text);
                            }
                            r.WriteRAW(text, "text/plain", false);
                            return;
                        }
                        r.WriteRAW(result.Bytes, "application/octet-stream", false);
                        return;
                    }

                case "RawXmlToTable":
                    {
                        // The document is created before the fetch. SanitiseAndLoad fills it, with
                        // the URL added as context, and an XmlException from loading is rethrown
                        // with the parser's message.
                        XmlDocumentEx doc = APIConnectorInterfaces.Helpers.Xml.CreateSafeXmlDocumentEx(null);
                        string xml = getWebOrFileResult(r, i).String;
                        if (string.IsNullOrEmpty(xml))
                        {
                            throw new APIConnectorException("Empty response returned, unable to parse into table.", this, (AdditionalInfo)null);
                        }
                        try
                        {
                            AdditionalInfo info = new AdditionalInfo();
                            info.Add("url", i.url, false);
                            doc.SanitiseAndLoad(xml, info);
                        }
                        catch (XmlException ex)
                        {
                            throw new APIConnectorException("Could not parse response. Please ensure XML is returned from this API. (" + ex.Message + ")", this, ex, null);
                        }
                        if (string.IsNullOrEmpty(i.xpath))
                        {
                            using (DataTable table = DataHelper.ConvertXmlDocToDataTable(doc))
                            {
                                table.TableName = r.TableName;
                                r.WriteSingle(table);
                            }
                        }
                        else
                        {
                            XmlNodeList nodes = null;
                            // A colon in the xpath signals prefixed names, so namespace prefixes
                            // must be bound before selection.
                            if (i.xpath.Contains(":"))
                            {
                                // A separate XDocument parse serves only to read the namespaces in
                                // scope at the first element.
                                XPathNavigator navigator = XDocument.Parse(xml).CreateNavigator();
                                navigator.MoveToFollowing(XPathNodeType.Element);
                                IDictionary<string, string> namespaces = navigator.GetNamespacesInScope(XmlNamespaceScope.All);
                                int index = -1;
                                string[] prefixes = new string[] { "a", "b", "c", "d", "e" };
                                XmlNamespaceManager manager = new XmlNamespaceManager(doc.NameTable);
                                // The first value the dictionary yields is skipped, and the rest
                                // are bound to a, b, c, d, e in order. For example, three values
                                // bind the second to "a" and the third to "b". The xpath must
                                // therefore use these letters, not the document's own prefixes.
                                foreach (string ns in namespaces.Values)
                                {
                                    index++;
                                    if (index != 0)
                                    {
                                        manager.AddNamespace(prefixes[index - 1], ns);
                                    }
                                }
                                nodes = doc.SelectNodes(i.xpath, manager);
                            }
                            else
                            {
                                nodes = doc.SelectNodes(i.xpath);
                            }
                            if (i.flattenChildHierarchies)
                            {
                                using (DataTable table = DataHelper.FlattenToDataTable(nodes.Cast<XmlNode>()))
                                {
                                    r.WriteSingle(table);
                                }
                            }
                            else
                            {
                                using (DataTable table = DataHelper.ConvertToDataTable(nodes))
                                {
                                    r.WriteSingle(table);
                                }
                            }
                        }
                        break;
                    }

                case "SaveToDisk":
                    using (DataTable table = DataHelper.CreateEmptyDataTable(new string[] { "status", "action" }))
                    {
                        try
                        {
                            // The path permission is checked before the existence test. Any
                            // exception in this block, including a refused path or a failed
                            // request, becomes a status row rather than an error for the request.
                            HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(i.fileLocation);
                            if (!i.overwriteIfFileExists && File.Exists(i.fileLocation))
                            {
                                table.Rows.Add(new object[] { "OK", "File already exists" });
                            }
                            else
                            {
                                // Calls makeHTTPRequest directly, so this table skips the cache,
                                // the regex filter and the JSON array wrapping.
                                byte[] bytes = makeHTTPRequest(i, r.TableName).ReadBytes();
                                File.WriteAllBytes(i.fileLocation, bytes);
                                table.Rows.Add(new object[] { "OK", "File written successfully" });
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception message goes into the status column, and the action
                            // names it as an error.
                            table.Rows.Add(new object[] { ex.Message, "An error occurred" });
                        }
                        r.WriteSingle(table);
                    }
                    break;

                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName, null);
            }
        }

        /// <summary>
        /// Rebuilds a CookieContainer from the cookies saved by the previous request; with none
        /// stored, the container is empty.
        /// </summary>
        private CookieContainer getFromStore()
        {
            SerialisationServiceResult<IEnumerable<Cookie>> stored = _cookieSeriasationService.GetObject<IEnumerable<Cookie>>("Cookies");
            CookieContainer container = new CookieContainer();
            if (stored.WasFound)
            {
                foreach (Cookie cookie in stored.Value)
                {
                    container.Add(cookie);
                }
            }
            return container;
        }

        /// <summary>
        /// Handles the HTTP helper's ConfigureRequest event. Every request starts with the stored
        /// cookies, and the State settings are applied on top. Without a State object only the
        /// stored cookies are attached.
        /// </summary>
        private void _http_ConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            CookieContainer cc = e.WebRequest.CookieContainer = getFromStore();
            if (e.State is State)
            {
                State state = e.State as State;
                if (!string.IsNullOrEmpty(state.contentType))
                {
                    e.WebRequest.ContentType = state.contentType;
                }
                if (state.timeout.HasValue)
                {
                    e.WebRequest.Timeout = state.timeout.Value;
                }
                if (!string.IsNullOrEmpty(state.accept))
                {
                    e.WebRequest.Accept = state.accept;
                }
                // Either a user name or a password alone turns on basic authentication.
                if (!string.IsNullOrEmpty(state.userName) || !string.IsNullOrEmpty(state.pwd))
                {
                    e.SetBasicAuthentication(state.userName, state.pwd);
                }
                state.headers.ForEach(x => e.WebRequest.Headers.Add(x));
                // Errors from setting the user agent or removing the product-name header are
                // caught and ignored, so the request still goes ahead.
                try
                {
                    if (!string.IsNullOrEmpty(state.userAgent))
                    {
                        e.WebRequest.UserAgent = state.userAgent;
                    }
                    else
                    {
                        // Used when no userAgent parameter was given.
                        e.WebRequest.UserAgent = "App (gzip)";
                    }
                    e.WebRequest.Headers.Remove(CONSTS.ProductNameNoSpaces);
                }
                catch
                {
                }
                if (state.cookies.Count > 0)
                {
                    Uri uri = new Uri(state.url);
                    state.cookies.ForEach(c =>
                    {
                        c.Domain = uri.Host;
                        cc.Add(c);
                    });
                }
            }
        }

        /// <summary>
        /// Makes one HTTP call. It checks for localhost, sets the optional retry, waits out the
        /// minimum gap and records the request time. It then sends the request with a State object
        /// and stores the received cookies and any stamped headers. Each call replaces or clears
        /// the stored cookie set, so only the latest response's cookies remain.
        /// </summary>
        private IHttpHelperBasicResponse makeHTTPRequest(Inputs i, string tableName)
        {
            prohibitLocalhostIfNeeded(i.url);
            IHttpHelper http = HostServices.GetHttpHelper();
            if (i.retryAfterGap.HasValue)
            {
                http.RequestRetryWaits = new int[] { i.retryAfterGap.Value };
            }
            // A fresh helper is fetched on every call, so the handler is attached once per
            // request.
            http.ConfigureRequest += _http_ConfigureRequest;

            ISerialisationService timeStore = HostServices.GetConnectorAndUserScopedSerializationServiceCreator("LatestRequestTime");
            // With no stored time, the value defaults to DateTime.MinValue.
            SerialisationServiceResult<DateTime> latest = timeStore.GetObject<DateTime>("latestRequestTime").SetIfNotFound(DateTime.MinValue);

            if (i.minimumTimeBetweenRequests > 0)
            {
                // Example: with a 1000 ms minimum and 300 ms since the stored time, wait is 700
                // and the thread sleeps. With 1200 ms since, wait is negative and there is no
                // sleep.
                double elapsed = (DateTime.Now - latest.Value).TotalMilliseconds;
                int wait = (int)(i.minimumTimeBetweenRequests - elapsed);
                if (wait > 0)
                {
                    Thread.Sleep(wait);
                }
            }

            // The time is saved before the call is sent, so the gap is measured between request
            // starts, not completions.
            DateTime requestTime = DateTime.Now;
            timeStore.SaveObject<DateTime>("latestRequestTime", requestTime);

            State state = new State
            {
                accept = i.accept,
                userAgent = i.userAgent,
                userName = i.userName,
                pwd = i.pwd,
                contentType = i.contentType,
                url = i.url,
                timeout = i.timeout
            }.SetHeaders(i.headers, i.headersDelimiter).SetCookies(i.cookies);

            // For verbs without a body, onRequestTable has already emptied i.data.
            IHttpHelperBasicResponse response = http.MakeRequest(i.verbAsEnum(), i.url, i.data, state);
            TrackAPICall(requestTime, TrackingInfo.Table(tableName, ExtraInfo.Create(new string[] { i.verbAsEnum().ToString() })));

            if (response.CookieContainer == null)
            {
                _cookieSeriasationService.RemoveObject<IEnumerable<Cookie>>("Cookies");
            }
            else
            {
                // Only the cookies the container returns for this URL are kept. An empty result
                // removes the stored set, just as a missing container does.
                CookieCollection received = response.CookieContainer.GetCookies(new Uri(i.url));
                if (received.Count > 0)
                {
                    _cookieSeriasationService.SaveObject<IEnumerable<Cookie>>("Cookies", received.Cast<Cookie>());
                }
                else
                {
                    _cookieSeriasationService.RemoveObject<IEnumerable<Cookie>>("Cookies");
                }
            }

            // The headers are stored under the parent stamp, so a later ResponseMetaData request
            // with the same child stamp can read them.
            if (!string.IsNullOrEmpty(i.requestStampParent))
            {
                DataTable headerTable = DataHelper.CreateEmptyDataTable(new string[] { "HeaderName", "HeaderValue" });
                foreach (KeyValuePair<string, string> header in response.ResponseHeaders)
                {
                    headerTable.Rows.Add(new object[] { header.Key, header.Value });
                }
                _postResponseTables.Set("ResponseMetaData", i.requestStampParent, headerTable);
            }
            return response;
        }

        private string getCacheKey(Inputs i)
        {
            string key = i.url + i.verb;
            if (i.isFile)
            {
                key += "File";
            }
            if (!string.IsNullOrEmpty(i.data))
            {
                key += i.data;
            }
            if (!string.IsNullOrEmpty(i.cookies))
            {
                key += i.cookies;
            }
            if (!string.IsNullOrEmpty(i.userName))
            {
                key += i.userName;
            }
            if (!string.IsNullOrEmpty(i.accept))
            {
                key += i.accept;
            }
            return "V2_" + APIConnectorInterfaces.Helpers.Util.Sha1HashNotSecure(key);
        }

        /// <summary>
        /// Refuses localhost URLs when the external configuration disallows them or when
        /// IsRunningIntegratedInSense is true; in all other cases localhost passes.
        /// </summary>
        private void prohibitLocalhostIfNeeded(string url)
        {
            if (!new ExternalConfigWrapper(HostServices.Environment.ExternalConfig).AllowLocalHostAccess || HostServices.Environment.IsRunningIntegratedInSense)
            {
                if (APIConnectorInterfaces.Helpers.Web.IsUriLocalHost(url))
                {
                    throw new APIConnectorInvalidParameterException("Access to localhost is denied", _pURL.Key, this);
                }
            }
        }

        /// <summary>
        /// Returns text or bytes from the web or a local file, with optional caching. The cache is
        /// consulted first and filled only after a fresh read. The text path trims, wraps a
        /// top-level array, caches and then applies the regex. The cache therefore holds unfiltered
        /// text, and a new regex also applies to cached entries.
        /// </summary>
        private StringOrByteArray getWebOrFileResult(RequestPackage r, Inputs i)
        {
            bool isFile = i.isFile;
            string cached = null;
            string cacheKey = "";

            // The permission check accepts the verb in any letter case, while the reads below test
            // for exactly "FILE".
            if (i.verb.EXT_AreSameLetters("FILE", true))
            {
                HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(i.url);
            }
            else
            {
                prohibitLocalhostIfNeeded(i.url);
            }

            if (i.cacheTimeInHours > 0)
            {
                double hours = 0d;
                // The int goes through a string to become a double. For example, 2 gives a maximum
                // age of 120 minutes.
                if (APIConnectorInterfaces.Helpers.Parsing.TryParseStandardDouble(i.cacheTimeInHours.ToString(), ref hours))
                {
                    TimeSpan maxAge = new TimeSpan(0, (int)(60d * hours), 0);
                    cacheKey = getCacheKey(i);
                    if ((int)hours != -1)
                    {
                        // Entries older than the maximum age are deleted before the lookup, so a
                        // stale entry reads as a miss.
                        Cache.DeleteCacheItemIfOlderThan(cacheKey, maxAge);
                    }
                    cached = Cache.GetFromCache(cacheKey);
                }
            }

            if (isFile)
            {
                byte[] bytes = null;
                if (string.IsNullOrEmpty(cached))
                {
                    if (i.verb == "FILE")
                    {
                        bytes = File.ReadAllBytes(i.url);
                    }
                    else
                    {
                        bytes = makeHTTPRequest(i, r.TableName).ReadBytes();
                    }
                    if (!string.IsNullOrEmpty(cacheKey) && bytes != null)
                    {
                        // Bytes are cached as Base64 text, which the branch below decodes on a
                        // cache hit.
                        Cache.SaveToCache(cacheKey, Convert.ToBase64String(bytes));
                    }
                }
                else
                {
                    bytes = Convert.FromBase64String(cached);
                }
                return new StringOrByteArray { Bytes = bytes };
            }

            string text = "";
            if (string.IsNullOrEmpty(cached))
            {
                if (i.verb == "FILE")
                {
                    text = File.ReadAllText(i.url);
                }
                else
                {
                    text = makeHTTPRequest(i, r.TableName).ReadString(null);
                }
                text = text.Trim();
                // For example, "[1,2]" becomes "{DATA:[1,2]}", which gives the JSON converters an
                // object root. Any text that starts with "[" and ends with "]" is wrapped the same
                // way.
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    text = "{DATA:" + text + "}";
                }
                // Empty text is not cached, so an empty response is fetched again on the next
                // call.
                if (!string.IsNullOrEmpty(cacheKey) && !string.IsNullOrEmpty(text))
                {
                    Cache.SaveToCache(cacheKey, text);
                }
            }
            else
            {
                text = cached;
            }
            return new StringOrByteArray { String = filterRegex(text, i.regEx) };
        }

        /// <summary>
        /// Returns group 1 of the first case-insensitive match, "" when nothing matches, and the
        /// input unchanged when no pattern is given. For example, pattern id=(\d+) on "ID=42;id=7"
        /// returns "42". A pattern without a capture group gives "" even when it matches, because
        /// Groups[1] is then an empty group.
        /// </summary>
        private string filterRegex(string input, string regEx)
        {
            if (string.IsNullOrEmpty(regEx))
            {
                return input;
            }
            Regex regex = new Regex(regEx, RegexOptions.IgnoreCase);
            MatchCollection matches = regex.Matches(input);
            if (matches.Count == 0)
            {
                return "";
            }
            foreach (Match match in matches)
            {
                return match.Groups[1].Value;
            }
            return input;
        }

        /// <summary>
        /// Per-request copy of the parameter values, filled inside the validation callback so later
        /// processing does not read the shared parameter fields.
        /// </summary>
        private class Inputs
        {
            internal string userAgent;
            internal string url;
            internal string verb;
            internal string data;
            internal string contentType;
            internal string accept;
            internal string cookies;
            internal string headers;
            internal string headersDelimiter;
            internal string xpath;
            internal string userName;
            internal string pwd;
            internal string fileLocation;
            internal string requestStampParent;
            internal string requestStampChild;
            internal string regEx;
            internal bool encryptUrl;
            internal bool overwriteIfFileExists;
            internal bool removeInvalidChars;
            internal bool flattenChildHierarchies;
            internal bool includeAttributes;
            internal bool isFile;
            internal int cacheTimeInHours;
            internal int minimumTimeBetweenRequests;
            internal int? retryAfterGap;
            internal int? timeout;

            internal eHTTPMethod verbAsEnum()
            {
                // Parses without regard to case; an empty or unrecognised verb makes Enum.Parse
                // throw.
                return (eHTTPMethod)Enum.Parse(typeof(eHTTPMethod), verb, true);
            }
        }

        /// <summary>
        /// Only one member is set: Bytes on the isFile path, String otherwise.
        /// </summary>
        private class StringOrByteArray
        {
            internal string String;
            internal byte[] Bytes;
        }
    }
}
