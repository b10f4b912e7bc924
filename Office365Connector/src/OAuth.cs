/*
 * Holds a client identifier constant kept in encrypted form.
 */
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;

class OAuth
{
    internal const string CLIENT_ID_NATIVE_ENCRYPTED = "<ENCRYPTED_CLIENT_ID>";
}
