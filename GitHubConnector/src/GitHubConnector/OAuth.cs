/*
 * Holds two encrypted client credential strings as internal constants.
 */
namespace GitHubConnector
{
    internal class OAuth
    {
        internal const string CLIENT_ID_ENCRYPTED = "<ENCRYPTED_CLIENT_ID>";
        internal const string CLIENT_SECRET_ENCRYPTED = "<ENCRYPTED_CLIENT_SECRET>";
    }
}
