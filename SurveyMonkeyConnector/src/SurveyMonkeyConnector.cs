/*
 * Exposes the survey API as named tables behind an OAuth2 token. PopulateTableSet sets up
 * credentials, the HTTP helper and the parameters, and it must run before any request.
 * onRequestTable then copies the current parameter values, checks for a token and dispatches on
 * the table name. Each branch fetches JSON through GetXml, which waits on a throttler shared by
 * every instance and converts the reply to XML. Rows are written by WriteSingleTable,
 * WriteLoopedTable (which follows next-page links) or WriteRawTable, while GetResponses indexes
 * the survey's questions and then pages through bulk responses, resolving each answer to question,
 * sub-question and answer text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using SurveyMonkeyConnector.Helpers;
using SurveyMonkeyConnector.Helpers.GetResponses;

namespace SurveyMonkeyConnector
{
    class SurveyMonkeyConnector : APIConnectorBase
    {
        /// <summary>
        /// Static, so one throttler is shared by every connector instance; GetXml waits on it
        /// before each API call, capping calls at 100 per period across all of them.
        /// </summary>
        private static readonly ICallThrottler _callThrottler = new CallThrottler(maxCallsInPeriod: 100);

        private static readonly string API_URL_ROOT = "https://api.surveymonkey.net/v3";
        /// <summary>
        /// Columns for which GetAdditionalFields derives separate timestamp, date and time fields
        /// from the text value.
        /// </summary>
        private static readonly IList<string> DATE_COLS = new List<string> {
            "date_created",
            "date_modified",
            "date_last_login"
        };

        /// <summary>
        /// Created in PopulateTableSet; onRequestTable reads their current values inside the
        /// validation callback.
        /// </summary>
        private ParameterSimple pSurveyId;
        private ParameterSimple pCollectorId;
        private ParameterOAuth2Token _pOauthToken;
        private IOAuth2Implementation _oauth2;

        /// <summary>
        /// Set in PopulateTableSet to send the token as an access_token query-string parameter;
        /// GetXml sends every data request through it.
        /// </summary>
        private IOAuth2APIHelper _httpAPI;


        public override string Name
        {
            get { return "Garvovex SurveyMonkey Connector"; }
        }

        public override string HelpUrl
        {
            get { return ""; }
        }

        public override string APIVersion
        {
            get { return "v3"; }
        }

        /// <summary>
        /// The OAuth2 object and helper are built first because the token parameter wraps _oauth2,
        /// and each table then lists the parameters it requires.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            var clientSecret = "";
            string clientId = "";

            // External configuration wins when present; a missing ClientID or ClientSecret element
            // leaves that value null through the ?. operator rather than throwing.
            var config = HostServices.Environment.ExternalConfig;
            if (config != null)
            {
                clientId = config["ClientID"]?.InnerText;
                clientSecret = config["ClientSecret"]?.InnerText;
            }
            else
            {
                // Without external configuration, the secret is decrypted through the host's
                // encryptor.
                clientSecret = HostServices.Encryptor
                    .Decrypt("YOUR_ENCRYPTED_CLIENT_SECRET");
                clientId = "YOUR_CLIENT_ID";
            }

            _oauth2 = new SurveyMonkeyOAuth2(HostServices.APICallTracker, clientId, clientSecret);
            _httpAPI = HostServices.GetOAuth2APIHelperNoRefreshToken();
            // Every request this helper sends gets a JSON content type through OnConfigureRequest.
            _httpAPI.ConfigureRequest += OnConfigureRequest;
            // The token travels in the query string as access_token, not in a header.
            _httpAPI.SetAccessTokenMode(eOAuth2AccessTokenPlacement.QueryString, "access_token");

           _pOauthToken = new ParameterOAuth2Token(_oauth2);

            pSurveyId = new ParameterSimple("surveyId") { Label = "Survey ID", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.Text, Notes = "The survey id." };
            pCollectorId = new ParameterSimple("collectorId") { Label = "Collector ID", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.Text, Notes = "The collector id." };
            // The connection-check table: its authenticated column reads "true" on success, and
            // error_message carries the reason otherwise.
            ts.AddTableDefinition("CanAuthenticate").SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .AsRequired(new[] {_pOauthToken}).SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));
            ts.AddTableDefinition("GetUserDetails").AsRequired(new[] { _pOauthToken })
                .SetNotes("Returns basic information about the authenticated user.");
            ts.AddTableDefinition("GetSurveyList").AsRequired(new[] { _pOauthToken })
                .SetNotes("Retrieves a paged list of surveys in a user's account.");
            // Raw table: the whole converted XML document is written as one value instead of rows.
            ts.AddTableDefinition("GetSurveyDetailsAsXml").AsRequired(new[] { _pOauthToken, pSurveyId })
                .SetIsRaw().SetNotes("Retrieves a given survey's metadata as XML.");
            ts.AddTableDefinition("GetCollectorList").AsRequired(new[] { _pOauthToken, pSurveyId })
                .SetNotes("Retrieves a paged list of collectors for a survey in a user's account.");
            ts.AddTableDefinition("GetRespondentList").AsRequired(new[] { _pOauthToken, pCollectorId })
                .SetNotes("Retrieves a paged list of respondents for a given survey.");
            // Needs only the survey id, because it reads the question metadata and all response
            // pages itself.
            ts.AddTableDefinition("GetResponses").AsRequired(new[] { _pOauthToken, pSurveyId })
                .SetNotes("Takes a list of respondent ids and returns the responses that correlate to them.");

        }

        /// <summary>
        /// Runs before each request through the helper and marks it as JSON.
        /// </summary>
        private void OnConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            e.WebRequest.ContentType = "application/json";
        }

        /// <summary>
        /// Dispatches one table request: validates parameters, enforces the token requirement, then
        /// writes the table chosen by name.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            var inputs = new Inputs();
            // Values are copied into a local Inputs object inside the callback, and every branch
            // below reads them from there rather than from the shared parameter objects.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                inputs.surveyId = pSurveyId.CurrentValue;
                inputs.collectorId = pCollectorId.CurrentValue;
                inputs.access_token = _pOauthToken.access_token;
            });

            // A missing token only matters for tables that require the token parameter; for those
            // the user is warned, and every table except the one EXT_AreSameLetters matches to
            // CanAuthenticate fails here.
            if (string.IsNullOrEmpty(inputs.access_token) && tableSet.ContainsTableAndParameter(r.TableName, _pOauthToken))
            {
                HostServices.AttemptToShowUserBalloon(Name + " not authenticated.");
                if (r.TableName.EXT_AreSameLetters("CanAuthenticate"))
                {
                    // allow this table through so it can fail with information about connector
                }
                else
                {
                    throw new APIConnectorException("No refresh_token found for " + Name);
                }
            }
            // === write to table... ===
            switch (r.TableName)
            {
                // authentication check
                case "CanAuthenticate":
                    // Writes a single true/false row rather than throwing, so a failed check still
                    // returns a table.
                    WriteAuthCheckTable(r, inputs.access_token);
                    break;

                // get user details table
                case "GetUserDetails":
                    string getUserDetailsUrl = API_URL_ROOT + "/users/me";
                    // Each node matched by //DATA becomes a row; no paging.
                    WriteSingleTable(getUserDetailsUrl, r, inputs, "//DATA", SELS.SM_userDetails);
                    break;

                // get survey list table
                case "GetSurveyList":
                    var getSurveyListUrl = API_URL_ROOT + "/surveys";
                    // Extra fields requested through the include parameter, which WriteLoopedTable
                    // appends to the first URL and to each next link.
                    string getSurveyListQueryParameter = "language,title,analyze_url,date_created,date_modified,question_count,preview,response_count";
                    WriteLoopedTable(getSurveyListUrl, r, inputs, "//DATA/data", SELS.SM_surveyList, getSurveyListQueryParameter);
                    break;

                // get survey details
                case "GetSurveyDetails":
                    var getSurveyDetailsUrl = API_URL_ROOT + string.Format("/surveys/{0}/details", inputs.surveyId);
                    WriteLoopedTable(getSurveyDetailsUrl, r, inputs, "//DATA", SELS.SM_surveyDetails);
                    break;

                // get survey details
                case "GetSurveyDetailsAsXml":
                    // Same endpoint that GetResponses reads, but written out unparsed.
                    var getSurveyDetailsAsXmlUrl = API_URL_ROOT + string.Format("/surveys/{0}/details", inputs.surveyId);
                    string getSurveyDetailsAsXmlQueryParameter = "language,title,analyze_url,date_created,date_modified";
                    WriteRawTable(getSurveyDetailsAsXmlUrl, r, inputs, getSurveyDetailsAsXmlQueryParameter);
                    break;

                // get collector list table
                case "GetCollectorList":
                    var getCollectorListUrl = API_URL_ROOT + string.Format("/surveys/{0}/collectors", inputs.surveyId);
                    string getCollectorListQueryParameter = "type,date_created,date_modified,response_count,status,url";
                    WriteLoopedTable(getCollectorListUrl, r, inputs, "//DATA/data", SELS.SM_collectors, getCollectorListQueryParameter);
                    break;

                // get respondents list table
                case "GetRespondentList":
                    // Keyed by collector id rather than survey id.
                    var getRespondentListUrl = API_URL_ROOT + string.Format("/collectors/{0}/responses/bulk", inputs.collectorId);
                    WriteLoopedTable(getRespondentListUrl, r, inputs, "//DATA/data", SELS.SM_respondents);
                    break;

                case "GetResponses":
                    // get survey details as xml
                    string surveyDetailsUrl = API_URL_ROOT + $"/surveys/{inputs.surveyId}/details";
                    // The survey details supply question headings, choices and rows, which the
                    // responses refer to only by id.
                    var surveyDetails = GetXml(surveyDetailsUrl, inputs.access_token,
                        TrackingInfo.Table(r.TableName));
                    // If cancelled during the download, break leaves the switch before any parsing
                    // or writing.
                    if (r.Progress.Cancelled) break;

                    // prepare list of questions for lookups - as XmlLookup is slow on large XML files
                    const string questionQuery = "//questions";
                    // Every questions node anywhere in the document is flattened into one list;
                    // answers are later matched by question id with Single, so a duplicate or
                    // missing id throws.
                    XmlNodeList questionList = surveyDetails.SelectNodes(questionQuery);
                    List<RQuestion> questions = new List<RQuestion>();
                    foreach (XmlNode questionNode in questionList)
                    {
                        // GetString throws if a question lacks an id, family or headings/heading
                        // node.
                        string id = questionNode.GetString("id");
                        string family = questionNode.GetString("family");
                        string heading = questionNode.GetString("headings/heading");
                        RQuestion rQuestion = new RQuestion(id, family, heading);

                        // determine whether the answers are in sub questions (rows) or choices
                        var answerChoicesNodeList = questionNode.SelectNodes("answers/choices");
                        // Rows drive matrix handling; a list holding a single row with empty text
                        // is dropped so the question is treated as non-matrix.
                        var answerRowsListNodeList = questionNode.SelectNodes("answers/rows");
                        var answerRows = answerRowsListNodeList.Cast<XmlNode>();
                        if (answerRows.Count()==1 && answerRows.Single()["text"].InnerText=="") answerRowsListNodeList = null;
                        // With no choices nodes, rows stand in as choices: a question with 0
                        // choices and 3 rows gets those 3 nodes added both as choices and as rows,
                        // while one whose lone empty row was dropped above gets neither.
                        if (answerChoicesNodeList != null && answerChoicesNodeList.Count == 0)
                            answerChoicesNodeList = answerRowsListNodeList;

                        // get all the answer choices
                        if (answerChoicesNodeList != null)
                        {
                            foreach (XmlNode choice in answerChoicesNodeList)
                            {
                                // Each choice keeps its text, or its weight when the text is
                                // empty.
                                rQuestion.AddAnswerChoice(new RAnswerChoice(choice));
                            }
                        }

                        // get all the answer rows (in the case of a matrix question)
                        if (answerRowsListNodeList != null)
                        {
                            foreach (XmlNode row in answerRowsListNodeList)
                            {
                                rQuestion.AddAnswerRow(new RAnswerRow(row));
                            }
                        }

                        questions.Add(rQuestion);
                    }

                    // Running total of answer rows across all pages, used for progress.
                    int count = 0;
                    string getResponsesUrl = API_URL_ROOT + $"/surveys/{inputs.surveyId}/responses/bulk";
                    // Page number used only for call tracking; pages themselves are followed
                    // through next links.
                    int page = 1;

                    // get all the pages
                    do
                    {
                        // page++ passes the current value, so the first call is tracked as page 1.
                        var responsesXml = GetXml(getResponsesUrl, inputs.access_token,
                            TrackingInfo.TableAndPage(r.TableName, page++));

                        if (r.Progress.Cancelled) break;

                        // Each data node is one respondent.
                        XmlNodeList respondentList = responsesXml.SelectNodes("//DATA/data");

                        // One table per page, written and disposed before the next request, so
                        // only one page's rows are built at a time.
                        using (DataTable dt = base.DataHelper.CreateEmptyDataTable("respondent_id", "question",
                            "sub_question", "answer"))
                        {
                            foreach (XmlNode respondent in respondentList)
                            {
                                string respondentId = respondent.GetString("id");
                                foreach (XmlNode question in respondent.SelectNodes("pages/questions"))
                                {
                                    string questionId = question.GetString("id");
                                    // Each answers node becomes one output row, so a question with
                                    // several answers gives several rows for the same respondent.
                                    foreach (XmlNode answer in question.SelectNodes("answers"))
                                    {
                                        // Missing choice_id, row_id or text give empty strings
                                        // instead of throwing; an empty row_id is what marks a
                                        // non-matrix answer in FindSubQuestion and FindAnswer.
                                        string choiceId = answer.GetString("choice_id", true);
                                        string rowId = answer.GetString("row_id", true);
                                        string choiceText = answer.GetString("text", true);

                                        // Single throws if the answer's question id is absent from
                                        // the survey details or appears twice.
                                        var qn = questions.Single(q => q.Id == questionId);
                                        // For a matrix answer this is the row text; otherwise it
                                        // repeats the question heading.
                                        var subQuestion = qn.FindSubQuestion(choiceId, rowId);
                                        // Matrix answers are matched by choice id, others by the
                                        // answer text, escaped before comparison with the stored
                                        // choice text.
                                        var foundAnswer = qn.FindAnswer(choiceId, rowId, choiceText);
                                        var questionName = qn.Text;

                                        dt.Rows.Add(respondentId, questionName, subQuestion.Text, foundAnswer.TextOrWeight);
                                        count++;
                                    }
                                }
                            }
                            // Written even when the page had no respondents, as an empty table.
                            r.Write(dt);
                        }

                        // Checked again after writing so no progress update or further request
                        // follows a cancel.
                        if (r.Progress.Cancelled) break;
                        r.Progress.Set(0, count, $"Downloaded {count} rows");

                        // Only a next link under DATA continues the loop; a missing or empty one
                        // ends it, so a single-page result makes exactly one request.
                        XmlNode nextLinkNode = responsesXml.SelectSingleNode("//DATA/links/next");
                        if (nextLinkNode != null && !string.IsNullOrEmpty(nextLinkNode.InnerText))
                        {
                            getResponsesUrl = nextLinkNode.InnerText;
                        }
                        else
                        {
                            getResponsesUrl = null;
                        }
                    } while (getResponsesUrl != null);
                    break;
            

                // Any other table name raises an unsupported-table error.
                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }

        /// <summary>
        /// Reports authentication as one row instead of throwing: no token, no user id in the reply
        /// and any request failure all give "false" with a message.
        /// </summary>
        private void WriteAuthCheckTable(RequestPackage r, string access_token)
        {
            DataTable dt = base.DataHelper.CreateEmptyDataTable("authenticated", "error_message");
            if (string.IsNullOrEmpty(access_token))
            {
                // not logged in, so callback
                dt.Rows.Add("false", "No access_token found.");
            }
            else
            {
                try
                {
                    // Resource /v3/users           : https://developer.surveymonkey.com/api/v3/#users
                    // Resource /v3/users/{me}      : https://developer.surveymonkey.com/api/v3/#api-endpoints-get-users-me
                    string canAuthenticateTestURL = API_URL_ROOT + "/users/me?";
                    var xml = GetXml(canAuthenticateTestURL, access_token, TrackingInfo.Table(r.TableName));
                    // //id searches the whole converted reply, so any non-empty id element counts
                    // as a user id.
                    XmlNode id = xml.SelectSingleNode("//id");

                    if (id != null && !string.IsNullOrEmpty(id.InnerText))
                        dt.Rows.Add("true", "NA");
                    else
                        dt.Rows.Add("false", "No user id returned");
                }
                catch (Exception ex)
                {
                    // Any exception from the request or conversion becomes the row's error
                    // message.
                    dt.Rows.Add("false", ex.Message);
                }
            }

            r.WriteSingle(dt);
        }

        /// <summary>
        /// One request, no paging; every node matched by nodeSelector becomes a row mapped through
        /// the selectors.
        /// </summary>
        private void WriteSingleTable(string url, RequestPackage r, Inputs inputs, string nodeSelector, List<Selector> sels)
        {
            var xml = GetXml(url, inputs.access_token, TrackingInfo.Table(r.TableName));
            var node = xml.SelectNodes(nodeSelector);
            using (DataTable dt = base.DataHelper.ConvertToDataTable(node.Cast<XmlNode>(), sels))
            {
                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Follows pages until a cancel or a reply without a next link, writing each page as soon
        /// as it arrives.
        /// </summary>
        private void WriteLoopedTable(string url, RequestPackage r, Inputs inputs, string nodeSelector,
            List<Selector> sels, string includeParameter = null)
        {
            int iPage = 1;
            var rows = 0;

            // The include list goes on the first URL after ?, and on each next link after &, since
            // a next link such as one ending in ?page=2 already carries a query string.
            if (includeParameter != null)
                url += "?include=" + includeParameter;

            string nextLink = url;
            do
            {
                var xml = GetXml(nextLink, inputs.access_token,
                    TrackingInfo.TableAndPage(r.TableName, iPage++));
                // Cancelled requests stop before anything from this page is written.
                if (r.Progress.Cancelled)
                    break;

                var xmlNodes = xml.SelectNodes(nodeSelector);
                // Running total across pages; pages of 50 and 20 nodes report 50, then 70.
                rows += xmlNodes.Count;

                using (var dt = base.DataHelper.ConvertToDataTable(xmlNodes.Cast<XmlNode>(), sels))
                {
                    r.Write(dt);
                }

                if (r.Progress.Cancelled)
                    break;
                r.Progress.Set(0, rows, $"Downloaded {rows} rows");

                // //links/next searches the whole document, unlike GetResponses, which reads
                // //DATA/links/next.
                XmlNode nextLinkNode = xml.SelectSingleNode("//links/next");
                if (nextLinkNode == null || string.IsNullOrEmpty(nextLinkNode.InnerText))
                    break;

                nextLink = nextLinkNode.InnerText;
                if (includeParameter != null)
                    nextLink += "&include=" + includeParameter;
            } while (true);
        }

        /// <summary>
        /// One request; the full converted XML is written as raw text.
        /// </summary>
        private void WriteRawTable(string url, RequestPackage r, Inputs inputs, string includeParameter = null)
        {
            if (includeParameter!=null)
                url += "?include=" + includeParameter;
            var xml = GetXml(url, inputs.access_token, TrackingInfo.Table(r.TableName));
            r.WriteRAW(xml.OuterXml);
        }

        /// <summary>
        /// Every data request passes through here: it waits on the shared throttler, sends a GET
        /// with the token, and turns the JSON body into an XmlDocument for XPath queries.
        /// </summary>
        private XmlDocument GetXml(string url, string accessToken, TrackingInfo trackingInfo)
        {
            _callThrottler.Wait();
            var response = _httpAPI.RequestWithAccessToken(eHTTPMethod.GET, url, accessToken, trackingInfo:trackingInfo).ReadString();

            // Callers' selectors such as //DATA/data are written against the shape this conversion
            // produces.
            XmlDocument xd = base.DataHelper.ConvertJsonToXml(response);
            return xd;
        }

        /// <summary>
        /// Returns null for columns outside DATE_COLS; for those, the first 10 characters give the
        /// date and characters 12 to 19 give the time, skipping the separator at position 11.
        /// </summary>
        public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
        {
            string[] result = null;

            if (DATE_COLS.Contains(columnName))
            {
                result = new string[]
                {
                    // YYYY-MM-DDThh:mm:ss+hh:mm
                    GetAdditionalFieldsHelper.Timestamp(formula:$"left({columnName}, 10) & ' ' & mid({columnName}, 12, 8)",
                        formatS:"YYYY-MM-DD hh:mm:ss",
                        qualifier:qualifier, fromColumn:columnName),
                    // YYYY-MM-DD
                    GetAdditionalFieldsHelper.Date(formula:$"left({columnName}, 10)", formatS:"YYYY-MM-DD", qualifier:qualifier, fromColumn:columnName),
                    // hh:mm:ss
                    GetAdditionalFieldsHelper.Time(formula:$"mid({columnName}, 12, 8)", formatS:"hh:mm:ss", qualifier:qualifier, fromColumn:columnName)

                };

            }

            return result;
        }

        public override IRequiredPermissions GetRequiredPermissions()
        {
            // Required permissions are the OAuth URLs with duplicates removed, plus the API root
            // added if it is not already present.
            return new SimpleRequiredPermissionsList(_oauth2.GetOAuthUrls().Distinct().ToArray()).AddIfNotPresent($"{API_URL_ROOT}");
        }

        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return new List<UsefulLink> {
                new UsefulLink(heading:"SurveyMonkey API Developer Terms",
                    url:"https://www.surveymonkey.com/mp/policy/terms-of-use/")
            };
        }

        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return UsefulLink.Single(heading:"Blog", url:"https://www.surveymonkey.com/blog/");
        }

        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single(
                heading:"API Docs",
                url:"https://developer.surveymonkey.com/api/v3/"
                );
        }

        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return UsefulLink.Single(
                heading:"API Status",
                url:"https://developer.surveymonkey.com/tools/api_status/"
            );
        }

        /// <summary>
        /// Also embedded in the CanAuthenticate table notes built in PopulateTableSet.
        /// </summary>
        public override string GetRevokeAccessURL()
        {
            return "https://www.surveymonkey.com/user/account/";
        }

        public override string GetRSSFeedForAPI()
        {
            return "https://www.surveymonkey.com/feed/";
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.Paid;
        }

        /// <summary>
        /// Per-request snapshot of the parameter values, filled in onRequestTable.
        /// </summary>
        class Inputs
        {
            internal string surveyId;
            internal string collectorId;
            internal string access_token;
        }
    }
}
