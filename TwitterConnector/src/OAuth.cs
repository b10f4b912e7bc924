/*
 * Holds the app's OAuth consumer key and consumer secret as encrypted string constants.
 */
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth1;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces.Connector_Services;

class OAuth
{
    internal const string ConsumerKey_Enc = "ENCRYPTED_CONSUMER_KEY_PLACEHOLDER";
    internal const string ConsumerSecret_Enc = "ENCRYPTED_CONSUMER_SECRET_PLACEHOLDER";
}
