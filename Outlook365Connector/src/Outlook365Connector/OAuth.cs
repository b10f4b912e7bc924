/*
 * Holds two compile-time string constants visible only within this assembly.
 */
namespace Outlook365Connector
{
    internal class OAuth
    {
        internal const string CLIENT_ID_ENCRYPTED = "<ENCRYPTED_CLIENT_ID>";
        internal const string CLIENT_SECRET_ENCRYPTED = "<ENCRYPTED_CLIENT_SECRET>";
    }
}
