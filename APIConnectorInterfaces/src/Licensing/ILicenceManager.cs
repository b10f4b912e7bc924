using System;

namespace APIConnectorInterfaces.Licensing
{
    public interface ILicenceManager
    {
        /// <summary>
        /// Throws when this copy of the program may not start (for example past its expiry date).
        /// </summary>
        void StartupCheck(Action<string> startupLogger);

        bool IsConnectorLicensed(string connectorId);
    }
}
