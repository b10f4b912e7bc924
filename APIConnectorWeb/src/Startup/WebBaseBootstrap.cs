/*
 * Runs the shared part of the web host's start. StartCommon loads the deploy config and publishes
 * its global settings and base URL through Injected. It then sets up email and sets the installed
 * connectors. Next it runs the licence checks that subclasses supply. Last, it registers each
 * connector's wrapper on a new web server. GetNancyBootStrapper reads _webServer, _licenceManager
 * and _deploy, so it needs StartCommon to have run first.
 */
using System;
using System.IO;
using APIConnectorEngine.Dalnebex;
using APIConnectorEngine.Dalnebex.AnalyticsLogging;
using APIConnectorEngine.Dalnebex.Connector_Services;
using APIConnectorEngine.Dalnebex.WebServer;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Licensing;
using APIConnectorWeb.Nancy;
using APIConnectorWeb.Services;
using APIConnectorWeb.Services.Deploy;
using APIConnectorWeb.Services.Email;

namespace APIConnectorWeb.Startup
{
    /// <summary>
    /// The web host's common start: the deploy config and global settings, the installed
    /// connectors, the licence checks, then the web server core that the Nancy bootstrapper serves.
    /// </summary>
    public abstract class WebBaseBootstrap : BaseBootstrap
    {
        private const string DEFAULT_CONFIG_FILE = "deploy.config";

        protected DeployConfig _deploy;
        protected string _appRoot;
        protected ILogger _globalLogger;
        protected EmailService _emailService;
        protected EmailTemplateService _emailTemplateService;
        private ILicenceManager _licenceManager;
        private DalnebexWebServer _webServer;

        protected WebBaseBootstrap(Action<string> startupLogger) : base(startupLogger)
        {
        }

        protected abstract ILicenceManager CreateLicenceManager();
        protected abstract void LicenceChecks(ILicenceManager licenceManager);

        protected override void StartCommon(string appRoot, string relativeConfigFilePath)
        {
            _appRoot = appRoot;
            // The program-wide log goes straight into appRoot/Logs, while each connector logs into
            // its own subfolder, appRoot/Logs/<ConnectorId>.
            _globalLogger = new XmlFileLogger(Path.Combine(appRoot, "Logs"));
            // Under mono-service the process's command line is mono-service's own (its options and
            // the service's exe), so it names no config file.
            if (Path.GetFileName(Environment.GetCommandLineArgs()[0]).Equals("mono-service.exe", StringComparison.OrdinalIgnoreCase))
            {
                // The path passed in is dropped, and deploy.config under appRoot is read instead.
                relativeConfigFilePath = DEFAULT_CONFIG_FILE;
            }
            var configFile = Path.Combine(appRoot, relativeConfigFilePath);
            _startupLogger($"Reading deploy config {configFile}.");
            // Nothing here catches a config file that is missing or unreadable, so the start fails
            // before anything else is set up.
            _deploy = DeployConfig.Load(configFile);
            _startupLogger($"Port={_deploy.Port} SubPath={_deploy.SubPath} RequireSSL={_deploy.RequireSSL} AllowRemoteAccess={_deploy.AllowRemoteAccess} Auth={_deploy.Auth?.Type}");
            // This must come before connector setup, because ConnectorServicesCfg.Create reads
            // LogAPICalls from Injected.GlobalSettingsMgr.
            Injected.GlobalSettingsMgr = _deploy.GlobalSettings;
            Injected.BaseUrlResolver = () => DeployHelper.GetBaseUrl(_deploy, true);
            LogGlobalSettingsToStartup(_deploy.GlobalSettings, _startupLogger);
            _emailService = new EmailService(_deploy.Email, _globalLogger);
            _emailTemplateService = new EmailTemplateService(_deploy);

            ConnectorCfg.ProgramExternalConfig = _deploy.ExternalConfig;
            DalnebexApp.SetInstalledConnectors(_startupLogger);
            var licenceManager = CreateLicenceManager();
            LicenceChecks(licenceManager);
            // The field is set only after LicenceChecks returns. If a check throws, the start
            // stops before any connector is registered.
            _licenceManager = licenceManager;

            _webServer = new DalnebexWebServer(_globalLogger, AnalyticsLogging.GlobalSink);
            foreach (var installed in DalnebexApp.GetInstalledConnectors())
            {
                var connectorId = installed.Connector.ConnectorId;
                // A connector that fails to build or register is written to the startup log and
                // skipped, so the remaining connectors are still served.
                try
                {
                    var cfg = ConnectorServicesCfg.Create(appRoot, connectorId, _deploy.ExternalConfig);
                    // Each connector gets its own services and is registered in a call of its own,
                    // as a one-element array.
                    _webServer.RegisterHandlers(new[] { DalnebexApp.CreateNewAPIConnectorWrapper(connectorId, cfg) });
                }
                catch (Exception ex)
                {
                    _startupLogger($"Error starting connector {connectorId}: {ex}");
                }
            }
            SetupUnhandledExceptionHandlers(_globalLogger);
        }

        protected NancyBootstrapper GetNancyBootStrapper()
        {
            // The sub path is passed so the module answers under it, e.g. /web.
            return new NancyBootstrapper(_webServer, _licenceManager, _deploy.SubPath);
        }
    }
}
