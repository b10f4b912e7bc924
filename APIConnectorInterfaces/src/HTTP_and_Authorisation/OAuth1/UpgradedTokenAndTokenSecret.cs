using System.Collections.Generic;

namespace APIConnectorInterfaces.HTTP_and_Authorisation.OAuth1
{
    /// <summary>
    /// The token and secret of the access-token step, which the connector's tables are called with.
    /// </summary>
    public class UpgradedTokenAndTokenSecret : TokenAndTokenSecret
    {
        /// <summary>
        /// -1 when the service gives no lifetime.
        /// </summary>
        public int ExpiresInSeconds;
        /// <summary>
        /// Everything the service answered.
        /// </summary>
        public IDictionary<string, string> ExtraInfo;
        /// <summary>
        /// A line a user interface shows after sign-in, e.g. "User: Ann".
        /// </summary>
        public string ExtraInfoForUI;
        public string user_id;
    }
}
