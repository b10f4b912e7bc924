/*
 * Holds the client ID and encrypted credential strings as constants visible only within this
 * assembly.
 */
using APIConnectorInterfaces;

namespace SurveyMonkeyConnector
{
    class OAuth
    {
        /// <summary>
        /// Callers compile const values into their own code, so changing one means rebuilding them.
        /// </summary>
        internal const string CLIENT_ID = "YOUR_CLIENT_ID";
        internal const string API_KEY_ENCRYPTED = "YOUR_ENCRYPTED_API_KEY";
        internal const string CLIENT_SECRET_ENCRYPTED = "YOUR_ENCRYPTED_CLIENT_SECRET";
    }
}
