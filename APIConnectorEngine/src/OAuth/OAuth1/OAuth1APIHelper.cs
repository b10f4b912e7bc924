/*
 * Sends OAuth1 requests through an implementation that builds the request from the method, the
 * bare URL, the query parameters, the body and the token pair. The first overload splits a full
 * URL into its bare form and decoded query parameters and then hands off to the second. The second
 * builds the request, lets an injected interceptor answer in place of the network, sends the
 * request, records usage and wraps the response.
 */
using System.Net;
using APIConnectorEngine.Dalnebex;
using APIConnectorInterfaces;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth1;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using System;
using System.Collections.Generic;
using APIConnectorInterfaces.Helpers;

namespace APIConnectorEngine.OAuth.OAuth1
{
	public class OAuth1APIHelper : IOAuth1APIHelper
	{
		private readonly IOAuth1Implementation _impl;
		private readonly IAPIUsageTracker _tracker;

		public OAuth1APIHelper(IOAuth1Implementation impl, IAPIUsageTracker tracker = null)
		{
			_tracker = tracker;
			_impl = impl;
		}


		public IHttpHelperBasicResponse MakeRequest(eHTTPMethod method, string urlWithQueryParams, string token, string tokenSecret, object enclosedEntityEgPost, TrackingInfo trackingInfo)
		{
			var uri = new Uri(urlWithQueryParams);
			var bareUrl = $"{uri.Scheme}://{uri.Host}{uri.LocalPath}";
			var queryParms = Web.ParseQueryString(uri.Query, false).EXT_ToDictionary();
			// The interface cast dispatches to the dictionary overload below.
			return ((IOAuth1APIHelper)this).MakeRequest(method, bareUrl, token, tokenSecret, queryParms, enclosedEntityEgPost, trackingInfo);
		}

		public IHttpHelperBasicResponse MakeRequest(eHTTPMethod method, string urlWithoutQueryParams, string token, string tokenSecret, IDictionary<string,string> unencodedUrlParams, object enclosedEntityEgPost, TrackingInfo trackingInfo)
		{
			var tracking = DateTime.Now;
			var request = _impl.CreateRequest(method.ToString(), urlWithoutQueryParams, unencodedUrlParams, enclosedEntityEgPost, token, tokenSecret);

			//special interception logic if required
			var test = Injected.ApiRequestInterceptor?.OnBeforeRunningHTTPRequest(method, $"{urlWithoutQueryParams}?", enclosedEntityEgPost, null, request, 1);
			// A non-null interceptor result is returned as-is, so nothing is sent, nothing is
			// tracked and the after-hook is not called.
			if (test != null)
			{
				return test;
			}

			// Any exception from GetResponse propagates, so a call is tracked only once a response
			// has arrived.
			var response = request.GetResponse();

				if (_tracker !=null)
				{
					_tracker.TrackAPICall(tracking, trackingInfo);
				}

				var wrappedResponse = new HttpHelperBasicResponse(response, request.CookieContainer);

			//special interception logic if required
			Injected.ApiRequestInterceptor?.OnAfterRunningHTTPRequest(method, $"{urlWithoutQueryParams}?", enclosedEntityEgPost, null, 1, wrappedResponse);

			return wrappedResponse;
		}
	}
}
