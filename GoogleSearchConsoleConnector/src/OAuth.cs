/*
 * Holds two internal string constants named as the encrypted OAuth client ID and client secret.
 */
namespace GoogleSearchConsoleConnector
{
    class OAuth
    {
        internal const string CLIENT_ID_ENCRYPTED = "<ENCRYPTED_CLIENT_ID>";
        internal const string CLIENT_SECRET_ENCRYPTED = "<ENCRYPTED_CLIENT_SECRET>";
    }
}
