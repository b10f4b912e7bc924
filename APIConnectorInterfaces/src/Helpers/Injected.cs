using System;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces;

namespace APIConnectorInterfaces.Helpers
{
    /// <summary>
    /// What the hosting program hands to the framework at startup: its global settings, how to
    /// show a message to the user, the base URL of its web server and the engine version.
    /// </summary>
    public static class Injected
    {
        public static IGlobalSettingsMgr GlobalSettingsMgr { get; set; }

        /// <summary>
        /// Shows a short message to the user; does nothing until the host sets it.
        /// </summary>
        public static Action<string> ShowBalloon { get; set; } = msg => { };

        /// <summary>
        /// The base URL of the program's web server, e.g. http://localhost:5555/web.
        /// </summary>
        public static Func<string> BaseUrlResolver { get; set; } = () => "";

        /// <summary>
        /// When set, sees every HTTP request the helpers make, and may answer it instead of the network.
        /// </summary>
        public static IApiRequestInterceptor ApiRequestInterceptor { get; set; }

        public static Version EngineVersion { get; private set; }

        public static void SetEngineVersion(Version version)
        {
            EngineVersion = version;
        }
    }
}
