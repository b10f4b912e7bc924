using System;

namespace APIConnectorInterfaces
{
    /// <summary>
    /// The base class of every connector.
    /// </summary>
    public abstract class APIConnectorBase
    {
        private const string HELP_ID_PREFIX = "helpid:";
        private const string HELP_ROOT_URL = "https://help.torlenor.invalid/";

        /// <summary>
        /// Turns "helpid:Some_Page" into the URL of that help page; other text is returned as it is.
        /// </summary>
        public static string ConvertHelpIdToURL(string helpId)
        {
            if (helpId != null && helpId.StartsWith(HELP_ID_PREFIX, StringComparison.OrdinalIgnoreCase))
            {
                return HELP_ROOT_URL + helpId.Substring(HELP_ID_PREFIX.Length);
            }
            return helpId;
        }
    }
}
