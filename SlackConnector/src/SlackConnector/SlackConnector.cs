/*
 * Exposes the Slack Web API as named tables for the host connector framework. PopulateTableSet
 * builds the OAuth2 client, the HTTP helper and the input parameters, then registers each table
 * with its required and optional parameters. The fields it sets are later read by onRequestTable.
 * That method copies the current parameter values into an Inputs object and routes on the table
 * name: to an inline auth check, to runNonPagedRequest for list endpoints, or to runPagedTable for
 * message histories. Both request paths convert the JSON reply to XML, reject replies whose ok
 * flag is false, and map XML nodes to DataTable rows through selector lists.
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
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Selector = APIConnectorInterfaces.Tables_and_Data.Sels.Selector;
using APIConnectorInterfaces.Helpers;

namespace SlackConnector
{
    public class SlackConnector : APIConnectorBase
    {
        /// <summary>
        /// Built in PopulateTableSet from the client id and secret. It backs the token parameter
        /// and supplies the URLs reported by GetRequiredPermissions.
        /// </summary>
        private IOAuth2Implementation _oauth2;
        /// <summary>
        /// Every request goes through this helper. PopulateTableSet attaches the Slack retry
        /// strategy and token placement to it, so it must run before any table request.
        /// </summary>
        private IOAuth2APIHelper _httpAPI;

        private ParameterOAuth2Token _pOauthToken;
        private ParameterSimple pChannelId;
        private ParameterSimple pCount;
        private ParameterSimple pSinceDate;
        private ParameterSimple pGroupId;
        private ParameterSimple pDMId;

        /// <summary>
        /// Delay, in milliseconds, handed to the call throttlers. runPagedTable also reuses this
        /// value (1000) as its default page size.
        /// </summary>
        private const int MS_BETWEEN_USER_REQUESTS = 1000;

        /// <summary>
        /// Reads OAuth client credentials from the ExternalConfig elements ClientID and
        /// ClientSecret when that config exists. If either element is absent, the ?. operator
        /// leaves that value null. Without external config, it decrypts built-in values instead.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            string secret = "";
            string clientId = "";

            XmlElement ext = HostServices.Environment.ExternalConfig;
            if (ext != null)
            {
                clientId = ext["ClientID"]?.InnerText;
                secret = ext["ClientSecret"]?.InnerText;
            }
            else
            {
                clientId = HostServices.Encryptor.Decrypt("ENCRYPTED_CLIENT_ID_PLACEHOLDER");
                secret = HostServices.Encryptor.Decrypt("ENCRYPTED_CLIENT_SECRET_PLACEHOLDER");
            }

            _oauth2 = new SlackOAuth2(HostServices.APICallTracker, clientId, secret);

            _pOauthToken = new ParameterOAuth2Token(_oauth2);

            _httpAPI = HostServices.GetOAuth2APIHelperNoRefreshToken();
            _httpAPI.UnderlyingHttpHelper.SetRetryStrategy(GetSlackRetryStrategy);
            // Sends the access token as a URL query argument named "token" rather than in a
            // header.
            _httpAPI.SetAccessTokenMode(eOAuth2AccessTokenPlacement.URL_ARG, "token");

            pChannelId = new ParameterSimple("channelId")
            {
                Label = "Channel ID",
                Notes = "Id of the Channel.",
                ParameterMode = eInputParameterMode.MANDATORY,
                Type = eInputParameterType.STRING
            };

            pGroupId = new ParameterSimple("groupId")
            {
                Label = "Group ID",
                Notes = "Id of the Group.",
                ParameterMode = eInputParameterMode.MANDATORY,
                Type = eInputParameterType.STRING,
            };

            pSinceDate = new ParameterSimple("sinceDate")
            {
                Label = "Since Date",
                Notes = "Return messages since a specified point in time (use DD-MM-YYYY or DD-MM-YYYY HH:MM:SS).",
                ParameterMode = eInputParameterMode.MANDATORY,
                Type = eInputParameterType.STRING
            };

            // Validates sinceDate by running the same parser that runPagedTable uses later. Any
            // parse failure, such as the FormatException for an unknown layout, is rethrown as an
            // invalid-parameter error tied to this parameter's key.
            pSinceDate.AddValidationRule(new CustomValidationRule(str =>
            {
                try
                {
                    parseDateToUnix(str);
                }
                catch (Exception ex)
                {
                    throw new APIConnectorInvalidParameterException(ex.Message, ex.Message, pSinceDate.Key, this);
                }
            }));

            // Minimum 1 rejects zero and negative limits. runPagedTable treats a missing value as
            // no limit.
            pCount = new ParameterSimple("count")
            {
                Label = "Max Number Of Messages",
                Notes = "Leave blank to to load all.",
                ParameterMode = eInputParameterMode.MANDATORY,
                Type = eInputParameterType.INTEGER,
                Minimum = 1
            };

            pDMId = new ParameterSimple("DMId")
            {
                Label = "Direct Message Channel Id",
                Notes = "Id found in the DirectMessageChannels.",
                ParameterMode = eInputParameterMode.MANDATORY,
                Type = eInputParameterType.STRING
            };

            // The check table reads its verdict from the "authenticated" column, expecting "true",
            // and its reason from "error_message". These are the two columns written in the
            // CanAuthenticate branch of onRequestTable.
            ts.AddTableDefinition("CanAuthenticate").SetIsConnectionCheckTable("authenticated", "true", "error_message").AsRequired(_pOauthToken).SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));
            ts.AddTableDefinition("AllUsers").AsRequired(_pOauthToken).SetNotes("Returns a list of all users in the team. This includes deleted/deactivated users.");
            ts.AddTableDefinition("Channels").AsRequired(_pOauthToken).SetNotes("Returns a list of all channels in the team. This includes channels the authenticated user is in, channels they are not currently in, and archived channels but does not include private channels (groups).");
            // The three message tables share sinceDate and count as optional inputs. Each needs
            // its own id parameter, which runPagedTable sends as the channel query argument.
            ts.AddTableDefinition("Messages").AsRequired(_pOauthToken, pChannelId).AsOptional(pSinceDate, pCount).SetNotes("Returns messages from the specified channel.");
            ts.AddTableDefinition("PrivateGroups").AsRequired(_pOauthToken).SetNotes("Returns a list of private channels in the team that the authenticated user is in and archived groups that they were in.");
            ts.AddTableDefinition("PrivateMessages").AsRequired(_pOauthToken, pGroupId).AsOptional(pSinceDate, pCount).SetNotes("Returns messages from the specified private channel (group).");
            ts.AddTableDefinition("DirectMessageChannels").AsRequired(_pOauthToken).SetNotes("Returns a list of the authenticated users direct message channels.");
            ts.AddTableDefinition("DirectMessages").AsRequired(_pOauthToken, pDMId).AsOptional(pSinceDate, pCount).SetNotes("Return messages from the specified direct message channel.");
        }

        /// <summary>
        /// In integrated host mode, the throttler persists its last-request time through a
        /// connector-and-user scoped serialisation service under the key "LastRequest". Separate
        /// instances for one user therefore share a single 1000 ms gap. Otherwise it keeps one
        /// in-memory throttler per connector and user.
        /// </summary>
        private ICallThrottler getUserBased1QPSCallThrottler()
        {
            ICallThrottler lThrottle = null;

            if (HostServices.Environment.IsRunningIntegratedInSense)
            {
                // Using shared call throttler across the instances of a single user (multiple reports on single user use same call throttler) - Garvovex will hit rate limits otherwise
                ISerialisationService serialisationService = HostServices.GetConnectorAndUserScopedSerializationServiceCreator("UserCallThrottler");
                lThrottle = new APIConnectorInterfaces.CallThrottler(MS_BETWEEN_USER_REQUESTS, serialisationService, "LastRequest");
            }
            else
            {
                lThrottle = ConnectorAndUserScopedInMemoryStore.Get<APIConnectorInterfaces.CallThrottler>(() => new APIConnectorInterfaces.CallThrottler(MS_BETWEEN_USER_REQUESTS));
            }

            return lThrottle;
        }

        /// <summary>
        /// Returns null for null or empty input, which means no date filter. "dd-MM-yyyy" is tried
        /// first, giving midnight of that day. "dd-MM-yyyy HH:mm:ss" is tried next. Both use the
        /// invariant culture, and the result is passed to UnixTime.ConvertToUnixTime. Any other
        /// layout throws FormatException.
        /// </summary>
        public static long? parseDateToUnix(string sinceDate)
        {

            if (String.IsNullOrEmpty(sinceDate))
            {
                return null;
            }

            DateTime date;
            if (DateTime.TryParseExact(sinceDate, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date))
            {
                DateTime dttime = date.AddHours(0);
                dttime = dttime.AddMinutes(0);
                dttime = dttime.AddSeconds(0);
                return UnixTime.ConvertToUnixTime(dttime);
            }

            if (DateTime.TryParseExact(sinceDate, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date))
            {
                return UnixTime.ConvertToUnixTime(date);
            }

            throw new FormatException(String.Format("Cannot parse {0} - please using format dd-MM-yyyy HH:mm:ss or dd-MM-yyyy.", sinceDate));
        }

        /// <summary>
        /// Fetches one history endpoint page by page and writes each page as a separate table to
        /// the response. Paging stops when the row limit is reached, has_more is "false", the
        /// request is cancelled, the since-date boundary is crossed, or a page is left empty after
        /// filtering. If no page wrote rows, an empty table with the selector columns is written.
        /// </summary>
        private void runPagedTable(string urlFragment, string channelId, Inputs i, RequestPackage r, List<Selector> selectors, string extraErrorInfo)
        {
            int total = 0;
            // A missing count means no row limit in normal runs.
            int max = i.count ?? int.MaxValue;

            int pageSize = MS_BETWEEN_USER_REQUESTS;

            // During an entitlement check in integrated host mode, both page size and total rows
            // are capped at the preview limit. A smaller user count still wins. For example, with
            // count 10 and a larger preview limit, max becomes 10.
            if (r.Environment == eEnvironment.SENSE_ENTITLEMENT_CHECK && HostServices.Environment.IsRunningIntegratedInSense)
            {
                // FR55895 - restructed preview max lows
                pageSize = CONSTS.SENSE_PREVIEW_ROW_LIMIT;
                max = i.count != null && i.count.Value <= CONSTS.SENSE_PREVIEW_ROW_LIMIT ? i.count.Value : CONSTS.SENSE_PREVIEW_ROW_LIMIT;
            }

            // Initial request
            string url = $"{API_URL}{urlFragment}?channel={channelId}&count={pageSize}";
            long? sinceDateToUse = parseDateToUnix( i.sinceDate );

            int pageNumber = 0;
            int count = 0;
            bool hasRows = false;
            // Load messages (and repeat until we've reached end)
            do
            {
                pageNumber++;
                // Sends the token as the URL argument set up in PopulateTableSet. The tracking
                // info carries the page number, so each page is tracked separately.
                string content = _httpAPI.RequestWithAccessToken(eHTTPMethod.GET, url, i.access_token, trackingInfo: TrackingInfo.TableAndPage(r.TableName, pageNumber)).ReadString();

                // Check for cancel
                if (r.Progress.Cancelled)
                {
                    // Cancellation is checked only after the request returns, so a cancel stops
                    // before parsing and writing that page.
                    break;
                }

                XmlDocument doc = DataHelper.ConvertJsonToXml(content);

                // Check response
                throwExceptionIfNotOK(doc, url, extraErrorInfo);

                // Get messages
                IEnumerable<XmlNode> messages = doc.SelectNodes("//DATA/messages").Cast<XmlNode>();

                // Update count
                count += messages.Count();

                // Update progress
                if (i.count != null)
                {
                    r.Progress.Set(i.count.Value, count, $"Retrieving page ({pageNumber}) of results ({count}) of ({i.count.Value})");
                }
                else
                {
                    r.Progress.Set(0, count, $"Retrieving page ({pageNumber}) of results ({count})");
                }

                bool filterReached = false;
                // ts is parsed as a decimal and compared with the Unix seconds of sinceDate. For
                // example, with since 1000, a ts of 999.5 is dropped and also sets filterReached,
                // so no further page is requested. A ts of 1000.2 is kept.
                if (sinceDateToUse != null)
                {
                    filterReached = messages.Any(a => Parsing.ParseStandardDecimal(a["ts"].InnerText) < sinceDateToUse);
                    messages = messages.Where(a => Parsing.ParseStandardDecimal(a["ts"].InnerText) >= sinceDateToUse);
                }

                // Exclude pinned_item subtypes for Slack
                messages = messages.Select(item => new { item, subtypeNode = item.SelectSingleNode("subtype") })
                     .Where(a => (a.subtypeNode != null && a.subtypeNode.InnerText != "pinned_item") || a.subtypeNode == null)
                     .Select(a => a.item);

                // Also ends paging when every message on a page was removed by the date or
                // pinned-item filters.
                if (messages.Count() == 0)
                {
                    // Stop - theres no data - fixes slack bug returning blank page at end - See : FR55895
                    break;
                }

                // Handle 500 messages at once case
                if (total + messages.Count() > max)
                {
                    messages = messages.Take(max - total);
                }

                // Insert the table into the response
                using (DataTable table = DataHelper.ConvertToDataTable(messages, selectors))
                {
                    r.Write(table);
                    total += table.Rows.Count;
                    hasRows = true;
                }

                // Add timestamp of last message to url to get the next batch - must be after or we could miss messages
                // Previously this was checking for has_more as a criteria for continue - but Slack could return has_more = True and give no more results!
                if (total >= max || doc.SelectSingleNode("//DATA/has_more").InnerText.ToLower() == "false" || r.Progress.Cancelled || filterReached)
                {
                    break;
                }
                else
                {
                    // Continue paging
                    IEnumerable<XmlNode> ts = doc.SelectNodes("//DATA/messages/ts").Cast<XmlNode>();
                    url = $"{API_URL}{urlFragment}?channel={channelId}&count={pageSize}&latest={ts.Last().InnerText}";
                }

            } while (true);

            if (!hasRows)
            {
                using (DataTable table = DataHelper.CreateDataTable(selectors, false))
                {
                    r.Write(table);
                }
            }

        }


        /// <summary>
        /// Parameter values are copied into a local Inputs object inside the thread-safe validation
        /// callback. The rest of the request then works from that snapshot instead of the shared
        /// parameter fields.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            Inputs i = new Inputs();
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                i.access_token = _pOauthToken.access_token;
                i.channelId = pChannelId.CurrentValue;
                i.count = pCount.CurrentValueAsInt();
                i.sinceDate = pSinceDate.CurrentValue;
                i.groupId = pGroupId.CurrentValue;
                i.DMId = pDMId.CurrentValue;
            });

            switch (r.TableName)
            {
                case "CanAuthenticate":
                    {
                        // Calls auth.test and reports the outcome as a one-row table instead of
                        // throwing. A failed auth shows Slack's error text in error_message; a
                        // success writes "NA" there.
                        string authResponse = _httpAPI.RequestWithAccessToken(eHTTPMethod.GET, API_URL + "auth.test", i.access_token, trackingInfo: TrackingInfo.Table(r.TableName)).ReadString();
                        XmlDocument authDoc = DataHelper.ConvertJsonToXml(authResponse);

                        DataTable t = DataHelper.CreateEmptyDataTable(new[] { "authenticated", "error_message" });
                        if (authDoc.SelectSingleNode("//DATA/ok").InnerText == "false")
                        {
                            t.Rows.Add("false", "Could not authenticate (" + authDoc.SelectSingleNode("//DATA/error").InnerText + ")");
                        }
                        else
                        {
                            t.Rows.Add("true", "NA");
                        }
                        r.WriteSingle(t);
                        break;
                    }
                case "Channels":
                    {

                        runNonPagedRequest(API_URL + "channels.list", i, r, "//DATA/channels", SELS.Channels);

                        break;
                    }
                case "AllUsers":
                    {
                        runNonPagedRequest(API_URL + "users.list", i, r, "//DATA/members", SELS.AllUsers);

                        break;
                    }
                case "Messages":
                    {
                        // Each history table passes its own id both as the channel argument and to
                        // BuildMessageSels, and adds a hint naming which channel kind the id must
                        // be.
                        runPagedTable("channels.history", i.channelId, i, r, SELS.BuildMessageSels( i.channelId ), "Please also ensure you enter a public channel ID as this table will not work with private channel IDs.");
                        break;
                    }
                case "PrivateGroups":
                    {
                        runNonPagedRequest(API_URL + "groups.list", i, r, "//DATA/groups", SELS.PrivateGroups);

                        break;
                    }

                case "PrivateMessages":
                    {

                        runPagedTable("groups.history", i.groupId, i, r, SELS.BuildMessageSels(i.groupId), "Please also ensure you enter a private channel ID as this table will not work with public channel IDs.");

                        break;
                    }

                case "DirectMessageChannels":
                    {

                        runNonPagedRequest(API_URL + "im.list", i, r, "//DATA/ims", SELS.DmChannels);

                        break;
                    }

                case "DirectMessages":
                    {

                        runPagedTable("im.history", i.DMId, i, r, SELS.BuildMessageSels(i.DMId), "Please also ensure you enter a direct message channel ID as this table will not work with public or private channel IDs.");

                        break;
                    }

                default:
                    // Any table name not registered in PopulateTableSet ends here.
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }

        /// <summary>
        /// Expects an ok node in every reply. When ok is "false", it throws with Slack's error
        /// text, plus the extra hint if one was given. If the error node is missing, the message
        /// names the URL instead.
        /// </summary>
        private void throwExceptionIfNotOK(XmlDocument doc, string url, string extraErrorInfo = null)
        {
            // Check response
            XmlNode okNode = doc.SelectSingleNode("//DATA/ok");
            if (okNode.InnerText == "false")
            {
                XmlNode errorNode = doc.SelectSingleNode("//DATA/error");
                if (errorNode == null)
                {
                    throw new APIConnectorException($"Error requesting {url} but error node empty - ok={okNode.InnerText}", this);
                }
                else
                {
                    if (String.IsNullOrEmpty(extraErrorInfo))
                    {
                        throw new APIConnectorException(errorNode.InnerText, this);
                    }
                    else
                    {
                        throw new APIConnectorException($"{errorNode.InnerText} - {extraErrorInfo}", this);
                    }
                }
            }
        }

        /// <summary>
        /// Makes a single GET with no paging and writes every node matching xPath as one table. In
        /// entitlement checks under integrated host mode, limit=50 is added, joined with '&amp;' if
        /// the URL already has a query string or '?' if it does not.
        /// </summary>
        private void runNonPagedRequest(string url, Inputs i, RequestPackage r, string xPath, IList<Selector> SELS)
        {
            string subUrl = "";
            if (r.Environment == eEnvironment.SENSE_ENTITLEMENT_CHECK && HostServices.Environment.IsRunningIntegratedInSense)
            {
                // FR55895 - restructed preview max lows
                int pageSize = 50;
                subUrl = url.Contains("?") ? $"&limit={pageSize}" : $"?limit={pageSize}";
            }

            string content = _httpAPI.RequestWithAccessToken(eHTTPMethod.GET, $"{url}{subUrl}", i.access_token, trackingInfo: TrackingInfo.Table(r.TableName)).ReadString();

            XmlDocument doc = DataHelper.ConvertJsonToXml(content);

            // Check response
            throwExceptionIfNotOK(doc, url);

            XmlNodeList nodes = doc.SelectNodes(xPath);

            using (DataTable table = DataHelper.ConvertToDataTable(nodes, SELS))
            {
                r.WriteSingle(table);
            }
        }

        /// <summary>
        /// Tells the HTTP helper to retry only on status 429 or 500, after sleeping inside this
        /// callback. For 429 it sleeps the number of seconds in the Retry-After header, for example
        /// 30 for "30". For 500 it sleeps 2 seconds. Any other failure, or one with no parsable web
        /// exception, is not retried.
        /// </summary>
        private IRetryWebRequestStrategy GetSlackRetryStrategy()
        {
            return new SimpleRetryWebRequestStrategy(ex =>
            {
                var details = WebExceptionDetails.FindAndParseWebException(ex);

                // Retry the request if it was rate limited or failed with a server error
                if (details != null && (details.StatusCode == 429 || details.StatusCode == 500))
                {
                    if (details.StatusCode == 429)
                    {
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(int.Parse(details.ResponseHeader("Retry-After"))));
                    }

                    if (details.StatusCode == 500)
                    {
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));
                    }

                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Base prefix for every endpoint. Table methods append names such as "users.list" or
        /// "channels.history".
        /// </summary>
        private static readonly string API_URL = "https://slack.com/api/";

        /// <summary>
        /// Column names that GetAdditionalFields expands into timestamp, date and time fields.
        /// </summary>
        private static readonly IList<string> DATE_COLS = new List<string>() { "Created", "Timestamp", "Comment_Timestamp", "Edited_Timestamp", "File_Timestamp" };

        /// <summary>
        /// Each matching column yields three derived field expressions. The timestamp uses the full
        /// value in "DD-MM-YYYY hh:mm:ss" form. The date uses the first 10 characters. The time
        /// uses the 8 characters from position 12, which skips the space at position 11. Other
        /// columns return null, meaning no extra fields.
        /// </summary>
        public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
        {

            if (DATE_COLS.Contains(columnName))
            {
                return new string[]
                {
                    APIConnectorInterfaces.GetAdditionalFieldsHelper.Timestamp(columnName,"DD-MM-YYYY hh:mm:ss", qualifier, columnName),
                    APIConnectorInterfaces.GetAdditionalFieldsHelper.Date($"left({columnName}, 10)","DD-MM-YYYY",qualifier, columnName),
                    APIConnectorInterfaces.GetAdditionalFieldsHelper.Time($"mid({columnName}, 12, 8)","hh:mm:ss",qualifier, columnName)
                };
            }

            return null;
        }


        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.PRICE_BAND_5;
        }

        public override IRequiredPermissions GetRequiredPermissions()
        {
            // Lists the distinct OAuth URLs and adds the API base if it is not already present.
            // This relies on _oauth2, which is set only in PopulateTableSet.
            return new SimpleRequiredPermissionsList(_oauth2.GetOAuthUrls().Distinct().ToArray()).AddIfNotPresent("https://slack.com/api/");
        }

        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("API Docs", "https://api.slack.com/");
        }

        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return UsefulLink.Single("API Status", "https://status.slack.com/");
        }

        public override string GetRevokeAccessURL()
        {
            return "https://api.slack.com/tokens";
        }

        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return UsefulLink.Single("Slack API Terms of Service", "https://slack.com/terms-of-service");
        }

        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return UsefulLink.Single("Changelog", "https://api.slack.com/changelog");
        }

        public override string Name
        {
            get
            {
                return "Garvovex Slack Connector";
            }
        }

        public override string HelpUrl
        {
            get
            {
                return ConvertHelpIdToURL("helpid:Slack_connector");
            }
        }

        public override string LefAttributeName
        {
            get
            {
                return "SLACK";
            }
        }

        /// <summary>
        /// Per-request snapshot of parameter values. count is null when no limit was given.
        /// </summary>
        private class Inputs
        {
            internal string access_token;
            internal string channelId;
            internal string DMId;
            internal int? count;
            internal string sinceDate;
            internal string groupId;
        }

        /// <summary>
        /// Throws on the first selector, in any selector list, whose Type is null. Message
        /// selectors are built with a placeholder id because their Type does not depend on it.
        /// </summary>
        public static void CheckAllSelsHaveDataTypeSet()
        {
            SELS.AllUsers.ForEach(Check);
            SELS.Channels.ForEach(Check);
            SELS.DmChannels.ForEach(Check);
            SELS.PrivateGroups.ForEach(Check);
            SELS.BuildMessageSels("dummyId").ForEach(Check);
        }

        private static void Check(Selector selector)
        {
            if (selector.Type == null)
            {
                throw new Exception($"{selector.Name} has no Type set!");
            }
        }
    }
}
