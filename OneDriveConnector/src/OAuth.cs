// ReSharper disable InconsistentNaming

namespace OneDriveConnector
{
    internal class OAuth
    {
        /// <summary>
        /// Both values are decrypted through the host encryptor only when the environment has no
        /// external config node.
        /// </summary>
        internal const string CLIENT_ID_ENCRYPTED = "ENCRYPTED_CLIENT_ID_PLACEHOLDER";
        internal const string CLIENT_SECRET_ENCRYPTED = "ENCRYPTED_CLIENT_SECRET_PLACEHOLDER";
    }
}
