/*
 * Adds string-returning GET and POST shortcuts to the OAuth1 helper, each passing the token and
 * token secret from the Inputs along with the tracking information. GET comes in two forms: one
 * takes a url whose query is already built, the other a bare url plus a map of unencoded
 * parameters. Each call returns the whole response body read as a string. A debug-only routine
 * prints the rate-limit headers and the reset time in UTC to the console.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth1;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using static TwitterConnector;

/// <summary>
/// Extension methods for signed requests through the OAuth1 helper.
/// </summary>
static class Extensions
{
    /// <summary>
    /// GET a url that already carries its query parameters.
    /// </summary>
    internal static string EXT_GET(this IOAuth1APIHelper helper,
                                   string urlWithQueryParams,
                                   Inputs i,
                                   TrackingInfo trackingInfo)
    {
        // Uses the helper overload that takes no parameter map, so any query must already be part
        // of the url.
        IHttpHelperBasicResponse r = helper.MakeRequest(eHTTPMethod.GET,
                                                        urlWithQueryParams,
                                                        i.token,
                                                        i.tokenSecret,
                                                        null,
                                                        trackingInfo);

        return r.ReadString();
    }

    /// <summary>
    /// Version of GET with param.
    /// </summary>
    internal static string EXT_GET(this IOAuth1APIHelper helper,
                                   string urlWithoutQueryParams,
                                   IDictionary<string, string> unencodedUrlParams,
                                   Inputs i,
                                   TrackingInfo trackingInfo)
    {
        // A null map is swapped for an empty one, so the helper always receives a dictionary and
        // the request carries no extra parameters.
        if (unencodedUrlParams == null)
        {
            unencodedUrlParams = new Dictionary<string, string>();
        }

        IHttpHelperBasicResponse r = helper.MakeRequest(eHTTPMethod.GET,
                                                        urlWithoutQueryParams,
                                                        i.token,
                                                        i.tokenSecret,
                                                        unencodedUrlParams,
                                                        null,
                                                        trackingInfo);
        

        return r.ReadString();
    }

    /// <summary>
    /// POST data.
    /// </summary>
    internal static string EXT_POST(this IOAuth1APIHelper helper,
                                    string url,
                                    IDictionary<string, string> unencodedUrlParams,
                                    Inputs i,
                                    TrackingInfo trackingInfo)
    {
        // The map is passed straight through, null included, unlike the GET overload, which
        // replaces null with an empty map.
        var response = helper.MakeRequest(eHTTPMethod.POST,
                                          url,
                                          i.token,
                                          i.tokenSecret,
                                          unencodedUrlParams,
                                          null,
                                          trackingInfo);

        return response.ReadString();
    }

    /// <summary>
    /// Builds without the DEBUG symbol leave out every call to this method, argument evaluation
    /// included.
    /// </summary>
    [Conditional("DEBUG")]
    static void logHeadersInConsoleForNunitOutputDebugOnly(IHttpHelperBasicResponse r)
    {
        try
        {
            // Optional debug line, saw some instances of Twitter not returning ANY headers!
            if (r.ResponseHeaders == null) { return; }
            // Prints each header whose name starts with x-rate as name=value.
            foreach (var pair in r.ResponseHeaders.Where(a => a.Key.StartsWith("x-rate")))
            {
                Console.WriteLine(string.Format("{0}={1}", pair.Key, pair.Value));
            }

            // Single throws unless exactly one header is named x-rate-limit-reset; that, or a
            // value int.Parse rejects, lands in the empty catch, so the method just stops.
            DateTime resetUtc = UnixTime.ConvertFromUnixTimeToUtc(int.Parse(r.ResponseHeaders.Single(a => a.Key == "x-rate-limit-reset").Value));
            Console.WriteLine(string.Format("x-rate-limit-reset (UTC)={0}", resetUtc.EXT_ToStringInvariant(CONSTS.FormatStrings.UNAMBIGUOUS_DATE_TIME_FORMAT_STRING)));
        }
        catch { } // swallow all because already swallowing
    }
}
