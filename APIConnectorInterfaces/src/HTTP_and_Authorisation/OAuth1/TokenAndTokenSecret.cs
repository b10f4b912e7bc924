namespace APIConnectorInterfaces.HTTP_and_Authorisation.OAuth1
{
    /// <summary>
    /// An OAuth1 token and its secret, e.g. the temporary ones of the request-token step.
    /// </summary>
    public class TokenAndTokenSecret
    {
        public string Token;
        public string TokenSecret;
    }
}
