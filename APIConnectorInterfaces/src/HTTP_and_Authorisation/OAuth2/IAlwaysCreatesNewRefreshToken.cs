namespace APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2
{
    /// <summary>
    /// A sign-in whose service issues a new refresh token with every refresh, each valid for a
    /// limited number of days.
    /// </summary>
    public interface IAlwaysCreatesNewRefreshToken
    {
        int ValidityOfRefreshTokenDays { get; }
    }
}
