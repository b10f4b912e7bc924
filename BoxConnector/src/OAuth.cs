/*
 * Holds the Box client ID and secret as encrypted string constants.
 */
namespace BoxConnector
{
	class OAuth
	{
		internal const string CLIENT_ID_ENCRYPTED = "<ENCRYPTED_CLIENT_ID>";
		internal const string CLIENT_SECRET_ENCRYPTED = "<ENCRYPTED_CLIENT_SECRET>";
	}
}
