using System;
using System.Collections.Generic;
using System.Linq;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Licensing;

namespace APIConnectorWeb.Services.Licensing
{
    /// <summary>
    /// The program's licence checks: the build's dates at startup, and for each connector the
    /// licence stored in LicenceSettings.xml.
    /// </summary>
    public class LicenceManager : ILicenceManager
    {
        private const string LICENCE_SETTING = "Licence";

        private readonly IList<IAPIConnectorWrapper> _installedConnectors;
        private readonly IEncryptedSettingsStorer _settings;
        private readonly DateTime _releaseDate;
        private readonly DateTime _productTimeBombDate;
        private readonly DateTime _betaTimeBombDate;
        private readonly ILogger _logger;

        public LicenceManager(IList<IAPIConnectorWrapper> installedConnectors, IEncryptedSettingsStorer settings, DateTime releaseDate, DateTime productTimeBombDate, DateTime betaTimeBombDate, ILogger logger)
        {
            _installedConnectors = installedConnectors;
            _settings = settings;
            _releaseDate = releaseDate;
            _productTimeBombDate = productTimeBombDate;
            _betaTimeBombDate = betaTimeBombDate;
            _logger = logger;
        }

        /// <summary>
        /// Past the product's (or the beta's) time limit this version may not start.
        /// </summary>
        public void StartupCheck(Action<string> startupLogger)
        {
            var format = CONSTS.FormatStrings.UNAMBIGUOUS_DATE_FORMAT_STRING;
            startupLogger($"Licence check: released {_releaseDate.EXT_ToStringInvariant(format)}, usable until {_productTimeBombDate.EXT_ToStringInvariant(format)}.");
            if (DateTime.Now > _productTimeBombDate || DateTime.Now > _betaTimeBombDate)
            {
                _logger.Error(this, null, CONSTS.LICENCE_TIME_LIMIT_EXCEEDED);
                throw new APIConnectorLicenceException(CONSTS.LICENCE_TIME_LIMIT_EXCEEDED, this);
            }
            var licensed = _installedConnectors.Count(cw => IsConnectorLicensed(cw.Connector.ConnectorId));
            startupLogger($"Licence check passed; {licensed} of {_installedConnectors.Count} installed connectors licensed.");
        }

        /// <summary>
        /// Only a licence stored in LicenceSettings.xml can license a connector. This build holds no
        /// means to verify one, so a stored licence is refused like a missing one.
        /// </summary>
        public bool IsConnectorLicensed(string connectorId)
        {
            string licence = null;
            try
            {
                licence = _settings.GetEncryptedSetting(LICENCE_SETTING) as string;
            }
            catch (Exception ex)
            {
                _logger.Warn(this, ex, "The stored licence could not be read.");
            }
            _logger.Trace(this, string.IsNullOrEmpty(licence)
                ? $"No licence stored: {connectorId} is not licensed."
                : $"The stored licence could not be verified: {connectorId} is not licensed.");
            return false;
        }
    }
}
