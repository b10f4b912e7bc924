using System.Collections.Specialized;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth1;

namespace APIConnectorInterfaces.Tables_and_Data.Parameters
{
    /// <summary>
    /// The OAuth1 access token of a connector's tables (key oauth_token) with its secret (key
    /// oauth_token_secret), both read from the request. It carries the connector's OAuth1
    /// implementation, through which a user signs in (GetTokenAndTokenSecret, GetAuthUri,
    /// UpgradeTokenAndTokenSecret).
    /// </summary>
    public class ParameterOAuth1Token : ParameterSimple
    {
        public const string TokenSecretKey = "oauth_token_secret";

        public ParameterOAuth1Token(IOAuth1Implementation oauth1Implementation) : base("oauth_token")
        {
            OAuth1Implementation = oauth1Implementation;
            Label = "OAuth1 token";
            IsConnectionParam = true;
        }

        public IOAuth1Implementation OAuth1Implementation { get; }

        public string Token => CurrentValue;

        public string TokenSecret { get; private set; }

        internal override void ReadValue(NameValueCollection query)
        {
            base.ReadValue(query);
            TokenSecret = query?[TokenSecretKey];
        }
    }
}
