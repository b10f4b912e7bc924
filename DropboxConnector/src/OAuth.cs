/*
 * Holds two internal string constants named for the client id and secret.
 */
namespace DropboxConnector
{
    internal class OAuth
    {
        internal const string CLIENT_ID_ENCRYPTED = @"ENCRYPTED_CLIENT_ID_PLACEHOLDER";
        internal const string CLIENT_SECRET_ENCRYPTED = @"ENCRYPTED_CLIENT_SECRET_PLACEHOLDER";
    }
}
