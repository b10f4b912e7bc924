/*
 * Holds OAuth client credential strings and a redirect URL read from a shared constant.
 */
using System.Security.Cryptography;
using System.Net.Http;
using System.Web;


namespace BitlyConnector
{
    class OAuth
    {
        internal const string CLIENT_ID_ENCRYPTED = "YOUR_ENCRYPTED_CLIENT_ID";
        internal const string CLIENT_SECRET_ENCRYPTED = "YOUR_ENCRYPTED_CLIENT_SECRET";
        /// <summary>
        /// Static readonly rather than const, so the value is resolved when this class initializes.
        /// </summary>
        internal static readonly string REDIRECT_URL = APIConnectorInterfaces.CONSTS.GARVOVEX_REDIRECT_URL_v2;
    }
}
