/*
 * A shorter MakeRequestWithRefreshToken overload that forwards method, url, refresh_token,
 * entityBody and tracker unchanged to the helper's full method, with null in the argument before
 * tracker.
 */
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2
{
    public static class OAuth2WithRefreshTokenAPIHelperExtensions
    {
        /// <summary>
        /// A request with a body and no state for ConfigureRequest.
        /// </summary>
        public static IHttpHelperBasicResponse MakeRequestWithRefreshToken(this IOAuth2WithRefreshTokenAPIHelper helper, eHTTPMethod method, string url,
            string refresh_token, object entityBody, TrackingInfo tracker)
        {
            return helper.MakeRequestWithRefreshToken(method, url, refresh_token, entityBody, null, tracker);
        }
    }
}
