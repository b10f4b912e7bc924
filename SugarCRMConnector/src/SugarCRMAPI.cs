/*
 * Wraps the SugarCRM REST v10 API. It signs in with a password grant, caches the access token and
 * sends GET requests that carry the token in an OAuth-Token header. The constructor hooks the HTTP
 * helper's ConfigureRequest event, and MakeRequest passes the token as the request state so that
 * handler can add the header. Each request first gets a token through AuthIfNecessary, which
 * reuses a cached token until its expiry; on a 401 it signs in once more and retries. ListModule
 * pages through records using next_offset, drops records with repeated ids and hands each page to
 * a callback. SetCreds must be called before any request, because both the token cache key and the
 * sign-in body use the credentials.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace SugarCRMConnector
{
    //used for serializing JSON to POCOs 
    // ReSharper disable InconsistentNaming        
    public class SugarCRMAuthResp
    {
        public string access_token;
        public int expires_in;
        public string token_type;
        public string scope;
        public string refresh_token;
        public int refresh_expires_in;
        public string download_token;
        /// <summary>
        /// Set when the object is constructed during deserialization, so expiry is measured from
        /// when the token response was parsed, not from when it was requested.
        /// </summary>
        public readonly DateTime AuthenticatedAt;
        public SugarCRMAuthResp()
        {
            AuthenticatedAt = DateTime.Now;
        }
        public DateTime Expires
        {
            // Expiry is 60 seconds earlier than the server's lifetime so the token is renewed
            // before the server rejects it. For example, expires_in 3600 gives AuthenticatedAt
            // plus 59 minutes. If expires_in is absent (0), the token already counts as expired.
            get { return AuthenticatedAt.AddSeconds(expires_in - 60); }
        }
    }
    // ReSharper restore InconsistentNaming        

    /// <summary>
    /// Reference to API: http://support.sugarcrm.com/02_Documentation/04_Sugar_Developer/Sugar_Developer_Guide_7.5/70_API/Web_Services/20_Examples/v10/03_Authentication_using_OAuth2/
    /// </summary>
    internal class SugarCRMAPI : ISugarCRMAPI
    {
        private readonly IHttpHelper _httpHelper;
        private readonly IAPIUsageTracker _tracker;
        private readonly string _baseUrl;
        private readonly string _apiUrl;
        private readonly IOAuth2AccessTokenCachingService _tokenCacher;
        private readonly IDataHelper _dataHelper;
        internal readonly ILogger Logger;
        private string _userName;
        private string _pwd;

        #region Public Members

        public SugarCRMAPI(IDataHelper dataHelper, IHttpHelper httpHelper, IAPIUsageTracker tracker, ILogger logger, string baseUrl, IOAuth2AccessTokenCachingService tokenCacher)
        {
            _dataHelper = dataHelper;
            _httpHelper = httpHelper;
            _tracker = tracker;
            _tokenCacher = tokenCacher;
            Logger = logger;

            // Only requests whose state is non-null get the JSON content type and the OAuth-Token
            // header; requests with no state are left as the helper built them.
            httpHelper.ConfigureRequest += (_, req) =>
            {
                if (req.State == null) return;
                req.WebRequest.ContentType = "application/json";
                req.WebRequest.Headers["OAuth-Token"] = req.State.ToString();
            };

            if (!baseUrl.EndsWith("/")) baseUrl += "/";

            _baseUrl = baseUrl;
            _apiUrl = $"{baseUrl}rest/v10";
        }

        public void SetCreds(string userName, string pwd)
        {
            _userName = userName;
            _pwd = pwd;
        }

        /// <summary>
        /// The callback f gets each page of unique records and returns true to stop paging. maxNum
        /// caps the number of unique records handed over, and null means no cap.
        /// </summary>
        public void ListModule(string name, Func<List<XmlNode>, bool> f, string orderBy, int? maxNum, string tableName = "")
        {
            // The name may already carry a query string, e.g. "Contacts?fields=name" becomes
            // "Contacts?fields=name&offset={0}".
            var delim = name.Contains("?") ? "&" : "?";
            var url = name + delim + "offset={0}";
            var defaultPageSize = 100; //NOTE!!! For this API this is actually the MAX size. Not sure why they require it

            var total = maxNum ?? int.MaxValue; //the total we'll try to retrieve (may be temporarily more)
            // A small limit shrinks the page itself: maxNum 25 requests max_num=25. maxNum 250
            // keeps pages of 100, and the cut is made by the unique count below.
            if (maxNum.HasValue && maxNum < 100) defaultPageSize = maxNum.Value; //buut dont return extra

            url += $"&max_num={defaultPageSize}";
            if (!string.IsNullOrEmpty(orderBy)) url += "&order_by=" + Web.UrlEncode(orderBy);

            var offset = 0;
            var page = 1;

            // Spans every page, so an id already returned on an earlier page is dropped on later
            // ones too.
            var dedup = new DuplicateXmlNodeTracker("id");

            while (true)
            {
                try
                {
                    var thisUrl = string.Format(url, offset);
                    var s = MakeRequest(thisUrl, TrackingInfo.TableAndPage(tableName, page)).ReadString();
                    var x = _dataHelper.ConvertJsonToXml(s);
                    if (f != null)
                    {
                        var nodes = new List<XmlNode>();

                        foreach (XmlNode n in x.SelectNodes("DATA/records"))
                        {
                            // A record for which Track returns true is skipped and not passed to
                            // the callback.
                            if (dedup.Track(n)) continue;
                            nodes.Add(n);
                            // Stops mid-page once the limit is reached, so the last page handed
                            // over may be shorter than the server's page.
                            if (dedup.UniqueCount >= total) break;
                        }

                        // The callback runs even when every record on the page was a duplicate, in
                        // which case it receives an empty list.
                        if (f(nodes)) break;
                    }

                    //prepare to continue to next page
                    var tmp = x.SelectSingleNode("DATA/next_offset").EXT_ParseInnerTextAsInt();
                    // Paging continues only if next_offset is present, differs from the current
                    // offset (so a server repeating an offset cannot loop forever), is not
                    // negative, and the limit is not yet reached.
                    if (tmp.HasValue && offset != tmp.Value && tmp.Value > -1 && dedup.UniqueCount < total)
                    {
                        offset = tmp.Value;
                    }
                    else break;
                }
                catch (Exception ex)
                {
                    // Logs which page and table failed, then rethrows the original exception to
                    // the caller.
                    Logger.Error(this, ex, $"There was an error processing page {page} of {tableName} ({ex.Message}).");
                    throw;
                }

                page++;
            }

            if (dedup.DuplicateCount > 0) Logger.Warn(this, $"{dedup.DuplicateCount} duplicates found in {name} - these should have been removed in the results set.");
        }

        public string Ping()
        {
            var url = "/ping";
            return MakeRequest(url, TrackingInfo.Operation(url)).ReadString();
        }


        /// <summary>
        /// The method argument is a path relative to rest/v10; a leading slash is added if it is
        /// missing. Each attempt is recorded separately with the usage tracker.
        /// </summary>
        public IHttpHelperBasicResponse MakeRequest(string method, TrackingInfo trackingInfo)
        {
            try
            {
                var authToken = AuthIfNecessary();
                if (!method.StartsWith("/")) method = $"/{method}";
                var start = DateTime.Now;
                // Passing the token as state is what makes the ConfigureRequest handler attach the
                // OAuth-Token header.
                var result = _httpHelper.MakeRequest(eHTTPMethod.GET, _apiUrl + method, state: authToken);
                _tracker.TrackAPICall(start, trackingInfo.AddAttempt("Attempt 1"));
                return result;
            }
            catch (Exception ex)
            {
                var webEx = WebExceptionDetails.FindAndParseWebException(ex);
                // Only a 401 leads to a retry. The retry calls Auth directly and skips the cache,
                // since the cached token was just refused. A failure on the second attempt
                // propagates, and any other error is rethrown unchanged.
                if (webEx != null && webEx.HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    Logger.Warn(this, ex, $"Error on first attempt to request {method}, will attempt to raauthenticate and retry.");
                    var authToken = Auth();
                    var start = DateTime.Now;
                    var result = _httpHelper.MakeRequest(eHTTPMethod.GET, _apiUrl + method, state: authToken);
                    _tracker.TrackAPICall(start, trackingInfo.AddAttempt("Attempt 2"));
                    return result;
                }

                throw;
            }
        }

        public DataTable ExportCSV(string moduleName)
        {
            var url = $"{moduleName}/export";
            MakeRequest(url, TrackingInfo.Operation(url));
            return null;
        }

        #endregion

        #region Private Members

        private string getTokenCacheKey()
        {
            // The key includes user, a hash of the password and base URL so tokens are never shared
            // across accounts or servers, and a changed password forces a new sign-in.
            return $"{_userName}_{Security.Hash($"{_userName}\n{_baseUrl}\n{_pwd}")}_{_baseUrl}";
        }

        /// <summary>
        /// Returns a usable token. forceAuth true always signs in again; otherwise a missing or
        /// expired cache entry triggers a sign-in, and a live one is returned as is.
        /// </summary>
        public string AuthIfNecessary(bool forceAuth = false)
        {
            if (forceAuth) return Auth();

            var cached = _tokenCacher.Get(getTokenCacheKey());
            if (cached == null)
            {
                return Auth();
            }

            // A cache entry without an expiry is treated as an error rather than silently
            // replaced.
            if (cached.Expires == null) throw new DalnebexException("Cached token for SugarCRM had null expiry."); //this really shouldn't happen at runtime
            if (DateTime.Now > cached.Expires.Value)
            {
                return Auth();
            }

            //we're still ok
            return cached.AccessToken;
        }

        /// <summary>
        /// Builds the password-grant JSON by hand and posts it to the token endpoint. It caches the
        /// token under the same key AuthIfNecessary reads, then returns it.
        /// </summary>
        public string Auth()
        {
            var req =
                "{\"grant_type\" : \"password\"," +
                $"\"username\" : \"{EscapeJson(_userName)}\"," +
                $"\"password\" : \"{EscapeJson(_pwd)}\"," +
                "\"client_id\" : \"sugar\",\"client_secret\" : \"\",\"platform\": \"base\"}";

            try
            {
                var start = DateTime.Now;
                var rawResponse = _httpHelper.Post(_baseUrl + "rest/v10/oauth2/token", req);
                _tracker.TrackAPICall(start, TrackingInfo.Operation("Authenticate"));

                // Expires on the result is derived from AuthenticatedAt, which is set while
                // FromJson constructs the object.
                var dataObj = rawResponse.FromJson<SugarCRMAuthResp>();

                _tokenCacher.Save(getTokenCacheKey(), new CachedOAuth2AccessToken
                {
                    AccessToken = dataObj.access_token,
                    Expires = dataObj.Expires,
                    Notes = $"Created {DateTime.Now.EXT_ToStringInvariant()}"
                });

                Logger.Trace(this, $"Authenticated at {dataObj.AuthenticatedAt.EXT_ToStringInvariant()}, Expires {dataObj.Expires}s");

                return dataObj.access_token;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Escapes only backslash and double quote. Backslashes go first so the ones added before
        /// quotes are not doubled: a"b\ becomes a\"b\\.
        /// </summary>
        private static string EscapeJson(string value)
        {
            if (value == null) return null;
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        #endregion
    }
}
