/*
 * Exposes YouTube Data API reads as a fixed set of named tables, each with its own required and
 * optional parameters and its own notes. PopulateTableSet must run first: it builds the Google
 * OAuth2 implementation, the HTTP helper and the parameter objects that every later method reads.
 * For each request, onRequestTable copies the current parameter values into a per-request Inputs
 * object and checks that a refresh token is present. WriteTable then builds the endpoint URL with
 * query parameters for the requested table. The paging loop in WriteLoopedTable fetches pages,
 * drops rows whose key column was already seen, writes each page as it arrives and follows
 * nextPageToken until the row cap, the last page or cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.Tables;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using OAuth2Implementations = APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;

namespace YouTubeConnector
{
	/// <summary>
	/// Parameters and OAuth objects are instance fields built once in PopulateTableSet and shared
	/// by every table request.
	/// </summary>
	public class YouTubeConnector : APIConnectorBase
	{
		public override string Name => "Garvovex YouTube Data Connector";
		public override string HelpUrl => ConvertHelpIdToURL("helpid:Youtube_data_connector");
		public override string APIVersion => "v3";

		/// <summary>
		/// Used in several places: as the API page size, as the size of each id batch for the
		/// statistics tables, as the lowest allowed maxResults, and as the row count quoted in the
		/// quota notes.
		/// </summary>
		private const int pageSize = 50;
		/// <summary>
		/// A space-separated scope list, passed unchanged to whichever OAuth2 constructor is chosen
		/// below.
		/// </summary>
		private const string SCOPE = "email profile https://www.googleapis.com/auth/youtube https://www.googleapis.com/auth/youtube.force-ssl";

		private ParameterSimple pQuery;
		private ParameterSimple pPublishedAfter;
		private ParameterSimple pPublishedBefore;
		private ParameterSimple pVideoIds;
		private ParameterSimple pIncludeContentDetails;
		private ParameterSimple pIncludeStatus;
		private ParameterSimple pVideoId;
		private ParameterSimple pCommentId;
		private ParameterSimple pChannelId;
		private ParameterSimple pChannelIds;
		private ParameterSimple pCommentSearchTerms;
		private ParameterSimple pRegionCode;
		private ParameterSimple pMaxResults;
		private ParameterSimple pCommentMaxResults;
		private ParameterOAuth2Token pOauthToken;

		/// <summary>
		/// Assigned only in PopulateTableSet; the auth check, the permission list and the HTTP
		/// helper all depend on this instance.
		/// </summary>
		private OAuth2Implementations.GoogleOAuth2Implementation _oauth2Implementation;
		private IOAuth2WithRefreshTokenAPIHelper _httpGAPI;

		/// <summary>
		/// Builds the OAuth objects first because the token parameter and the HTTP helper are both
		/// constructed from the same implementation. The parameters are then shared across several
		/// table definitions, so one value such as pMaxResults applies to whichever table is
		/// requested.
		/// </summary>
		protected override void PopulateTableSet(TableSet ts)
		{
			var config = new ExternalConfigWrapper(HostServices.Environment.ExternalConfig);
			// External configuration wins only when every OAuth2 value is present, and only that
			// path passes a redirect URL. Otherwise the client id and secret come from encrypted
			// strings, and no redirect URL is given.
			if (config.AreAllOAuth2ValuesPresent())
				_oauth2Implementation = new OAuth2Implementations.GoogleOAuth2Implementation(HostServices.APICallTracker, config.CLIENT_ID, config.CLIENT_SECRET, SCOPE, config.REDIRECT_URL);
			else
			{
				var appKey = Encryptor.Decrypt("ENCRYPTED_CLIENT_ID_PLACEHOLDER");
				var clientSecret = Encryptor.Decrypt("ENCRYPTED_CLIENT_SECRET_PLACEHOLDER");
				_oauth2Implementation = new OAuth2Implementations.GoogleOAuth2Implementation(HostServices.APICallTracker, appKey, clientSecret, SCOPE);
			}
			// Must follow the implementation's creation, since the helper wraps it to refresh
			// access tokens on each call.
			_httpGAPI = HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2Implementation);
			pOauthToken = new ParameterOAuth2Token(_oauth2Implementation);

			pQuery = new ParameterSimple("query") { Label = "Query", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.FreeForm, Notes = "Please see the help page for this connector to see how to construct this." };

			var publishedAfterLabel = "Published after";
			var publishedBeforeLabel = "Published before";

			// The two date notes cite each other's labels through the shared locals, so renaming a
			// label keeps both notes consistent.
			pPublishedAfter = new ParameterSimple("publishedAfter") { Label = publishedAfterLabel, ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Date, Notes = $"If this overlaps with '{publishedBeforeLabel}' then both dates are ignored by the API." };
			pPublishedBefore = new ParameterSimple("publishedBefore") { Label = publishedBeforeLabel, ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Date, Notes = $"If this overlaps with '{publishedAfterLabel}' then both dates are ignored by the API." };

			pVideoIds = new ParameterSimple("videoIds") { Label = "Video Ids", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.FreeForm, Notes = "Comma separated list of video ids." };
			// Caps the raw comma-separated text at 10000 characters; the number of ids is not
			// limited here, because WriteTable batches them.
			pVideoIds.AddValidationRule(new LengthValidationRule(10000));
			pIncludeContentDetails = new ParameterSimple("includeContentDetails") { Label = "Include Content Details", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Boolean, Notes = "Check this to include extra content details e.g. duration. Note this will incur an extra 2 API quota units for each 50 rows returned." };
			pIncludeStatus = new ParameterSimple("includeStatus") { Label = "Include Status", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Boolean, Notes = "Check this to include extra status information e.g. privacyStatus. Note this will incur an extra 2 API quota units for each 50 rows returned." };

			pVideoId = new ParameterSimple("videoId") { Label = "Video Id", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.FreeForm, Notes = "Single video id." };

			pCommentId = new ParameterSimple("commentId") { Label = "Comment Id", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.FreeForm, Notes = "Single comment id." };

			pChannelId = new ParameterSimple("channelId") { Label = "Channel Id", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.FreeForm, Notes = "Single channel id." };
			pChannelIds = new ParameterSimple("channelIds") { Label = "Channel Ids", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.FreeForm, Notes = "Comma separated list of channel ids." };
			pChannelIds.AddValidationRule(new LengthValidationRule(10000));

			pCommentSearchTerms = new ParameterSimple("commentSearchTerms") { Label = "Search Terms", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.FreeForm, Notes = "Filter by the specified search terms." };
			pRegionCode = new ParameterSimple("regionCode") { Label = "Region Code", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.FreeForm, Notes = "An <a href='https://wikipedia.org/wiki/ISO_3166-1_alpha-2' target='_blank'>ISO 3166-1 alpha-2</a> country code." };
			// When the host reports integrated running, the HTML anchor in the note is replaced
			// with plain text and the address in brackets.
			if (HostServices.Environment.IsRunningIntegratedInSense)
			{
				pRegionCode.Notes = "ISO 3166-1 alpha-2 country code. [https://wikipedia.org/wiki/ISO_3166-1_alpha-2]";
			}
			// The rule throws rather than returning a result, and the exception carries the
			// parameter key so the host can point to the field.
			pRegionCode.AddValidationRule(new CustomValidationRule(strValue =>
			{
				if (!IsValid_ISO_3166_1(strValue))
					throw new APIConnectorInvalidParameterException("Please enter a valid 2 letter ISO 3166-1 alpha-2 code.", pRegionCode.Key, this);
			}));
			// Minimum equals pageSize, so an allowed value never asks for less than one full page.
			// The cap counts unique rows, which is why the note calls it approximate.
			pMaxResults = new ParameterSimple("maxResults") { Label = "Max results", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Integer, DefaultValue = "100", Minimum = pageSize, Maximum = 500, Notes = $"Value should be between {pageSize} and {500}. If left blank defaults to {"100"}. Note that this is an approximate value as the API may return duplicates which are removed." };
			// Comment tables also send this value as the per-page maxResults, so the range 1 to
			// 100 bounds both the page size and the total.
			pCommentMaxResults = new ParameterSimple("commentMaxResults") { Label = "Max results", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Integer, DefaultValue = "20", Minimum = 1, Maximum = 100, Notes = $"Value should be between {1} and {100}. If left blank defaults to {"20"}. Note that this is an approximate value as the API may return duplicates which are removed." };
			
			// The connection-check table takes its schema and check from the Google
			// implementation. Its notes embed the revoke address from GetRevokeAccessURL.
			ts.AddTableDefinition("CanAuthenticate")
				.SetIsConnectionCheckTable(OAuth2Implementations.GoogleOAuth2Implementation.CheckAuthTable)
				.SetSchema(OAuth2Implementations.GoogleOAuth2Implementation.CanAuthTableSchema)
				.AsRequired(new ParameterBase[] { pOauthToken })
				.SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

			ts.AddTableDefinition("UserVideos")
				.AsRequired(new ParameterBase[] { pOauthToken })
				.AsOptional(new ParameterBase[] { pQuery, pMaxResults })
				.SetNotes("The authenticated user's videos. " + GetQuotaInfo(100));

			ts.AddTableDefinition("VideoSearch")
				.AsRequired(new ParameterBase[] { pOauthToken, pQuery })
				.AsOptional(new ParameterBase[] { pPublishedAfter, pPublishedBefore, pRegionCode, pMaxResults })
				.SetNotes("Search all videos. " + GetQuotaInfo(100));
			ts.AddTableDefinition("ChannelSearch")
				.AsRequired(new ParameterBase[] { pOauthToken, pQuery })
				.AsOptional(new ParameterBase[] { pPublishedAfter, pPublishedBefore, pRegionCode, pMaxResults })
				.SetNotes("Search all channels. " + GetQuotaInfo(100));

			// Requires explicit ids instead of a query, and its quota note uses 5 units per page.
			// The two optional booleans add parts and columns in WriteTable.
			ts.AddTableDefinition("VideoStatistics")
				.AsRequired(new ParameterBase[] { pOauthToken, pVideoIds })
				.AsOptional(new ParameterBase[] { pIncludeContentDetails, pIncludeStatus })
				.SetNotes("Statistics for a video. " + GetQuotaInfo(5) + "<br /><br />Note that the duration column is an <a href='http://en.wikipedia.org/wiki/ISO_8601#Durations' target='_blank'>ISO 8601 duration</a>.<br /><br />Note that the duration_timespan column is a string representation of a <a href='https://msdn.microsoft.com/en-us/library/ee372286%28v=vs.110%29.aspx#Constant' target='_blank'>TimeSpan</a> [-][d.]hh:mm:ss[.fffffff]");
			ts.AddTableDefinition("ChannelStatistics")
				.AsRequired(new ParameterBase[] { pOauthToken, pChannelIds })
				.SetNotes("Statistics for a channel. " + GetQuotaInfo(3));

			ts.AddTableDefinition("HomePageActivities")
				.AsRequired(new ParameterBase[] { pOauthToken })
				.AsOptional(new ParameterBase[] { pPublishedAfter, pPublishedBefore, pRegionCode, pMaxResults })
				.SetNotes("Activities from home page. " + GetQuotaInfo(5));
			ts.AddTableDefinition("MyActivities")
				.AsRequired(new ParameterBase[] { pOauthToken })
				.AsOptional(new ParameterBase[] { pPublishedAfter, pPublishedBefore, pRegionCode, pMaxResults })
				.SetNotes("Activities from my channel. " + GetQuotaInfo(5));
			ts.AddTableDefinition("ChannelActivities")
				.AsRequired(new ParameterBase[] { pOauthToken, pChannelId })
				.AsOptional(new ParameterBase[] { pPublishedAfter, pPublishedBefore, pRegionCode, pMaxResults })
				.SetNotes("Activities for a specific channel. " + GetQuotaInfo(5));

			// All three comment tables quote a flat 3 units, not a per-page cost, via
			// GetCommentsQuotaInfo.
			ts.AddTableDefinition("VideoComments")
				.AsRequired(new ParameterBase[] { pOauthToken, pVideoId })
				.AsOptional(new ParameterBase[] { pCommentSearchTerms, pCommentMaxResults })
				.SetNotes("List of comments for a video.<br /><br />Note - if comments have been disabled for this video you will receive a 403 error. " + GetCommentsQuotaInfo());
			ts.AddTableDefinition("ChannelComments")
				.AsRequired(new ParameterBase[] { pOauthToken, pChannelId })
				.AsOptional(new ParameterBase[] { pCommentSearchTerms, pCommentMaxResults })
				.SetNotes("List of comments for a channel. " + GetCommentsQuotaInfo());
			ts.AddTableDefinition("CommentResponses")
				.AsRequired(new ParameterBase[] { pOauthToken, pCommentId })
				.AsOptional(new ParameterBase[] { pCommentMaxResults })
				.SetNotes("List of responses to a comment. " + GetCommentsQuotaInfo());
		}

		/// <summary>
		/// Accepts exactly two ASCII letters in either case, so "gb" and "GB" pass while "GBR",
		/// "g1" or one letter fail. It checks the shape only, not whether the code is an assigned
		/// country.
		/// </summary>
		public static bool IsValid_ISO_3166_1(string strValue)
		{
			return System.Text.RegularExpressions.Regex.Match(strValue, "^[a-zA-Z]{2}$").Success;
		}

		/// <summary>
		/// Builds the per-page cost sentence appended to table notes; for example, 100 gives "100
		/// API quota units for each 50 rows".
		/// </summary>
		private string GetQuotaInfo(int quotaCost)
		{
			return $"This will use {quotaCost} API quota units for each {pageSize} rows returned. See <a href='https://developers.google.com/youtube/v3/getting-started#quota' target='_blank'>this page</a> for more details on the YouTube API quota.";
		}

		/// <summary>
		/// Tables named here skip the missing-refresh-token check in onRequestTable.
		/// </summary>
		private static readonly IEnumerable<string> notImplementedTableNames = new List<string>(){"OtherData"};

		/// <summary>
		/// Entry point for every table request: it validates parameters, gathers inputs, checks
		/// authentication, then hands off to WriteTable.
		/// </summary>
		public override void onRequestTable(RequestPackage r)
		{
			var inputs = new Inputs();
			// The parameter objects are instance fields shared between requests. Their values are
			// therefore copied into this request's own Inputs inside the callback, and later code
			// reads only from inputs.
			tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
			{
				inputs.query = pQuery.CurrentValue;
				inputs.publishedBefore = pPublishedBefore.CurrentValueAsDate();
				inputs.publishedAfter = pPublishedAfter.CurrentValueAsDate();
				inputs.refresh_token = pOauthToken.refresh_token;
				inputs.videoIds = pVideoIds.CurrentValue;
				inputs.includeContentDetails = pIncludeContentDetails.CurrentValueAsBool();
				inputs.includeStatus = pIncludeStatus.CurrentValueAsBool();
				inputs.videoId = pVideoId.CurrentValue;
				inputs.commentId = pCommentId.CurrentValue;
				inputs.channelId = pChannelId.CurrentValue;
				inputs.channelIds = pChannelIds.CurrentValue;
				inputs.regionCode = pRegionCode.CurrentValue;
				inputs.maxResults = pMaxResults.CurrentValueAsInt();
				inputs.commentSearchTerms = pCommentSearchTerms.CurrentValue;
				inputs.commentMaxResults = pCommentMaxResults.CurrentValueAsInt();
			});
			// Only tables whose definition includes the token parameter are checked. An empty or
			// null refresh token shows a balloon message and then stops the request with an
			// exception before any API call is made.
			if (tableSet.ContainsTableAndParameter(r.TableName, pOauthToken))
			{
				if (string.IsNullOrEmpty(inputs.refresh_token) && !notImplementedTableNames.Contains(r.TableName))
				{
					HostServices.AttemptToShowUserBalloon(Name + " not authenticated.");
					throw new APIConnectorException("No refresh_token found for " + Name, this);
				}
			}

			WriteTable(r, r.TableName, inputs);
		}

		/// <summary>
		/// Maps a table name to an endpoint, query parameters, an item XPath, column selectors and
		/// a de-duplication key. Unknown names throw an unsupported-table exception.
		/// </summary>
		private void WriteTable(RequestPackage r, string tbl, Inputs inputs)
		{
			switch (tbl)
			{
				case "CanAuthenticate":
					using (var dt = _oauth2Implementation.GetAuthCheckTable(inputs.refresh_token, DataHelper, Logger))
					{
						r.WriteSingle(dt);
					}
					break;
				case "UserVideos":
				{
					// The request asks for the API page size, while inputs.maxResults separately
					// caps the total rows the paging loop keeps.
					var param = Param.Get(
						new Param("part", "id,snippet"),
						new Param("forMine", "true"),
						new Param("type", "video"),
						new Param("q", inputs.query),
						new Param("maxResults", $"{pageSize}"));
					var startUrl = $"https://www.googleapis.com/youtube/v3/search{param}";
					// Rows are de-duplicated on id/videoId, so a video repeated on a later page is
					// written once.
					WriteLoopedTable(startUrl, inputs.refresh_token, r, "//items", SELS_V3.YT_searchVideos, "id/videoId", inputs.maxResults);
					break;
				}
				case "VideoSearch":
				{
					var param = Param.Get(
						new Param("part", "id,snippet"),
						new Param("type", "video"),
						new Param("q", inputs.query),
						new Param("publishedAfter", inputs.publishedAfter.ToRFC3339DateTime()),
						new Param("publishedBefore", inputs.publishedBefore.ToRFC3339DateTime()),
						new Param("regionCode", inputs.regionCode),
						new Param("maxResults", $"{pageSize}"));
					var startUrl = $"https://www.googleapis.com/youtube/v3/search{param}";
					WriteLoopedTable(startUrl, inputs.refresh_token, r, "//items", SELS_V3.YT_searchVideos, "id/videoId", inputs.maxResults);
					break;
				}
				case "ChannelSearch":
				{
					var param = Param.Get(
						new Param("part", "id,snippet"),
						new Param("type", "channel"),
						new Param("q", inputs.query),
						new Param("publishedAfter", inputs.publishedAfter.ToRFC3339DateTime()),
						new Param("publishedBefore", inputs.publishedBefore.ToRFC3339DateTime()),
						new Param("regionCode", inputs.regionCode),
						new Param("maxResults", $"{pageSize}"));
					var startUrl = $"https://www.googleapis.com/youtube/v3/search{param}";
					// Channel results are keyed on id/channelId instead of the video id.
					WriteLoopedTable(startUrl, inputs.refresh_token, r, "//items", SELS_V3.YT_searchChannels, "id/channelId", inputs.maxResults);
					break;
				}
				case "VideoStatistics":
				{
					// Parts and selectors grow together, so each optional part adds its columns.
					// For example, both flags give "id,snippet,statistics,contentDetails,status"
					// and three selector groups.
					var part = "id,snippet,statistics";
					var sels = new List<Selector>(SELS_V3.YT_videoStatistics);
					if (inputs.includeContentDetails)
					{
						part += ",contentDetails";
						sels.AddRange(SELS_V3.YT_videoStatisticsContentDetails);
					}
					if (inputs.includeStatus)
					{
						part += ",status";
						sels.AddRange(SELS_V3.YT_videoStatisticsStatus);
					}

					// RemoveEmptyEntries drops blanks, so "a,,b," yields two ids. Entries are not
					// trimmed, so " b" keeps its leading space.
					var videoIds = inputs.videoIds.Split(new []{','}, StringSplitOptions.RemoveEmptyEntries).ToList();
					// A single checker, row total and page counter are shared across all id
					// batches. Duplicates are removed across batches, and page numbers in progress
					// and tracking keep counting up.
					var columnValueChecker = new ColumnValueChecker("id");
					int totalRows = 0, currentPage = 1;
					// Each group from Util.GetSubLists(videoIds, pageSize) becomes one request
					// whose id parameter is the group joined with commas.
					foreach (var ids in Util.GetSubLists(videoIds, pageSize))
					{
						var param = Param.Get(
							new Param("part", part),
							new Param("id", string.Join(",", ids)));
						var startUrl = $"https://www.googleapis.com/youtube/v3/videos{param}";
						// Passes no row cap, so each batch ends only when the API returns no next
						// page token or no new unique rows.
						WriteLoopedTable(columnValueChecker, ref totalRows, ref currentPage, startUrl, inputs.refresh_token, r, "//items", sels, null);
					}
					break;
				}
				case "ChannelStatistics":
				{
					var part = "statistics";
					var sels = new List<Selector>(SELS_V3.YT_channelStatistics);

					var channelIds = inputs.channelIds.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
					var columnValueChecker = new ColumnValueChecker("id");
					int totalRows = 0, currentPage = 1;
					foreach (var ids in Util.GetSubLists(channelIds, pageSize))
					{
						var param = Param.Get(
							new Param("part", part),
							new Param("id", string.Join(",", ids)));
						var startUrl = $"https://www.googleapis.com/youtube/v3/channels{param}";
						WriteLoopedTable(columnValueChecker, ref totalRows, ref currentPage, startUrl, inputs.refresh_token, r, "//items", sels, null);
					}
					break;
				}
				// The three activities tables differ only in the filter parameter: home, mine or
				// channelId. They share selectors and the "id" key.
				case "HomePageActivities":
				{
					var param = Param.Get(
						new Param("part", "id,snippet,contentDetails"),
						new Param("home", "true"),
						new Param("publishedAfter", inputs.publishedAfter.ToRFC3339DateTime()),
						new Param("publishedBefore", inputs.publishedBefore.ToRFC3339DateTime()),
						new Param("regionCode", inputs.regionCode),
						new Param("maxResults", $"{pageSize}"));
					var startUrl = $"https://www.googleapis.com/youtube/v3/activities{param}";
					WriteLoopedTable(startUrl, inputs.refresh_token, r, "//items", SELS_V3.YT_activities, "id", inputs.maxResults);
					break;
				}
				case "MyActivities":
				{
					var param = Param.Get(
						new Param("part", "id,snippet,contentDetails"),
						new Param("mine", "true"),
						new Param("publishedAfter", inputs.publishedAfter.ToRFC3339DateTime()),
						new Param("publishedBefore", inputs.publishedBefore.ToRFC3339DateTime()),
						new Param("regionCode", inputs.regionCode),
						new Param("maxResults", $"{pageSize}"));
					var startUrl = $"https://www.googleapis.com/youtube/v3/activities{param}";
					WriteLoopedTable(startUrl, inputs.refresh_token, r, "//items", SELS_V3.YT_activities, "id", inputs.maxResults);
					break;
				}
				case "ChannelActivities":
				{
					var param = Param.Get(
						new Param("part", "id,snippet,contentDetails"),
						new Param("channelId", inputs.channelId),
						new Param("publishedAfter", inputs.publishedAfter.ToRFC3339DateTime()),
						new Param("publishedBefore", inputs.publishedBefore.ToRFC3339DateTime()),
						new Param("regionCode", inputs.regionCode),
						new Param("maxResults", $"{pageSize}"));
					var startUrl = $"https://www.googleapis.com/youtube/v3/activities{param}";
					WriteLoopedTable(startUrl, inputs.refresh_token, r, "//items", SELS_V3.YT_activities, "id", inputs.maxResults);
					break;
				}
				case "VideoComments":
				{
					// Unlike the search tables, the per-page maxResults here is the user's comment
					// cap. With the default 20, the first page usually fills the cap and the loop
					// stops after one request.
					var param = Param.Get(
						new Param("part", "snippet"), 
						new Param("videoId", inputs.videoId), 
						new Param("searchTerms", inputs.commentSearchTerms), 
						new Param("maxResults", $"{inputs.commentMaxResults}"));
					var startUrl = $"https://www.googleapis.com/youtube/v3/commentThreads{param}";
					WriteLoopedTable(startUrl, inputs.refresh_token, r, "//items", SELS_V3.YT_comments, "id", inputs.commentMaxResults);
					break;
				}
				case "ChannelComments":
				{
					var param = Param.Get(
						new Param("part", "snippet"), 
						new Param("channelId", inputs.channelId), 
						new Param("searchTerms", inputs.commentSearchTerms), 
						new Param("maxResults", $"{inputs.commentMaxResults}"));
					var startUrl = $"https://www.googleapis.com/youtube/v3/commentThreads{param}";
					WriteLoopedTable(startUrl, inputs.refresh_token, r, "//items", SELS_V3.YT_comments, "id", inputs.commentMaxResults);
					break;
				}
				case "CommentResponses":
				{
					var param = Param.Get(
						new Param("part", "replies"), 
						new Param("id", inputs.commentId), 
						new Param("maxResults", $"{inputs.commentMaxResults}"));
					var startUrl = $"https://www.googleapis.com/youtube/v3/commentThreads{param}";
					// Replies are nested inside each thread item, so the XPath selects the comment
					// nodes under replies instead of the thread items.
					WriteLoopedTable(startUrl, inputs.refresh_token, r, "//items/replies/comments", SELS_V3.YT_commentResponses, "id", inputs.commentMaxResults);
					break;
				}
				default:
					throw new APIConnectorUnsupportedTableException(this, tbl);
			}
		}

		/// <summary>
		/// Convenience overload for single-URL tables: it starts a fresh checker, zero rows and
		/// page 1, then delegates to the paging loop.
		/// </summary>
		private void WriteLoopedTable(string startUrl, string refreshToken, RequestPackage r, string nodeXPath, List<Selector> sels, string uniqueColumnXPath, int? maxResults)
		{
			var columnValueChecker = new ColumnValueChecker(uniqueColumnXPath);
			int totalRows = 0, currentPage = 1;
			WriteLoopedTable(columnValueChecker, ref totalRows, ref currentPage, startUrl, refreshToken, r, nodeXPath, sels, maxResults);
		}

		/// <summary>
		/// totalRows and currentPage are by ref so callers looping over several start URLs keep one
		/// running count. maxResults null means no cap; paging then stops only on a missing token,
		/// an empty page or cancellation.
		/// </summary>
		private void WriteLoopedTable(ColumnValueChecker columnValueChecker, ref int totalRows, ref int currentPage, string startUrl, string refreshToken, RequestPackage r, string nodeXPath, List<Selector> sels, int? maxResults)
		{
			var url = startUrl;
			// The cap is compared against unique rows kept so far, not rows received.
			while (null != url && (!maxResults.HasValue || totalRows < maxResults))
			{
				var response = _httpGAPI.GetWithRefreshToken(url, refreshToken,TrackingInfo.TableAndPage(r.TableName, currentPage)).ReadString();
				// Checked straight after the network call, so a cancelled request neither parses
				// nor writes that page.
				if (r.Progress.Cancelled) break;
				var doc = DataHelper.ConvertJsonToXml(response);
				var nodes = doc.SelectNodes(nodeXPath);
				var originalCount = nodes.Count;
				if (maxResults.HasValue)
				{
					// Trims the page so the cap is not overshot. For example, with cap 100, a
					// first page of 50 with 2 duplicates keeps 48. The second page keeps 50,
					// giving 98, and a third page examines only min(50, 2) = 2 nodes.
					originalCount = Math.Min(originalCount, maxResults.Value - totalRows);
				}
				var uniqueNodes = new List<XmlNode>();
				var nonUniqueNodes = 0;
				for (var i = 0; i < originalCount; i++)
				{
					var node = nodes.Item(i);
					// The checker keeps the key values it has seen, so a node is dropped when its
					// key appeared on any earlier page in this run.
					if (columnValueChecker.IsUnique(node))
					{
						uniqueNodes.Add(node);
					}
					else
					{
						nonUniqueNodes++;
					}
				}
				totalRows += uniqueNodes.Count;

				if (maxResults.HasValue)
				{
					// The API's totalResults, when present, is capped at maxResults for the
					// progress denominator. For example, a reported 1000000 with cap 100 shows "of
					// 100"; if the node is absent, the cap itself is used.
					var totalResultsNode = doc.SelectSingleNode("//pageInfo/totalResults");
					int totalResults;
					if (totalResultsNode == null)
						totalResults = maxResults.Value;
					else
					{
						var totalResultsFromAPI = Int32.Parse(totalResultsNode.InnerText);
						totalResults = Math.Min(maxResults.Value, totalResultsFromAPI);
					}
					// currentPage++ increments after the message is built, so the next request is
					// tracked under the next page number.
					r.Progress.Set(totalResults, totalRows, $"Retrieving page {currentPage++} of results ({totalRows} of {totalResults})");
				}
				else
				{
					// With no cap the total is unknown, so 0 is passed as the progress maximum.
					r.Progress.Set(0, totalRows, $"Retrieving page {currentPage++} of results ({totalRows})");
				}
				if (r.Progress.Cancelled) break;

				// Each page is converted and written at once, so rows reach the request as pages
				// arrive rather than all at the end.
				using (var dt = DataHelper.ConvertToDataTable(uniqueNodes, sels))
				{
					r.Write(dt);
				}
				// Stops when a page adds nothing new, so a page that repeats only seen rows, or an
				// empty page, ends paging even if a token is present.
				if (r.Progress.Cancelled || uniqueNodes.Count == 0)
				{
					break;
				}

				var nextPageTokenNode = doc.SelectSingleNode("//nextPageToken");
				if (nextPageTokenNode != null && !String.IsNullOrEmpty(nextPageTokenNode.InnerText))
				{
					// The token is appended to startUrl, not to the current url, so each request
					// carries exactly one pageToken.
					url = startUrl + "&pageToken=" + nextPageTokenNode.InnerText;
				}
				else
				{
					url = null;
				}
			}
		}

		/// <summary>
		/// A per-request snapshot of parameter values, filled inside the validation callback so
		/// later steps do not touch the shared parameter objects.
		/// </summary>
		private class Inputs
		{
			internal string query;
			internal string refresh_token;
			internal string videoIds;
			internal string videoId;
			internal string commentId;
			internal string channelId;
			internal string channelIds;
			internal string commentSearchTerms;
			internal string regionCode;
			internal bool includeContentDetails;
			internal bool includeStatus;
			internal DateTime? publishedBefore;
			internal DateTime? publishedAfter;
			/// <summary>
			/// Nullable because an integer parameter can be blank; a null cap makes the paging loop
			/// run until the pages end.
			/// </summary>
			internal int? maxResults;
			internal int? commentMaxResults;
		}

		/// <summary>
		/// Only for columns whose selector in this table is a Timestamp, two derived fields are
		/// offered. One joins characters 1 to 10 and 12 to 19 of the value with a space, skipping
		/// the separator at position 11, to parse as a timestamp. The other keeps the first 10
		/// characters as a date. Any other column returns null.
		/// </summary>
		public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
		{
			if (SELS_V3.TableToSelector.ContainsKey(tableName) && SELS_V3.TableToSelector[tableName].SingleOrDefault(x => x.Name == columnName && x.Type == eDataType.Timestamp) != null)
			{
				return new string[] {
					GetAdditionalFieldsHelper.Timestamp($"left({columnName}, 10) & ' ' & mid({columnName}, 12, 8)", "YYYY-MM-DD hh:mm:ss", qualifier, columnName),
					GetAdditionalFieldsHelper.Date($"left({columnName}, 10)", "YYYY-MM-DD", qualifier, columnName),
				};
			}
			return null;
		}

		public override IRequiredPermissions GetRequiredPermissions()
		{
			// Permission hosts are the OAuth addresses with duplicates removed, plus the YouTube
			// API base added only when it is not already listed.
			return new SimpleRequiredPermissionsList(_oauth2Implementation.GetOAuthUrls().Distinct().ToArray()).AddIfNotPresent("https://www.googleapis.com/youtube/v3");
		}

		public override IEnumerable<UsefulLink> GetAPIChangeLog()
		{
			return UsefulLink.Single("YouTube revision history", "https://developers.google.com/youtube/v3/revision_history", null);
		}

		public override IEnumerable<UsefulLink> GetAPIDocs()
		{
			return UsefulLink.Single("YouTube API docs", "https://developers.google.com/youtube/v3/", null);
		}

		public override IEnumerable<UsefulLink> GetAPIStatusPage()
		{
			// Returns an empty sequence instead of null, so callers can enumerate without a check.
			return Enumerable.Empty<UsefulLink>();
		}

		public override string GetRevokeAccessURL()
		{
			// Shared with the CanAuthenticate notes, which are built from this method's result.
			return OAuth2Implementations.GoogleOAuth2Implementation.OAUTH_REVOKE_URL;
		}

		public override string GetRSSFeedForAPI()
		{
			return "https://developers.google.com/youtube/v3/feeds/data-api-revision-history.xml";
		}

		private string GetCommentsQuotaInfo()
		{
			// A fixed cost sentence, not scaled by page count like GetQuotaInfo.
			return "This will use 3 API quota units. See <a href='https://developers.google.com/youtube/v3/getting-started#quota' target='_blank'>this page</a> for more details on the YouTube API quota.";
		}

		public override IEnumerable<UsefulLink> GetAPITermsOfUse()
		{
			// A one-item list; unlike the other link methods it passes an empty string, not null,
			// as the third argument.
			return new List<UsefulLink>
			{
				new UsefulLink("Terms of Service", "https://developers.google.com/youtube/terms", "")
			};
		}

		public override ePriceBand GetPriceBand()
		{
			return ePriceBand.ABOVE_H;
		}

		public override string LefAttributeName => "YOUTUBE";
	}
}
