using System;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorEngine.OAuth.OAuth2
{
	// OAuth2 token - with only an access token
	// this class is thread safe because it doesn't hold internal state until it delegates to the a 
	// specific instance where it first takes a lock
	internal class OAuth2APIHelper : IOAuth2APIHelper
	{
		protected readonly ISettingsStorer _settings;
		protected readonly IAPIUsageTracker _tracker;
		//the helper for fetching the token (possibly with a refresh token)
		protected readonly IHttpHelper _httpForTokenMgt;
		//the helper to make requests to the data api
		protected readonly IHttpHelper _httpData;
		protected readonly IEncryptor _encryptor;
		protected readonly ILogger _logger;


		//state
		private string _parameterNameForUrl; //if required.. eg &access_token=
		public event EventHandler<HttpHelperBeforeRequestEventArgs> ConfigureRequest;
		private eOAuth2AccessTokenPlacement _oAuth2AccessTokenPlacement = eOAuth2AccessTokenPlacement.AuthorizationHeaderBearerToken;


		internal OAuth2APIHelper(IAPIConnectorServices host)
		{
			_tracker = host.APICallTracker;
			_settings = host.Settings;
			_logger = host.Logger;
			_encryptor = host.Encryptor;

			_httpForTokenMgt = host.GetHttpHelper();
			// Null retry waits on both helpers; token calls and data calls are made once, with no
			// retry delays.
			_httpForTokenMgt.RequestRetryWaits = null;
			// Every request made through the token helper is sent form-encoded, whatever the
			// caller supplies.
			_httpForTokenMgt.ConfigureRequest += (_, e) => { e.WebRequest.ContentType = "application/x-www-form-urlencoded"; }; //required for token mgt - might be better if this is supplied by a delegate later on

			_httpData = host.GetHttpHelper();
			_httpData.ConfigureRequest += _httpData_ConfigureRequest;
			_httpData.RequestRetryWaits = null;
	
		}


		public void SetAccessTokenMode(eOAuth2AccessTokenPlacement accessTokenPlacement, string parameterNameForUrl = "access_token")
		{
			_oAuth2AccessTokenPlacement = accessTokenPlacement;
			_parameterNameForUrl = parameterNameForUrl;
		}



		/// <summary>
		/// Runs before each data request. It reads the access token from the RequestState passed to
		/// MakeRequest, so requests made straight on UnderlyingHttpHelper without that state do not
		/// get the token.
		/// </summary>
		private void _httpData_ConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
		{
			var state = e.State as RequestState;
			if (state != null)
			switch (_oAuth2AccessTokenPlacement)
			{
				case eOAuth2AccessTokenPlacement.AuthorizationHeaderBearerToken:
					e.WebRequest.Headers["Authorization"] = $"Bearer {state.access_token}";
					break;
				case eOAuth2AccessTokenPlacement.AuthorizationHeader_OAuthAccessTokenToken:
					e.WebRequest.Headers["Authorization"] = $"OAuth {state.access_token}";
					break;
				// For QueryStringToken the token is already in the URL by the time this runs, so
				// no header is set.
				default: //querystring is never handled by the ConfigureRequest parameter as it has to have the parameter added to the url prior to making the request.
					break;
			}

			// Subscribers see the caller's own state object, not the internal RequestState.
			ConfigureRequest?.Invoke(this, new HttpHelperBeforeRequestEventArgs(e.WebRequest, e.AttemptNumber, state?.ExternalState));
		}

		public IHttpHelper UnderlyingHttpHelper { get { return _httpData; } }


		//one with no data...
		public IHttpHelperBasicResponse GetWithAccessToken(string url, string accessToken, TrackingInfo trackingInfo)
		{
			// Here an empty string is the state and null the body; the overload below swaps them.
			return RequestWithAccessToken(eHTTPMethod.GET,
				                                 url,
				                                 accessToken,
													null,
				                                 "",
												 trackingInfo);
		}

		public IHttpHelperBasicResponse RequestWithAccessToken(eHTTPMethod method, string url, string accessToken, TrackingInfo trackingInfo)
		{
			return RequestWithAccessToken(method,
				                                 url,
				                                 accessToken,
				                                 "",
				                                 null,
												 trackingInfo);
		}

		// eg to call web requests with just an access_token value
		public IHttpHelperBasicResponse RequestWithAccessToken(eHTTPMethod method, string url, string accessToken, object enclosedEntity, object state, TrackingInfo trackingInfo)
		{
			//if the access token is meant to be a request parameter, go get it now...
			if (_oAuth2AccessTokenPlacement == eOAuth2AccessTokenPlacement.QueryStringToken)
			{
				var parmPair = $"{_parameterNameForUrl}={accessToken}";
				var separator = url.Contains("?") ? "&" : "?";
				url = $"{url}{separator}{parmPair}";
			}

			// The time is taken before the request, so the tracked call is stamped with its start
			// time. It is tracked only after MakeRequest returns, so a call that throws is not
			// tracked.
			var tracking = DateTime.Now;
			var fetched = _httpData.MakeRequest(method, url, enclosedEntity, new RequestState
																				  {
																					  access_token = accessToken,
																					  ExternalState = state,
							});
			_tracker.TrackAPICall(tracking, trackingInfo);

			return fetched;
		}

		//state passed in
		private class RequestState
		{
			internal object ExternalState;
			internal string access_token;
		}
	}
}
