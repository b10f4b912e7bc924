/*
 * Holds two internal string constants for the client identifier and secret.
 */
namespace SlackConnector
{
    class OAuth
    {
        internal const string CLIENT_ID_ENCRYPTED = "<ENCRYPTED_CLIENT_ID>";
        internal const string CLIENT_SECRET_ENCRYPTED = "<ENCRYPTED_CLIENT_SECRET>";
    }
}
