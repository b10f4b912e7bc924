/*
 * Exposes Google Calendar v3 data as four named tables that the host asks for through
 * onRequestTable. PopulateTableSet must run first, because it builds the OAuth2 implementation,
 * the refresh-token API helper and the parameters that onRequestTable and GetRequiredPermissions
 * later read. Each request snapshots the parameter values and checks that a refresh token exists.
 * It then fetches JSON, converts it to XML and maps the selected nodes to a DataTable written back
 * to the request. The Events table follows nextPageToken links and writes one DataTable per page.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace GoogleCalendarConnector
{
	class GoogleCalendarConnector : APIConnectorBase
	{
		public override string Name { get { return "Garvovex Google Calendar Connector"; } }
		public override string HelpUrl { get { return ConvertHelpIdToURL("helpid:Google_calendar_connector"); } }
		public override string APIVersion { get { return "v3"; } }

		/// <summary>
		/// These fields are set in PopulateTableSet and shared by every later table request, so
		/// they are null until that method has run.
		/// </summary>
		private ParameterSimple pCalendarName, pEventId;
		private IOAuth2WithRefreshTokenAPIHelper _oauth2APIHelper;
		private ParameterOAuth2Token pOAuth2;
		private GoogleOAuth2Implementation _oauth2Implementation;

		protected override void PopulateTableSet(TableSet ts)
		{
			var cfg = new ExternalConfigWrapper(HostServices.Environment.ExternalConfig);
			// External config is used only when all of its OAuth2 values are present, and only
			// that branch passes a redirect URL to the implementation.
			if (cfg.AreAllOAuth2ValuesPresent())
			{
				_oauth2Implementation = new GoogleOAuth2Implementation(HostServices.APICallTracker, cfg.CLIENT_ID, cfg.CLIENT_SECRET, "email profile https://www.googleapis.com/auth/calendar.readonly https://www.googleapis.com/auth/calendar", cfg.REDIRECT_URL);           
			}
			else
			{
				// Without complete external config, the client id and secret come from encrypted
				// values held in the connector, and no redirect URL is given.
				var clientId = Encryptor.Decrypt("ENCRYPTED_CLIENT_ID_PLACEHOLDER");
				var clientSecret = Encryptor.Decrypt("ENCRYPTED_CLIENT_SECRET_PLACEHOLDER");
				_oauth2Implementation = new GoogleOAuth2Implementation(HostServices.APICallTracker, clientId, clientSecret, "email profile https://www.googleapis.com/auth/calendar.readonly https://www.googleapis.com/auth/calendar");				
			}

			pOAuth2 = new ParameterOAuth2Token(_oauth2Implementation);
			_oauth2APIHelper = HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2Implementation);

			// Both parameters are mandatory single values, but they are only required by the
			// tables that list them below.
			pCalendarName = new ParameterSimple("calendarName") { Label = "Calendar Name", Notes = "", Type = eInputParameterType.MandatorySingle };
			pEventId = new ParameterSimple("eventId") { Label = "Event ID", Notes = "", Type = eInputParameterType.MandatorySingle };

			// CanAuthenticate is the connection-check table, and its notes embed the URL from
			// GetRevokeAccessURL.
			ts.AddTableDefinition("CanAuthenticate")
				.SetIsConnectionCheckTable(GoogleOAuth2Implementation.CheckAuthTable)
				.SetSchema(GoogleOAuth2Implementation.CanAuthTableSchema)
				.AsRequired(pOAuth2)
				.SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

			ts.AddTableDefinition("CalendarList")
				.AsRequired(pOAuth2);

			ts.AddTableDefinition("Events")
				.AsRequired(pOAuth2, pCalendarName);

			ts.AddTableDefinition("EventAttendees")
				.AsRequired(pOAuth2, pCalendarName, pEventId);
		}

		public override void onRequestTable(RequestPackage r)
		{
			var inputs = new Inputs();
			// The values are copied into a local Inputs inside the callback, so the rest of the
			// method works from one consistent snapshot rather than the shared parameter objects.
			tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () => 
			{
				inputs.refresh_token = pOAuth2.refresh_token;
				inputs.calName = pCalendarName.CurrentValue;
				inputs.eventId = pEventId.CurrentValue;
			});

			// A missing token only matters for tables that require pOAuth2. CanAuthenticate goes
			// on past the balloon so its check table can report the failure instead of throwing.
			if (string.IsNullOrEmpty(inputs.refresh_token)
				&& tableSet.ContainsTableAndParameter(r.TableName, pOAuth2))
			{
				HostServices.AttemptToShowUserBalloon(Name + " not authenticated.");
				if (!r.TableName.EXT_AreSameLetters("CanAuthenticate")) { throw new APIConnectorException(string.Format("No refresh_token found for {0}", Name), this); }
			}

			XmlDocument doc = null;
			switch (r.TableName)
			{
				case "CanAuthenticate":
					r.WriteSingle(_oauth2Implementation.GetAuthCheckTable(inputs.refresh_token, DataHelper, Logger));
					break;
				case "CalendarList":
					var calResponse = _oauth2APIHelper.GetWithRefreshToken
						("https://www.googleapis.com/calendar/v3/users/me/calendarList", 
						inputs.refresh_token, 
						TrackingInfo.Table(r.TableName))
						.ReadString();
					doc = DataHelper.ConvertJsonToXml(calResponse);

					// "//items" matches items elements at any depth of the converted response, and
					// each match becomes one row.
					var calNodes = doc.SelectNodes(@"//items");
					using (DataTable dtCal = DataHelper.ConvertToDataTable(calNodes, SELS.CALENDAR))
					{
						r.WriteSingle(dtCal);
					}
					break;
				case "Events":
					// The calendar id is URL-encoded before it goes into the path, so an id such
					// as "My Cal" becomes "My+Cal".
					var pagedUrl = System.Web.HttpUtility.UrlEncode(inputs.calName);
					var eventsResponse = _oauth2APIHelper.GetWithRefreshToken
						("https://www.googleapis.com/calendar/v3/calendars/" + pagedUrl + "/events",
						inputs.refresh_token, 
						TrackingInfo.TableAndPage(r.TableName, 1))
						.ReadString();
					doc = DataHelper.ConvertJsonToXml(eventsResponse);

					var evNodes = doc.SelectNodes(@"//items");
					using (DataTable dtEv1 = DataHelper.ConvertToDataTable(evNodes, SELS.EVENTS))
					{
						r.Write(dtEv1);
					}

					// paginating...
					int page = 2;

					// The loop relies on nextPageToken sitting directly under the DATA root. A
					// response without it ends the paging.
					var nextPageNode = doc.SelectSingleNode(@"DATA/nextPageToken");
					while (nextPageNode != null)
					{
						eventsResponse = _oauth2APIHelper.GetWithRefreshToken
							("https://www.googleapis.com/calendar/v3/calendars/" + pagedUrl + "/events?pageToken=" + nextPageNode.InnerText,
							inputs.refresh_token,
							TrackingInfo.TableAndPage(r.TableName, page))
							.ReadString();
						doc = DataHelper.ConvertJsonToXml(eventsResponse);
						nextPageNode = doc.SelectSingleNode(@"DATA/nextPageToken");
						// On the first loop pass the progress text reads "Downloading page 2", and
						// page then becomes 3 for the next tracking call.
						r.Progress.Set(0, 0, "Downloading page " + page++);

						// Cancellation is checked after a page is fetched but before it is
						// written, so that page's rows are not output.
						if (r.Progress.Cancelled) break;

						evNodes = doc.SelectNodes(@"//items");
						using (DataTable dtEv = DataHelper.ConvertToDataTable(evNodes, SELS.EVENTS))
						{
							r.Write(dtEv);
						}
					}
					break;
				case "EventAttendees":
					var eventDetailResponse = _oauth2APIHelper.GetWithRefreshToken
						("https://www.googleapis.com/calendar/v3/calendars/" + System.Web.HttpUtility.UrlEncode(inputs.calName) + "/events/" + inputs.eventId,
						inputs.refresh_token,
						TrackingInfo.TableAndPage(r.TableName, 1))
						.ReadString();
					doc = DataHelper.ConvertJsonToXml(eventDetailResponse);
					// Only attendees directly under the root of the single-event response are
					// selected, giving one table for one event.
					var attNodes = doc.SelectNodes(@"DATA/attendees");
					using (DataTable dtAtt = DataHelper.ConvertToDataTable(attNodes, SELS.EVENT_ATTENDEES))
					{
						r.WriteSingle(dtAtt);
					}

					break;
			}
		}

		/// <summary>
		/// Holds the per-request snapshot filled inside the thread-safe parameter update.
		/// </summary>
		class Inputs
		{
			internal string refresh_token;
			internal string calName;
			internal string eventId;
		}

		public override IRequiredPermissions GetRequiredPermissions()
        {
            // The permission list is the OAuth URLs plus the Calendar API base, and the base is
            // added only if it is not already listed.
            return new SimpleRequiredPermissionsList(_oauth2Implementation.GetOAuthUrls().ToArray()).AddIfNotPresent("https://www.googleapis.com/calendar/v3/");
        }

        public override IEnumerable<UsefulLink> GetAPIStatusPage()
		{
			return UsefulLink.Single("Google Apps Status Dashboard", "http://www.google.com/appsstatus");
		}

		public override IEnumerable<UsefulLink> GetAPIDocs()
		{
			return UsefulLink.Single("Google Calendar API Docs", "https://developers.google.com/google-apps/calendar/");
		}

		public override IEnumerable<UsefulLink> GetAPITermsOfUse()
		{
			return UsefulLink.Single("Google Calendar API Terms of Service", "https://developers.google.com/google-apps/calendar/terms");
		}


		public override string GetRevokeAccessURL()
		{
			return GoogleOAuth2Implementation.OAUTH_REVOKE_URL;
		}

		public override ePriceBand GetPriceBand()
		{
			return ePriceBand.Free;
		}
	}
}
