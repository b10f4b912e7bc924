/*
 * Exposes the GitHub REST API as a set of named tables that are read with an OAuth2 access token.
 * PopulateTableSet must run first. It reads the client credentials, builds the OAuth2 and HTTP
 * helpers and the call throttler, and declares every table with its parameters. onRequestTable
 * then copies the current parameter values into an Inputs snapshot and builds an endpoint URL for
 * the requested table. It passes that URL to WriteLoopedTable for paged lists or to
 * WriteSingleTable for tables answered in one response. Both writers wait on the shared throttler
 * before each call and convert the JSON reply to XML, whose nodes the selectors map into DataTable
 * rows.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using APIConnectorInterfaces.Helpers;

namespace GitHubConnector
{
    /// <summary>
    /// The fields below are assigned in PopulateTableSet and read by every later request, so
    /// PopulateTableSet has to run before onRequestTable.
    /// </summary>
    public class GitHubConnector : APIConnectorBase
    {

        /// <summary>
        /// Every endpoint URL built in onRequestTable starts with this base, and the connection
        /// test sends a GET to it unchanged.
        /// </summary>
        private static readonly string API_URL = "https://api.github.com";
        /// <summary>
        /// The OAuth2 implementation that backs the token parameter and supplies the URLs listed by
        /// GetRequiredPermissions.
        /// </summary>
        private IOAuth2Implementation _oauth2;
        /// <summary>
        /// Sends the first page of each list and every single-response request, with the access
        /// token attached.
        /// </summary>
        private IOAuth2APIHelper _httpAPI;
        /// <summary>
        /// The token parameter that every table requires; onRequestTable reads its access_token
        /// into the Inputs snapshot.
        /// </summary>
        private ParameterOAuth2Token _pOauthToken;

        private ParameterSimple pRepoName;
        private ParameterSimple pCommitSha;
        private ParameterSimple pBranchSha;
        private ParameterSimple pSinceDate;
        private ParameterSimple pIssuesSinceDate;
        private ParameterSimple pOrganizationName;
        private ParameterSimple pState;

        /// <summary>
        /// Shared by both writers, which call Wait before each request so that all calls from this
        /// connector go through one pacing point.
        /// </summary>
        private ICallThrottler _callThrottler;

        public override string APIVersion { get { return "v3"; } }

        /// <summary>
        /// GetAdditionalFields matches column names against this list exactly and case-sensitively,
        /// so a column is only split into timestamp, date and time fields if its name appears here
        /// verbatim.
        /// </summary>
        private static readonly IList<string> DATE_COLS = new List<string>()
        {
            "DateTime",
            "Created",
            "Updated",
            "Pushed",
            "Closed",
            "Reset_Time"
        };

        protected override void PopulateTableSet(TableSet ts)
        {
            //Create a call throttler
            _callThrottler = ConnectorAndUserScopedInMemoryStore.Get<CallThrottler>(() => new CallThrottler(750));


            var clientId = "";
            var clientSecret = "";
            // Credentials come from the external XML config when one is present; otherwise the
            // encrypted values built into the code are decrypted.
            var config = HostServices.Environment.ExternalConfig;
            if (config != null)
            {
                // The null-conditional reads mean a missing ClientID or ClientSecret element
                // leaves that value null instead of throwing.
                clientId = config["ClientID"]?.InnerText;
                clientSecret = config["ClientSecret"]?.InnerText;
            }
            else
            {
                clientId = HostServices.Encryptor.Decrypt("<ENCRYPTED_CLIENT_ID>");
                clientSecret = HostServices.Encryptor.Decrypt("<ENCRYPTED_CLIENT_SECRET>");
            }


            // The API call tracker is passed in so that the code-to-token exchange and the user
            // lookup inside GitHubOAuth2 are counted.
            _oauth2 = new GitHubOAuth2(HostServices.APICallTracker, clientId, clientSecret);
            _pOauthToken = new ParameterOAuth2Token(_oauth2);

            _httpAPI = HostServices.GetOAuth2APIHelperNoRefreshToken();
            // From here on, RequestWithAccessToken sends the token as an access_token query-string
            // parameter rather than in a header.
            _httpAPI.SetAccessTokenMode(eOAuth2AccessTokenPlacement.QueryStringParameter, "access_token");


            // The method group is passed rather than a strategy instance, so the helper obtains
            // its strategy by calling getGitHubRetryStrategy.
            _httpAPI.UnderlyingHttpHelper.SetRetryStrategy(getGitHubRetryStrategy);


            pRepoName = new ParameterSimple("repoName")
            {
                Label = "Repository",
                Notes = "Name of the repo",
                ParameterMode = eInputParameterMode.SINGLE,
                Type = eInputParameterType.REQUIRED_TEXT
            };
            // Only Commits uses this parameter, and only as an optional one; when it is empty,
            // onRequestTable adds no sha query parameter to the URL.
            pBranchSha = new ParameterSimple("branchSha")
            {
                Label = "Branch SHA",
                Notes = "Insert branch SHA. If left empty the repository's default branch is used.",
                ParameterMode = eInputParameterMode.SINGLE,
                Type = eInputParameterType.REQUIRED_TEXT
            };
            pCommitSha = new ParameterSimple("commitSha")
            {
                Label = "Commit SHA",
                Notes = "Insert commit SHA",
                ParameterMode = eInputParameterMode.SINGLE,
                Type = eInputParameterType.REQUIRED_TEXT
            };
            pState = new ParameterSimple("state")
            {
                Label = "Issue state",
                Notes = "Indicates the state of the issues to return. Can be either open, closed, or all. Default: all",
                ParameterMode = eInputParameterMode.SINGLE,
                Type = eInputParameterType.REQUIRED_TEXT,
                UiType = eParameterExUIType.DROPDOWN
            };
            // The dropdown is limited to these three values. Combined with the default and the
            // validation below, the Issues URL always receives one of open, closed or all.
            pState.SetPossibleValues("open", "closed", "all");
            pState.DefaultValue = "all";
            pState.SetValidateAgainstPossibleVals();
            // Commits and Issues use two separate date parameters, so each table has its own notes
            // and its own current value.
            pSinceDate = new ParameterSimple("sinceDate")
            {
                Label = "Since Date",
                Notes = "Only commits after this date will be returned.",
                ParameterMode = eInputParameterMode.SINGLE,
                Type = eInputParameterType.OPTIONAL_DATETIME
            };
            pIssuesSinceDate = new ParameterSimple("issuesSinceDate")
            {
                Label = "Since Date",
                Notes = "Only issues updated at or after this time are returned",
                ParameterMode = eInputParameterMode.SINGLE,
                Type = eInputParameterType.OPTIONAL_DATETIME
            };
            pOrganizationName = new ParameterSimple("organizationName")
            {
                Label = "Organization Name",
                Notes = "Insert organization name",
                ParameterMode = eInputParameterMode.SINGLE,
                Type = eInputParameterType.REQUIRED_TEXT
            };

            // The connection-check table reports success when its authenticated column holds
            // "true", and it takes the failure text from error_message.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .AsRequired(_pOauthToken)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));
            ts.AddTableDefinition("OrganisationRepositories")
                .AsRequired(_pOauthToken, pOrganizationName)
                .SetNotes("Lists all repositories for a specified organisation.");
            ts.AddTableDefinition("UserRepositories")
                .AsRequired(_pOauthToken)
                .SetNotes("Lists all public and private repositories for the authenticated user.");
            ts.AddTableDefinition("Branches")
                .AsRequired(_pOauthToken, pRepoName)
                .SetNotes("Lists all branches for a specified repository.");
            ts.AddTableDefinition("Commits")
                .AsRequired(_pOauthToken, pRepoName)
                .AsOptional(pBranchSha, pSinceDate)
                .SetNotes("Lists all commits for a repository. You can also specify all commits for a certain branch through the branch SHA.");
            ts.AddTableDefinition("Issues")
                .AsRequired(_pOauthToken, pRepoName)
                .AsOptional(pState, pIssuesSinceDate)
                .SetNotes("List issues for a repository.");
            ts.AddTableDefinition("SingleCommitStats")
                .AsRequired(_pOauthToken, pRepoName, pCommitSha)
                .SetNotes("Shows the change stats for a single commit.");
            ts.AddTableDefinition("FileChanges")
                .AsRequired(_pOauthToken, pRepoName, pCommitSha)
                .SetNotes("Lists which files were changed during a single commit.");
            ts.AddTableDefinition("RateLimit")
                .AsRequired(_pOauthToken)
                .SetNotes("Shows your current API rate limit status.");

            // Asynchronous requests are switched off for every table and linked table in the set.
            foreach (var table in tableSet.TablesAndLinkedTables)
            {
                table.SupportAsyncRequests = false;
            }
        }

        /// <summary>
        /// Dispatches on the table name. A name that matches no case falls through the switch and
        /// writes nothing.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {

            Inputs inputs = new Inputs();
            // The parameter values are copied inside the thread-safe validation callback. The
            // Inputs object therefore holds this request's values even though the parameter
            // objects are shared fields.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                inputs.access_token = _pOauthToken.access_token;
                inputs.repoName = pRepoName.CurrentValue;
                inputs.commitSha = pCommitSha.CurrentValue;
                inputs.branchSha = pBranchSha.CurrentValue;
                inputs.sinceDate = pSinceDate.CurrentValueAsDate();
                inputs.issuesSinceDate = pIssuesSinceDate.CurrentValueAsDate();
                inputs.organizationName = pOrganizationName.CurrentValue;
                inputs.state = pState.CurrentValue;
            });
            // A missing token is only an error for tables that declare the token parameter. For
            // those tables the user sees a balloon, and every one of them except CanAuthenticate
            // then throws.
            if (string.IsNullOrEmpty(inputs.access_token) && tableSet.ContainsTableAndParameter(r.TableName, _pOauthToken))
            {
                HostServices.AttemptToShowUserBalloon(Name + " not authenticated.");
                // CanAuthenticate is allowed through here so that it can report the missing token
                // as a "false" row instead of failing.
                if (!"CanAuthenticate".EXT_AreSameLetters(r.TableName))
                {
                    throw new APIConnectorException("No refresh_token found for " + Name, this);
                }
            }

            #region Switch

            switch (r.TableName)
            {
                case "CanAuthenticate":
                    // A single-row result: either "true" with "NA", or "false" with the reason.
                    var table = DataHelper.CreateEmptyDataTable(new[] { "authenticated", "error_message" });
                    try
                    {
                        // Check to see if a refresh token is entered before doing anything
                        if (string.IsNullOrEmpty(inputs.access_token))
                        {
                            table.Rows.Add("false", "No access token found.");
                        }
                        else
                        {
                            // Do a test request here
                            _httpAPI.RequestWithAccessToken(eHTTPMethod.GET, API_URL, inputs.access_token, TrackingInfo.Table(r.TableName));
                            // Reaching this line means the test GET against the API root returned
                            // without throwing, which counts as authenticated.
                            table.Rows.Add("true", "NA");
                        }
                        r.TableWriter.WriteTable(table);
                    }
                    catch (Exception ex)
                    {
                        // Any failure, including a rejected token, is reported as a "false" row
                        // that carries the exception message, instead of being rethrown.
                        table.Rows.Add("false", ex.Message);
                        r.TableWriter.WriteTable(table);
                    }
                    break;
                case "OrganisationRepositories":
                    // Lists are requested 100 items per page, and WriteLoopedTable follows the
                    // link header for any pages after the first.
                    var organisationUrl = $"{API_URL}/orgs/{inputs.organizationName}/repos?per_page=100";
                    WriteLoopedTable(eHTTPMethod.GET, organisationUrl, inputs, r, "//DATA/DATA", SELS.Repository);
                    break;
                case "UserRepositories":
                    var userUrl = $"{API_URL}/user/repos?per_page=100";
                    WriteLoopedTable(eHTTPMethod.GET, userUrl, inputs, r, "//DATA/DATA", SELS.Repository);
                    break;
                case "Branches":
                    // branch/:repo_name/branches
                    var branchUrl = $"{API_URL}/repos/{inputs.repoName}/branches?per_page=100";
                    WriteLoopedTable(eHTTPMethod.GET, branchUrl, inputs, r, "//DATA/DATA", SELS.Branch);
                    break;
                case "Commits":
                    var commitsSinceDate = "";
                    var branchShaUrl = "";
                    // The optional filters are added as query parameters only when they have a
                    // value. For example, branchSha "abc" with no date gives
                    // ".../commits?per_page=100&sha=abc".
                    if (!string.IsNullOrEmpty(inputs.branchSha))
                    {
                        branchShaUrl = $"&sha={inputs.branchSha}";
                    }

                    // The date is formatted as RFC 3339 because that is the form the since query
                    // parameter takes.
                    if (inputs.sinceDate.HasValue)
                    {
                        commitsSinceDate = $"&since={ConnectorHelpers.ToRFC3339DateTime(inputs.sinceDate)}";
                    }

                    // grab all commits for the repo
                    var commitURL = $"{API_URL}/repos/{inputs.repoName}/commits?per_page=100{branchShaUrl}{commitsSinceDate}";
                    // Each commit object in the top-level JSON array becomes one row.
                    WriteLoopedTable(eHTTPMethod.GET, commitURL, inputs, r, "//DATA/DATA", SELS.Commits);
                    break;
                case "Issues":
                    var issuesSinceDate = "";
                    if (inputs.issuesSinceDate.HasValue)
                    {
                        issuesSinceDate = $"&since={ConnectorHelpers.ToRFC3339DateTime(inputs.issuesSinceDate)}";
                    }

                    // The state is lowercased before it goes into the URL. For example, "Closed"
                    // becomes "state=closed", followed by "&per_page=100" and the since parameter
                    // when one is set.
                    var issuesURL = $"{API_URL}/repos/{inputs.repoName}/issues?state={inputs.state.ToLower()}&per_page=100{issuesSinceDate}";
                    WriteLoopedTable(eHTTPMethod.GET, issuesURL, inputs, r, "//DATA/DATA", SELS.Issues);
                    break;
                case "SingleCommitStats":
                    // SingleCommitStats and FileChanges call the same commit endpoint. Only the
                    // node selector differs: the whole commit here, and each element of its files
                    // array for FileChanges.
                    var statsURL = $"{API_URL}/repos/{inputs.repoName}/commits/{inputs.commitSha}?per_page=100";
                    WriteSingleTable(statsURL, inputs, r, "//DATA/DATA", SELS.Stats);
                    break;
                case "FileChanges":
                    var fileURL = $"{API_URL}/repos/{inputs.repoName}/commits/{inputs.commitSha}?per_page=100";
                    WriteSingleTable(fileURL, inputs, r, "//DATA/DATA/files", SELS.FileChanges);
                    break;
                case "RateLimit":
                    var rateLimitURL = $"{API_URL}/rate_limit?";
                    WriteSingleTable(rateLimitURL, inputs, r, "//DATA/DATA", SELS.RateLimit);
                    break;
            }
            #endregion
        }

        /// <summary>
        /// Returns the URL of the rel="next" entry in a Link header, or null when there is no
        /// header or no next entry. For example, "&lt;U2&gt;; rel=\"next\", &lt;U5&gt;;
        /// rel=\"last\"" splits at the comma into two entries, the first is picked, its part before
        /// ';' is trimmed, and the angle brackets are removed to give "U2".
        /// </summary>
        public static string GetNextPagingLinkFromHeader(string linkHeader)
        {
            if (linkHeader == null)
            {
                return null;
            }
            // SingleOrDefault throws if more than one comma-separated entry contains rel="next".
            var link = linkHeader.Split(',').SingleOrDefault(s => s.Contains("rel=\"next\""));
            if (link == null)
            {
                return null;
            }
            var nextLink = link.Split(';')[0].Trim().TrimEnd('>').TrimStart('<');
            return nextLink;
        }

        /// <summary>
        /// Retry strategy, only retry if not 404 or 401
        /// </summary>
        /// <returns></returns>
        private IRetryWebRequestStrategy getGitHubRetryStrategy()
        {
            // The predicate decides whether a failed request is retried. It refuses for 401 and
            // 404, and allows a retry for any other status, including a missing one.
            return new WaitRetryStrategy(new int[] { 500 }, (wed) =>
            {
                if (wed.StatusCode == 401 && wed.StatusCode != null)
                {
                    return false;
                }
                if (wed.StatusCode == 404 && wed.StatusCode != null)
                {
                    return false;
                }
                return true;
            });
        }
        /// <summary>
        /// A per-request snapshot of the parameter values, filled in onRequestTable so that the
        /// writers never read the shared parameter objects.
        /// </summary>
        class Inputs
        {
            public DateTime? sinceDate;
            public DateTime? issuesSinceDate;
            public string access_token;
            public string repoName;
            public string organizationName;
            public string commitSha;
            public string branchSha;
            public string state;
        }
        /// <summary>
        /// Writes every page of a list endpoint as it arrives. The first page goes through _httpAPI
        /// with the access token; later pages use the URL taken from each response's link header.
        /// </summary>
        private void WriteLoopedTable(eHTTPMethod method, string url, Inputs i, RequestPackage r, string nodeSelector, IList<Selector> sels)
        {
            var page = 1;
            var totalResults = 0;

            //Wait until we're allowed to make a call (ensure that only 5000 calls an hour)
            _callThrottler.Wait();

            // Page numbering starts at 1 for the tracking info, and the same counter later labels
            // the progress message.
            var pr = _httpAPI.RequestWithAccessToken(eHTTPMethod.GET, url, i.access_token, TrackingInfo.TableAndPage(r.TableName, page));
            var responseString = pr.ReadString();

            //Build a retry strategy.
            IHttpHelper retryHelper = HostServices.GetHttpHelper();
            // The follow-up pages use a separate HTTP helper with the same GitHub retry rule. They
            // are requested through MakeRequest with the link URL exactly as given.
            retryHelper.SetRetryStrategy(getGitHubRetryStrategy);

            //Loop while there's a link
            while (!string.IsNullOrEmpty(url))
            {
                // Wrapping the reply under a DATA key gives the XML one root, and the //DATA/DATA
                // selectors then pick its items, whether the reply is an array or an object.
                var doc = DataHelper.ConvertJsonToXml("{DATA:" + responseString + "}");
                var nodes = doc.SelectNodes(nodeSelector);
                if (nodes != null)
                {
                    totalResults += nodes.Count;

                    // The total is cumulative and the page number is incremented after it is
                    // shown. Pages of 100, 100 and 37 items show page (1) with 100, page (2) with
                    // 200, then page (3) with 237.
                    r.Progress.Set(0, totalResults, $"Retrieving page ({page++}) of results ({totalResults})");
                }
                // When the user cancels, the loop stops before the current page is written, so
                // rows already written stay but this page is dropped.
                if (r.Progress.Cancelled)
                {
                    break;
                }
                using (var t = DataHelper.ConvertToDataTable(nodes, sels))
                {
                    r.Write(t);
                }
                // An empty page ends the loop even if the header still offers a next link.
                if (nodes.Count == 0)
                {
                    break;
                }
                // The next URL comes from the response just processed, so each page leads to the
                // one after it; a null result ends the loop.
                url = GetNextPagingLinkFromHeader(pr.ResponseHeader("link"));
                if (string.IsNullOrEmpty(url))
                {
                    break;
                }
                //Wait until we're allowed to make a call (ensure that only 5000 calls an hour)
                _callThrottler.Wait();
                // Each follow-up request waits on the throttler first, just as the first request
                // did.
                pr = retryHelper.MakeRequest(eHTTPMethod.GET, url);
                responseString = pr.ReadString();
            }

        }

        /// <summary>
        /// Makes one throttled, authenticated GET and writes the selected nodes as a single result
        /// through WriteSingle, with no paging.
        /// </summary>
        private void WriteSingleTable(string url, Inputs i, RequestPackage r, string nodeSelector, IList<Selector> sels)
        {
            //Wait until we're allowed to make a call (ensure that only 5000 calls an hour)
            _callThrottler.Wait();

            var pr = _httpAPI.RequestWithAccessToken(eHTTPMethod.GET, url, i.access_token, TrackingInfo.Table(r.TableName));
            var responseString = pr.ReadString();

            // The same DATA wrapping as in WriteLoopedTable, so //DATA/DATA addresses the
            // top-level object.
            XmlNodeList nodes = DataHelper.ConvertJsonToXml("{DATA:" + responseString + "}").SelectNodes(nodeSelector);

            using (DataTable t = DataHelper.ConvertToDataTable(nodes, sels))
            {
                r.WriteSingle(t);
            }
        }

        /// <summary>
        /// For date columns, returns three derived field expressions: a timestamp, a date and a
        /// time. The first 10 characters give YYYY-MM-DD and the 8 characters from position 12 give
        /// hh:mm:ss, which skips the separator at position 11. Any other column returns null,
        /// meaning it gets no extra fields.
        /// </summary>
        public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
        {
            if (DATE_COLS.Contains(columnName))
            {
                return new[]
                    {
                        GetAdditionalFieldsHelper.Timestamp($"left({columnName}, 10) & ' ' & mid({columnName}, 12, 8)",
                            "YYYY-MM-DD hh:mm:ss", qualifier, columnName),
                        GetAdditionalFieldsHelper.Date($"left({columnName}, 10)", "YYYY-MM-DD", qualifier, columnName),
                        GetAdditionalFieldsHelper.Time($"mid({columnName}, 12, 8)", "hh:mm:ss", qualifier, columnName)
                    };
            }

            return null;
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.D;
        }

        public override string Name => "Garvovex GitHub Connector";

        public override IRequiredPermissions GetRequiredPermissions()
        {
            // The OAuth URLs are deduplicated and then joined by the OAuth documentation page,
            // which AddIfNotPresent adds only if it is not already in the list.
            return new SimpleRequiredPermissionsList(_oauth2.GetOAuthUrls().Distinct().ToArray())
                .AddIfNotPresent(
                    new[]
                    {
                        "https://developer.github.com/v3/oauth/",
                    });
        }
        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("API Docs", "https://developer.github.com/v3");
        }
        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return UsefulLink.Single("API Status", "https://status.github.com/");
        }
        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return UsefulLink.Single("GitHub API Terms of Service", "https://help.github.com/articles/github-terms-of-service/");
        }
        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return UsefulLink.Single("Changelog", "https://developer.github.com/changes/");
        }
    }
}
