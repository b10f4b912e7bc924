namespace APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2
{
    /// <summary>
    /// A sign-in whose service gives a new refresh token with every refresh, the old one then
    /// lapsing; the new one must be kept (OAuth2APIHelperWithRefreshToken saves it).
    /// </summary>
    public interface IAlwaysCreatesNewRefreshToken
    {
        /// <summary>
        /// How many days an unused refresh token stays valid; 0 when the service does not say.
        /// </summary>
        int ValidityOfRefreshTokenDays { get; }
    }
}
