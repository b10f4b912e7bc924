namespace APIConnectorInterfaces.HTTP_and_Authorisation.OAuth1
{
    /// <summary>
    /// What a user interface needs to run a connector's OAuth1 sign-in.
    /// </summary>
    public class OAuth1MetaData
    {
        public string ConsumerKey;
        /// <summary>
        /// The callback of the request-token step; "oob" when the user is shown a PIN instead.
        /// </summary>
        public string RedirectURL;
    }
}
