/*
 * Exposes the Bitly v3 REST API as named tables for a host connector framework. PopulateTableSet
 * builds the OAuth2 client and HTTP helper, declares the input parameters with their validation
 * rules, and registers each table with its required parameters and column selectors.
 * onRequestTable copies the validated parameter values into a per-request Inputs object, stops
 * early if the token is missing, and dispatches on the table name to build the request URL.
 * Responses arrive as JSON and are converted to XML; status_code and status_txt are checked, and
 * nodes picked by XPath are turned into DataTables through the selectors, page by page for link
 * history. The parameter fields, _oauth2Implementation and _httpAPI are all assigned in
 * PopulateTableSet, so it must run before any request or permission query.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace BitlyConnector {
  /// <summary>
  /// Fields assigned in PopulateTableSet are shared by every later request handled by this
  /// instance.
  /// </summary>
  internal class BitlyConnector : APIConnectorBase {
    /// <summary>
    /// Used by CustomRequest, whose user-supplied part is appended straight after the trailing
    /// slash, so "user/info" becomes the user/info endpoint; the other tables write the same prefix
    /// out in full.
    /// </summary>
    private static readonly string ROOT_URL="https://api-ssl.bitly.com/v3/";

    /// <summary>
    /// Per-request copy of parameter values, taken inside the validation callback so that the
    /// request code after it reads only this object.
    /// </summary>
    private class Inputs {
      internal string bitlink;
      internal string bitlinkOrHash;
      internal string urlPartAfterRootUrl;
      internal string access_token;
      /// <summary>
      /// Null means no limit is sent; LinkHistory replaces null with 100 before paging.
      /// </summary>
      internal int? pageSizeHIDDEN;
    }
    private ParameterSimple pBitlink;
    private ParameterSimple pBitlinkOrHash;
    private ParameterSimple pCustomRequestUrl;
    private ParameterSimple pPageSizeHIDDEN;
    private ParameterOAuth2Token pOauthToken;

    private BitlyOAuth2 _oauth2Implementation;
    private IOAuth2APIHelper _httpAPI;

    /// <summary>
    /// Two text columns that match the DataTable built in WriteAuthCheckTable; extra data is
    /// ignored and absent columns are added.
    /// </summary>
    public static readonly TableSchema CanAuthTableSchema=new TableSchema(new TableColumn[]{
      new TableColumn("authenticated"), new TableColumn("error_message")
      }, eSchemaErrorMode.IgnoreExtraData, eSchemaColumnMode.AddIfNotPresent);

    #region APIConnector_Interface

    /// <summary>
    /// Expand reads and writes its responses through Cache.
    /// </summary>
    public override bool NeedCache {get{return true;}}
    public override string Name { get { return "Garvovex Bitly Connector"; }}
    public override string HelpUrl { get { return ConvertHelpIdToURL("helpid:Bitly_connector"); }}
    public override string APIVersion { get { return "v3"; }}

    protected override void PopulateTableSet(TableSet ts) {
      string clientSecret="";
      string clientId="";
      // External config wins when present; a missing ClientID or ClientSecret element then yields
      // null through ?. rather than falling back to the encrypted values.
      var xml=HostServices.Environment.ExternalConfig;
      if (xml!=null) {
        clientId=xml["ClientID"]?.InnerText;
        clientSecret=xml["ClientSecret"]?.InnerText;
      } else {
        clientId=HostServices.Encryptor.Decrypt("<encrypted-client-id>");
        clientSecret=HostServices.Encryptor.Decrypt("<encrypted-client-secret>");
      }
      // This object is shared by the token parameter and GetRequiredPermissions.
      _oauth2Implementation=new BitlyOAuth2(HostServices.APICallTracker, clientId, clientSecret, OAuth.REDIRECT_URL);

      _httpAPI=HostServices.GetOAuth2APIHelperNoRefreshToken();
      // The token travels as an "access_token" query parameter on each GET rather than in a
      // header.
      _httpAPI.SetAccessTokenMode(eOAuth2AccessTokenPlacement.AccessTokenAsGetParam, "access_token");
      pOauthToken=new ParameterOAuth2Token(_oauth2Implementation);

      pBitlink=new ParameterSimple("bitlink") { OldKeys=new[]{ "url"}, Label="Bitlink" , ParameterMode=eInputParameterMode.RequiredInput, Type=eInputParameterType.Text};
      // Only absolute http or https URLs pass; a bare hash such as "abc123" parses as Hash and is
      // rejected here.
      pBitlink.AddValidationRule(new CustomValidationRule(txt => {
        var bitlinkOrHash=BitlinkOrHash.Parse(txt);
        if (bitlinkOrHash.Type!=BitlinkOrHash.eType.Link) {
          throw new APIConnectorInvalidParameterException(string.Format("Invalid Bitlink specified ({0})",txt),pBitlink.Key,this);
        }
      }));
      pBitlinkOrHash=new ParameterSimple("bitlinkOrHash") { Label="Bitlink / Hash" , ParameterMode=eInputParameterMode.RequiredInput, Type=eInputParameterType.Text};
      pBitlinkOrHash.AddValidationRule(new CustomValidationRule(bitlinkOrHash => {
        if (BitlinkOrHash.Parse(bitlinkOrHash).Type==BitlinkOrHash.eType.None) {
          throw new APIConnectorInvalidParameterException(string.Format("Invalid Bitlink or Hash specified ({0})",bitlinkOrHash),pBitlinkOrHash.Key,this);
        } else if (BitlinkOrHash.Parse(bitlinkOrHash).Type==BitlinkOrHash.eType.Link) {
          var currentUri=new Uri(bitlinkOrHash);
          var urlWithoutPath=currentUri.Scheme + "://" + currentUri.Host + "/";
          if ((bitlinkOrHash.Length - urlWithoutPath.Length)>256) {
            throw new APIConnectorInvalidParameterException(string.Format("Bitlink or Hash must be less then ({0})", 256), pBitlinkOrHash.Key, this);
          }
        }
      }));
      // onRequestTable strips ROOT_URL from the value if the user pastes a full URL.
      pCustomRequestUrl=new ParameterSimple("customRequestUrl") { Label="Custom request URL", Notes=string.Format("This will make a HTTP GET request - you should only enter the part after {0}", ROOT_URL), ParameterMode=eInputParameterMode.RequiredInput, Type=eInputParameterType.Text};
      // Hidden from users; only LinkHistory takes it, and only as an optional parameter.
      pPageSizeHIDDEN=new ParameterSimple("pageSize") { Label="Page Size" , ParameterMode=eInputParameterMode.RequiredInput, Type=eInputParameterType.Number, Hidden=true};

      // Writes "true" in authenticated when the token works, otherwise "false" with the reason in
      // error_message.
      ts.AddTableDefinition("CanAuthenticate")
        .SetIsConnectionCheckTable(tableName: "authenticated", trueValue: "true", errorMessageColumnName: "error_message").AsRequired(pOauthToken)
        .SetSchema(CanAuthTableSchema).SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

      // UserInfo and ShareAccounts call the same user/info endpoint and differ only in the XPath
      // they select.
      ts.AddTableDefinition("UserInfo").AsRequired(pOauthToken).SetColumns(SELS.UserInfo, eSchemaErrorMode.ErrorIfExtraDataFound)
        .SetNotes("Returns information about the currently authenticated user.");
      ts.AddTableDefinition("ShareAccounts").AsRequired(pOauthToken).SetColumns(SELS.ShareAccounts, eSchemaErrorMode.ErrorIfExtraDataFound)
        .SetNotes("Returns a list of the share accounts (Twitter or Facebook) linked to the user's account.");
      // The only paged table, and the only one that accepts the page size.
      ts.AddTableDefinition("LinkHistory").AsRequired(pOauthToken).AsOptional(pPageSizeHIDDEN).SetColumns(SELS.LinkHistory, eSchemaErrorMode.ErrorIfExtraDataFound)
        .SetNotes("Returns entries from a user's link history in reverse chronological order.");

      // The four metric tables require pBitlink, so its rule rejects hashes before any request is
      // made.
      ts.AddTableDefinition("Clicks").AsRequired(pOauthToken, pBitlink).SetColumns(SELS.Clicks, eSchemaErrorMode.ErrorIfExtraDataFound)
        .SetNotes("Returns the number of clicks on a single Bitlink.");
      ts.AddTableDefinition("ClicksByDay").AsRequired(pOauthToken, pBitlink).SetColumns(SELS.ClicksByDay, eSchemaErrorMode.ErrorIfExtraDataFound)
        .SetNotes("Returns the number of clicks per day for the last 7 days.");
      ts.AddTableDefinition("Countries").AsRequired(pOauthToken, pBitlink).SetColumns(SELS.Countries, eSchemaErrorMode.ErrorIfExtraDataFound)
        .SetNotes("Returns metrics about the countries referring click traffic to a single Bitlink.");
      ts.AddTableDefinition("Referrers").AsRequired(pOauthToken, pBitlink).SetColumns(SELS.Referrers, eSchemaErrorMode.ErrorIfExtraDataFound)
        .SetNotes("Returns metrics about the pages referring click traffic to a single Bitlink.");

      // Expand and Info accept a hash or a full link; the parsed type decides which query
      // parameter is sent.
      ts.AddTableDefinition("Expand").AsRequired(pOauthToken, pBitlinkOrHash).SetColumns(SELS.Expand, eSchemaErrorMode.ErrorIfExtraDataFound)
        .SetNotes("Given a bitly URL or hash (or multiple), returns the target (long) URL.");
      ts.AddTableDefinition("Info").AsRequired(pOauthToken, pBitlinkOrHash).SetNotes("This is used to return the page title for a given Bitlink or Hash.");

      // Returns the response as raw XML text instead of mapped columns.
      ts.AddTableDefinition("CustomRequest").AsRequired(pOauthToken, pCustomRequestUrl).SetIsRaw(TableDefinition.eRawDataType.COMMON_RAW).SetSchemaless(eSchemaErrorMode.ErrorIfExtraDataFound,"Raw Table")
        .SetNotes(string.Format("See <a href='http://dev.bitly.com/api.html' target='_blank'>API docs</a> to construct a custom request. Returns the results as XML."));
    }


    public override void onRequestTable(RequestPackage r) {
      var i=new Inputs();
      // Parameter values are copied inside this callback; nothing outside it reads the parameters'
      // current values.
      tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () => {
        i.bitlink=pBitlink.CurrentValue;
        i.bitlinkOrHash=pBitlinkOrHash.CurrentValue;
        i.urlPartAfterRootUrl=pCustomRequestUrl.CurrentValue;
        i.access_token=pOauthToken.access_token;
        i.pageSizeHIDDEN=pPageSizeHIDDEN.CurrentValueAsInt();

        // In a hosted preview, the preview row limit overrides any page size; only LinkHistory
        // makes use of it.
        if (HostServices.Environment.IsRunningIntegratedInSense && r.Environment==eEnvironment.Preview) {
          i.pageSizeHIDDEN=CONSTS.SENSE_PREVIEW_ROW_LIMIT;
        }
      });
      // Applies only to tables that take the token parameter. The user is warned in every case,
      // but CanAuthenticate goes on to write a "false" row while every other table throws.
      if (string.IsNullOrEmpty(i.access_token) && tableSet.ContainsTableAndParameter(r.TableName, pOauthToken)) {
        HostServices.AttemptToShowUserBalloon(Name+ " not authenticated.");
        if (!r.TableName.EXT_AreSameLetters("CanAuthenticate")) {
          throw new APIConnectorException(string.Format("No access_token found for {0}", Name), this);
        }
      }
      // Matches exact table names; any other name throws the unsupported-table exception.
      switch(r.TableName) {
        case "CanAuthenticate":
          WriteAuthCheckTable(r,i.access_token);
          break;
        case "UserInfo":
          WriteSingleTable(r, i, "https://api-ssl.bitly.com/v3/user/info", "//data", SELS.UserInfo);
          break;
        case "ShareAccounts":
          // Same call as UserInfo; only the nested share_accounts nodes are kept.
          WriteSingleTable(r, i, "https://api-ssl.bitly.com/v3/user/info", "//data/share_accounts", SELS.ShareAccounts);
          break;
        case "LinkHistory":
          // A default of 100 means every LinkHistory request carries a limit.
          if (!i.pageSizeHIDDEN.HasValue) {
            i.pageSizeHIDDEN=100;
          }
          var startLinkHistoryUrl="https://api-ssl.bitly.com/v3/user/link_history";
          WritePagedTable(r,i,startLinkHistoryUrl, "//link_history", SELS.LinkHistory);
          break;
        case "Clicks":
          // The bitlink is a full URL, so it is URL-encoded before going into the query string.
          var encodedBitLinkClicks=Web.UrlEncode(i.bitlink);
          var clicksUrl=$"https://api-ssl.bitly.com/v3/link/clicks?limit=1000&link={encodedBitLinkClicks}";
          WriteSingleTable(r,i,clicksUrl,"//data", SELS.Clicks);
          break;
        case "ClicksByDay":
          var encodedBitLinkClicksByDay=Web.UrlEncode(i.bitlink);
          // unit=day with units=7 and rollup=false asks for one value per day over seven days
          // instead of a single total.
          var clicksByDayUrl=$"https://api-ssl.bitly.com/v3/link/clicks?limit=1000&link={encodedBitLinkClicksByDay}&unit=day&units=7&rollup=false";
          WriteSingleTable(r,i,clicksByDayUrl,"//link_clicks", SELS.ClicksByDay);
          break;
        case "Countries":
          var countriesUrl=$"https://api-ssl.bitly.com/v3/link/countries?limit=1000&link={Web.UrlEncode(i.bitlink)}";
          WriteSingleTable(r,i,countriesUrl,"//countries", SELS.Countries);
          break;
        case "Referrers":
          var encodedBitlink=Web.UrlEncode(i.bitlink);
          var referrersUrl=$"https://api-ssl.bitly.com/v3/link/referrers?limit=1000&link={encodedBitlink}";
          WriteSingleTable(r,i, referrersUrl,"//referrers", SELS.Referrers);
          break;
        case "Expand":
          // Validation has already rejected the None type, so ToUrlParam yields either an encoded
          // shortUrl= or a hash= parameter.
          var bitlinkOrHash=BitlinkOrHash.Parse(i.bitlinkOrHash);
          var expandUrl=$"https://api-ssl.bitly.com/v3/expand?{bitlinkOrHash.ToUrlParam()}";
          // The key hashes the raw input text, so the same text reuses the cached body, while a
          // link and its bare hash are cached separately. Only Expand caches.
          var expandCacheKey=Util.Sha1HashNotSecure(i.bitlinkOrHash);
          WriteSingleTable(r,i,expandUrl,"//expand", SELS.Expand,expandCacheKey, isSingleRowWithStatus: true);
          break;
        case "Info":
          var infoBitlinkOrHash=BitlinkOrHash.Parse(i.bitlinkOrHash);
          var infoUrl=$"https://api-ssl.bitly.com/v3/info?{infoBitlinkOrHash.ToUrlParam()}";
          WriteSingleTable(r,i,infoUrl,"//info", SELS.Info);
          break;
        case "CustomRequest":
          if (i.urlPartAfterRootUrl.StartsWith(ROOT_URL, true, null)) {
            i.urlPartAfterRootUrl=i.urlPartAfterRootUrl.Substring(ROOT_URL.Length, i.urlPartAfterRootUrl.Length-ROOT_URL.Length);
          }
          var url=$"{ROOT_URL}{i.urlPartAfterRootUrl}";
          // No status check is made here; the body is returned whatever status_code it carries.
          var xmlText=_httpAPI.GetWithAccessToken(url, i.access_token, TrackingInfo.Table(r.TableName)).ReadString();
          // A top-level JSON array is wrapped as an object under DATA so the converter always
          // receives an object.
          if (xmlText.Trim().StartsWith("[")) {
            xmlText="{DATA:"+xmlText+"}";
          }
          var xml=DataHelper.ConvertJsonToXml(xmlText);
          r.WriteRAW(xml.OuterXml, RequestPackage.eCommonRawForm.XML);
          break;
        default:
          throw new APIConnectorUnsupportedTableException(this, r.TableName);
      }
    }

    /// <summary>
    /// Probes user/info with the token and always writes exactly one row; request and parsing
    /// failures are caught and reported as a "false" row.
    /// </summary>
    private void WriteAuthCheckTable(RequestPackage r, string access_token) {
      using(var table=new DataTable()) {
        table.Columns.Add("authenticated");
        table.Columns.Add("error_message");
        if (string.IsNullOrEmpty(access_token)) {
          table.Rows.Add("false", "No access_token found.");
          r.WriteSingle(table);
          return;
        }
        try {
          var url="https://api-ssl.bitly.com/v3/user/info";
          var jsonText=_httpAPI.GetWithAccessToken(url, access_token, TrackingInfo.Table(parentName:"CanAuthenticate")).ReadString();
          var doc=DataHelper.ConvertJsonToXml(jsonText);
          // If either node is absent, the null dereference is caught below and its message becomes
          // the error text.
          var statusCode=doc.SelectSingleNode("/DATA/status_code").InnerText;
          var statusText=doc.SelectSingleNode("/DATA/status_txt").InnerText;
          if (WasSuccessful(statusCode, statusText)) {
            table.Rows.Add("true", "NA");
          } else {
            table.Rows.Add("false", string.Format("{0} - {1}",statusCode,statusText));
          }
        } catch(Exception e) {
          table.Rows.Add("false", e.Message);
        }
        r.WriteSingle(table);
      }
    }

    /// <summary>
    /// If the first page has no result_count or already holds every row, it is written with
    /// WriteSingle and the method stops. Otherwise each page is written with Write, progress is
    /// updated, and the next page is requested by offset.
    /// </summary>
    private void WritePagedTable(RequestPackage r, Inputs i, string startUrl, string nodeSelector, System.Collections.Generic.List<Selector> selectors) {
      throwExceptionIfRateLimited(r.TableName);
      //see http://dev.bitly.com/link_responses.html
      int page=0;
      int totalRowsWrittenSoFar=0;
      string url=startUrl;
      // startUrl has no query string, so the first request reads, for example,
      // ".../link_history?limit=100".
      if (i.pageSizeHIDDEN.HasValue) {
        url+=string.Format("?limit={0}",i.pageSizeHIDDEN.Value);
      }
      while (!string.IsNullOrEmpty(url)) {
        page++;
        var json=_httpAPI.GetWithAccessToken(url, i.access_token,TrackingInfo.TableAndPage(r.TableName,page)).ReadString();
        var xml=DataHelper.ConvertJsonToXml(json);
        var statusCode=xml.SelectSingleNode("DATA/status_code").InnerText;
        var statusText=xml.SelectSingleNode("DATA/status_txt").InnerText;
        if (!WasSuccessful(statusCode, statusText)) {
          throw new APIConnectorException(string.Format("{0} - {1} returned from request for table {2}", statusCode, statusText, r.TableName), this);
        }
        // Null when result_count is absent or cannot be parsed.
        var total=xml.SelectSingleNode("DATA/data/result_count").EXT_ParseInnerTextAsInt();
        var nodesFound=xml.SelectNodes(nodeSelector).Cast<XmlNode>();
        if (page==1) {
          // With 250 results and a page size of 100, page 1 returns 100 rows (fewer than 250) and
          // falls through. Offsets 100 and 200 follow, and page 3 returns 50 rows, so 250 rows are
          // written and the loop ends.
          if (!total.HasValue || (nodesFound.Count()>=total.Value)) {
            using(var table=DataHelper.ConvertToDataTable(nodesFound, selectors)) {
              r.WriteSingle(table);
            }
            break;
          }
        }
        using(var table=DataHelper.ConvertToDataTable(nodesFound, selectors)) {
          r.Write(table);
        }
        totalRowsWrittenSoFar+=nodesFound.Count();
        if (total.HasValue) {
          r.Progress.Set(total.Value, totalRowsWrittenSoFar, string.Format("Retrieved {0} of {1}",totalRowsWrittenSoFar, total.Value));
        } else {
          // When the total is unknown, progress shows only the running count.
          r.Progress.Set(0,0,string.Format("Retrieved {0}",totalRowsWrittenSoFar));
        }
        // Rebuilt from startUrl each time so query parameters do not pile up; the offset equals
        // the rows written so far.
        url=string.Format("{0}?offset={1}",startUrl,totalRowsWrittenSoFar);
        if (i.pageSizeHIDDEN.HasValue) {
          url+=string.Format("&limit={0}",i.pageSizeHIDDEN.Value);
        }
        // The loop stops when result_count is missing, when a page returns no rows, when every row
        // has been written, or when cancelled.
        if (!total.HasValue || !nodesFound.Any() || totalRowsWrittenSoFar>=total || r.Progress.Cancelled) {
          url=null;
        }
      }
    }

    private void throwExceptionIfRateLimited(string tableName) {
    }

    /// <summary>
    /// Fetches one response, checks that status_code is "200" and status_txt is "OK", and writes
    /// the nodes matched by nodeSelector as one table. When cacheKey is given, a cached response
    /// body is used if one exists, and a fresh successful body is stored.
    /// </summary>
    private void WriteSingleTable(RequestPackage r, Inputs i, string url, string nodeSelector, System.Collections.Generic.List<Selector> selectors, string cacheKey=null, bool isSingleRowWithStatus=false) {
      throwExceptionIfRateLimited(r.TableName);
      //see http://dev.bitly.com/link_responses.html
      var jsonText="";
      // Set only when the body was fetched fresh. Saving happens after the status check, so a
      // failing response is never stored.
      var saveToCache=false;
      if (!string.IsNullOrEmpty(cacheKey)) {
        // A cache hit skips the HTTP call, but the cached body is still parsed and status-checked.
        jsonText=Cache.GetFromCache(cacheKey);
        if (string.IsNullOrEmpty(jsonText)) {
          jsonText=_httpAPI.GetWithAccessToken(url, i.access_token, TrackingInfo.Table(r.TableName)).ReadString();
          saveToCache=true;
        }
      } else {
        jsonText=_httpAPI.GetWithAccessToken(url, i.access_token, TrackingInfo.Table(r.TableName)).ReadString();
      }
      var doc=DataHelper.ConvertJsonToXml(jsonText);
      var statusCode=doc.SelectSingleNode("DATA/status_code").InnerText;
      var statusText=doc.SelectSingleNode("DATA/status_txt").InnerText;
      if (!WasSuccessful(statusCode, statusText)) {
        throw new APIConnectorException(string.Format("{0} - {1} returned from request for table {2}", statusCode, statusText, r.TableName), this);
      }
      if (saveToCache) {
        Cache.SaveToCache(cacheKey, jsonText);
      }
      var total=doc.SelectSingleNode("DATA/data/result_count").EXT_ParseInnerTextAsInt();
      var nodesFound=doc.SelectNodes(nodeSelector).Cast<XmlNode>();
      using(var table=DataHelper.ConvertToDataTable(nodesFound, selectors)) {
        r.WriteSingle(table);
      }
    }

    /// <summary>
    /// Both values must match exactly, case included.
    /// </summary>
    private bool WasSuccessful(string statusCode, string statusText) {
      return statusCode=="200" && statusText=="OK";
    }

    #endregion //~APIConnector_Interface

    /// <summary>
    /// Sorts input into a full http(s) link, an alphanumeric hash or neither; Value stays null for
    /// neither.
    /// </summary>
    private class BitlinkOrHash {
      internal enum eType { Link, Hash, None }
      internal string Value;
      internal string OriginalValue;
      internal eType Type=eType.None;

      private BitlinkOrHash(string val) {
        OriginalValue=val;
      }
      /// <summary>
      /// Needs an absolute http or https URI, so "bit.ly/abc" without a scheme is not a link; its
      /// dot and slash also fail the hash pattern, leaving it None.
      /// </summary>
      internal static bool IsUrl(string txt) {
        Uri uriResult;
        return Uri.TryCreate(txt, UriKind.Absolute, out uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
      }
      internal static BitlinkOrHash Parse(string bitlinkOrHash) {
        var ret=new BitlinkOrHash(bitlinkOrHash){ Type=eType.None};
        if (IsUrl(bitlinkOrHash)) {
          ret.Type=eType.Link;
          ret.Value=bitlinkOrHash;
        } else {
          // The pattern allows zero characters, so an empty string is classed as Hash; null input
          // reaches IsMatch and throws.
          var onlyLetters=new Regex("^[a-zA-Z0-9]*$");
          if (onlyLetters.IsMatch(bitlinkOrHash)) {
            ret.Type=eType.Hash;
            ret.Value=bitlinkOrHash;
          }
        }
        return ret;
      }
      public string ToUrlParam() {
        switch(this.Type) {
          case eType.Link:
            return $"shortUrl={Web.UrlEncode(this.Value)}";
          case eType.Hash:
            // A hash holds only letters and digits, so it is sent without encoding.
            return $"hash={this.Value}";
          default:
            // Reached only for the None type.
            throw new APIConnectorException(string.Format("{0} cannot be parsed as a URL or Hash",OriginalValue),this,null);
        }
      }
    }

    #region optional_overrides
    /// <summary>
    /// For a column whose selector has the Timestamp type, returns a timestamp expression and a
    /// date built from its first 10 characters, the DD-MM-YYYY part; otherwise returns null. Two
    /// Timestamp selectors with the same name would make SingleOrDefault throw.
    /// </summary>
    public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier) {
      if (SELS.TableToSelector.ContainsKey(tableName)) {
        var matched=SELS.TableToSelector[tableName].SingleOrDefault(x => x.Name==columnName && x.Type==eDataType.Timestamp);
        if (matched!=null) {
          return new string[]{
              GetAdditionalFieldsHelper.Timestamp(columnName, "DD-MM-YYYY hh:mm:ss", qualifier, columnName),
              GetAdditionalFieldsHelper.Date($"left({columnName}, 10)", "DD-MM-YYYY", qualifier, columnName),
          };
        }
      }
      return null;
    }
    public override IRequiredPermissions GetRequiredPermissions() {
      // Depends on _oauth2Implementation, which PopulateTableSet assigns; the distinct OAuth URLs
      // are joined by the API root.
      var ret=new SimpleRequiredPermissionsList(_oauth2Implementation.GetOAuthUrls().Distinct().ToArray());
      ret.AddIfNotPresent("https://api-ssl.bitly.com/v3");
      return ret;
    }


    public override System.Collections.Generic.IEnumerable<UsefulLink> GetAPIChangeLog() {
      return UsefulLink.Single("bitly blog","http://blog.bitly.com/");
    }
    public override System.Collections.Generic.IEnumerable<UsefulLink> GetAPITermsOfUse() {
      return UsefulLink.Single("Terms Of Service", "https://bitly.com/pages/terms-of-service");
    }
    public override System.Collections.Generic.IEnumerable<UsefulLink> GetAPIDocs() {
      return UsefulLink.Single("bitly API docs", "http://dev.bitly.com/api.html");
    }
    public override System.Collections.Generic.IEnumerable<UsefulLink> GetAPIStatusPage() {
      return UsefulLink.Single("bitly status", "http://status.bit.ly/");
    }
    /// <summary>
    /// Defers to the base; the result is also used in the CanAuthenticate notes.
    /// </summary>
    public override string GetRevokeAccessURL() {
      return base.GetRevokeAccessURL();
    }
    public override string GetRSSFeedForAPI() {
      // Null is returned, as no feed is given.
      return null;
    }
    #endregion //~optional_overrides

    public override ePriceBand GetPriceBand() {
      // Fixed band, whatever tables are used.
      return ePriceBand.Band5;
    }
  }
}
