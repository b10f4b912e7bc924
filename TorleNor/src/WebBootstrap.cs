/*
 * Hosts the application's web server with Nancy self-hosting by overriding WebBaseBootstrap steps:
 * system-info logging, WinForms styling, licence manager creation, and starting or stopping the
 * host. StartSpecificVersion sets the default proxy, starts the Nancy host on the configured port
 * and subpath, makes a test request to it and emails a startup or error notice. In a non-service
 * run it then shows a WinForms window, a console loop or no UI, and calls the base Stop after that
 * returns. The deployment settings, loggers, command-line arguments and email services are
 * inherited fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using APIConnectorEngine.Dalnebex;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Licensing;
using APIConnectorWeb;
using APIConnectorWeb.MiscHelpers.ProcessHelper;
using APIConnectorWeb.Nancy;
using APIConnectorWeb.Services.Deploy;
using APIConnectorWeb.Services.Licensing;
using APIConnectorWeb.Startup;
using Common;
using Nancy.Hosting.Self;

namespace TorleNor
{
    public class WebBootstrap : WebBaseBootstrap
    {
        /// <summary>
        /// Both fields are set in StartSelfHost and used by StopSelfHost; if they are still null
        /// there, the resulting exception is caught and logged by StopSelfHost.
        /// </summary>
        private NancyBootstrapper _nancyBootstrapper;
        private NancyHost _host;

        public WebBootstrap(Action<string> startupLogger) : base(startupLogger)
        {
        }

        /// <summary>
        /// Each call that could throw goes through SafeGet, so a failing property logs Unknown
        /// instead of aborting startup; on Mono, UserInteractive is not queried and is reported as
        /// Unknown.
        /// </summary>
        protected override void LogSystemInfo()
        {
            _startupLogger("");
            _startupLogger("System Info...");
            _startupLogger($"OS Version={Environment.OSVersion}");
            _startupLogger($"CLR Version={Environment.Version}");
            _startupLogger($"Is64BitOperatingSystem={SafeGet(()=>Environment.Is64BitOperatingSystem)}");
            _startupLogger($"Is64BitProcess={SafeGet(() => Environment.Is64BitProcess)}");
            _startupLogger($"Exe Version={SafeGet(() => Assembly.GetExecutingAssembly().GetName().Version)}");
            _startupLogger($"Engine Version={SafeGet(() => GeneralHelpers.GetEngineVersion())}");
            _startupLogger($"BuildDate={SafeGet(() => ReleaseBuildInfo.BuildDate.EXT_ToStringInvariant(CONSTS.FormatStrings.UNAMBIGUOUS_DATE_FORMAT_STRING))}");
            _startupLogger($"CurrentDirectory={SafeGet(() => Environment.CurrentDirectory)}");
            _startupLogger($"MachineName={SafeGet(() => Environment.MachineName)}");
            _startupLogger($"UserName={SafeGet(() => Environment.UserName)}");
            var userInteractive = Env.IsRunningOnMono() ? "Unknown" : Environment.UserInteractive.ToString();
            _startupLogger($"UserInteractive={userInteractive}");
            _startupLogger($"CurrentCulture={SafeGet(() => System.Globalization.CultureInfo.CurrentCulture)}");
            _startupLogger($"CurrentUICulture={SafeGet(() => System.Globalization.CultureInfo.CurrentUICulture)}");
            if (Env.IsRunningOnMono())
            {
                _startupLogger("Running on Mono.");
            }
            // This only writes a message; startup continues even when running from a network
            // drive.
            if (Env.IsRunningFromNetworkDrive())
            {
                _startupLogger($"Error: It looks like {CONSTS.ProductName} is running from a network drive. This is not supported or recommended.");
            }
            _startupLogger("");
        }

        /// <summary>
        /// ToString runs inside the try, so both an exception from the delegate and a null result
        /// yield Unknown.
        /// </summary>
        private string SafeGet(Func<object> func)
        {
            try
            {
                var result = func().ToString();
                return result;
            }
            catch (Exception)
            {
                return "Unknown";
            }
        }

        protected override void InitUi()
        {
            // Visual styles are set only for WinForms runs, and this happens before ShowUI creates
            // any form.
            if (_commandLineArgs.IsWinForms)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
            }
        }

        protected override ILicenceManager CreateLicenceManager()
        {
            // Licence settings are kept in an encrypted XML file under the settings folder below
            // the application root; the path is built with forward slashes and then passed through
            // PlatformDependentPath.
            var settingsStorer = EncryptedXmlFileSettingsStorer.Create(Common.PathHelper.PlatformDependentPath(_appRoot + "/" + CONSTS.SettingsRoot + "/LicenceSettings.xml"), _globalLogger);
            // The manager receives the installed connectors and the release, product and beta
            // dates from ReleaseBuildInfo.
            return new LicenceManager(DalnebexApp.GetInstalledConnectors(), settingsStorer, ReleaseBuildInfo.ReleaseDate, ReleaseBuildInfo.ProductTimeBombDate, ReleaseBuildInfo.BetaTimeBombDate, _globalLogger);
        }

        protected override void LicenceChecks(ILicenceManager licenceManager)
        {
            licenceManager.StartupCheck(_startupLogger);
        }

        /// <summary>
        /// The escaped code base is converted to a local path, giving the directory of the
        /// executing assembly with characters such as # or spaces kept intact.
        /// </summary>
        protected override string AppRoot => Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).LocalPath);
        protected override string RelativeConfigFilePath => _commandLineArgs.RelativeConfigFilePath;

        /// <summary>
        /// The proxy is set before StartSelfHost makes its test request; in a non-service run
        /// ShowUI blocks until the user quits, and only then does Stop run (the no-UI path never
        /// returns).
        /// </summary>
        protected override void StartSpecificVersion(bool isService)
        {
            SetDefaultWebProxy();
            _startupLogger("Starting Self Host.");
            StartSelfHost();
            _startupLogger("Self Host started.");
            if (!isService)
            {
                ShowUI(_startupLogger);
                Stop();
            }
        }

        private void StartSelfHost()
        {
            // Allowing remote access turns on Nancy's localhost rewriting, so the host binds to
            // all host names rather than only to localhost.
            bool rewriteLocalhost = _deploy.AllowRemoteAccess;
            _startupLogger("rewriteLocalhost = " + rewriteLocalhost);

            // URL reservations are created automatically for the current Windows user; Windows
            // authentication in the deploy settings selects Negotiate, and anything else selects
            // Anonymous.
            var hostConfig = new HostConfiguration
            {
                UrlReservations = new UrlReservations
                {
                    CreateAutomatically = true,
                    User = System.Security.Principal.WindowsIdentity.GetCurrent().Name
                },
                RewriteLocalhost = rewriteLocalhost,
                AuthenticationScheme = _deploy.Auth != null && _deploy.Auth.Type == eAuthType.Windows ? System.Net.AuthenticationSchemes.Negotiate : System.Net.AuthenticationSchemes.Anonymous
            };
            hostConfig.UnhandledExceptionCallback = n_UnhandledExceptionCallback;

            Uri testUri = null;
            if (_deploy.RequireSSL)
            {
                testUri = new Uri("https://localhost:" + _deploy.Port + _deploy.SubPath);
            }
            else
            {
                testUri = new Uri("http://localhost:" + _deploy.Port + _deploy.SubPath);
            }
            _startupLogger($"Attempting to bind to {testUri} with rewriteLocalhost = {rewriteLocalhost}.");
            _nancyBootstrapper = GetNancyBootStrapper();
            _host = new NancyHost(_nancyBootstrapper, hostConfig, testUri);
            _startupLogger("_host created.");
            _globalLogger.Info(this, $"Running on {testUri}");

            _startupLogger("About to call _host.Start.");
            // A failed start is written to the startup log and rethrown, so the caller sees the
            // exception.
            try
            {
                _host.Start();
                _startupLogger("_host.Start called.");
            }
            catch (Exception ex)
            {
                _startupLogger("Error on calling _host.Start.");
                _startupLogger(ex.ToString());
                throw;
            }

            // The test request goes to the base URL from DeployHelper; under Windows
            // authentication it carries the process's default network credentials.
            string url = DeployHelper.GetBaseUrl(_deploy, true);

            var ex2 = TestUrl(url, _deploy.Auth != null && _deploy.Auth.Type == eAuthType.Windows);

            // A failed test doesn't stop startup: it writes help text to both logs and sends an
            // error email, and the host keeps running.
            if (ex2 == null)
            {
                _globalLogger.Info(this, $"started webserver");
                _emailService.Send(CONSTS.ProductName + " - Startup", _emailTemplateService.GetApplicationStartupBody(), true);
            }
            else
            {
                var helplink = APIConnectorBase.ConvertHelpIdToURL("helpid:Install_web_connectors");
                string helplinkmessage = "There was an error accessing the " + CONSTS.ProductName + " Web Server\n:" + ex2.GetAsSummaryString(Environment.NewLine, false) +
                        "\n\nIt is recommended that you try following the instructions here:\n\n" +
                        $"{helplink}\n\n" +
                        $"Using the netsh command to check and delete any existing registrations for {url}";

                // TrustFailure indicates that certificate validation failed, so an SSL hint is
                // appended to the message.
                if (ex2.WebException?.Status == System.Net.WebExceptionStatus.TrustFailure)
                {
                    helplinkmessage += "\n\nNOTE - This may be due to an improperly configured SSL setup.";
                }

                _startupLogger(helplinkmessage);
                _globalLogger.Error(this, ex2.WebException, helplinkmessage);
                _emailService.Send(CONSTS.ProductName + " - Error on Startup", _emailTemplateService.GetApplicationStartupBody(), true);
            }
        }

        /// <summary>
        /// Returns null when the request succeeds; otherwise it returns the parsed web exception
        /// details, because every exception from the request is caught.
        /// </summary>
        private static WebExceptionDetails TestUrl(string url, bool isWinAuth)
        {
            // Call the url and see what happens.
            try
            {
                APIConnectorInterfaces.Helpers.Web.HttpWebRequestGet(url, null, r =>
                {
                    if (isWinAuth)
                    {
                        r.Credentials = CredentialCache.DefaultNetworkCredentials;
                    }
                });
            }
            catch (System.Exception ex1)
            {
                return APIConnectorInterfaces.HTTP_and_Authorisation.WebExceptionDetails.FindAndParseWebException(ex1);
            }
            return null;
        }

        public void ShowUI(Action<string> startupLogger)
        {
            // With NoWinForms, this runs a console loop when a console is attached and otherwise
            // blocks forever with no UI; without it, Application.Run blocks until the status form
            // closes.
            if (_commandLineArgs.NoWinForms)
            {
                if (HasConsoleInput())
                {
                    startupLogger("Starting basic console UI...");
                    ShowConsoleUI();
                }
                else
                {
                    startupLogger("Not showing UI...");
                    ShowNoUI();
                }
            }
            else
            {
                startupLogger("Starting WinForms UI...");
                // Pass the config in so it can use the virtual directory in the url box
                Application.Run(new APIConnectorWeb.WinForms.frmDalnebexWebStatus(_deploy));
            }
        }

        private bool HasConsoleInput()
        {
            var hasConsoleInput = false;
            try
            {
                // CursorVisible is read only as a probe: any exception means there is no usable
                // console, and false is returned.
                hasConsoleInput = Console.CursorVisible; // fails with InvalidOperationException if there is no console;
            }
            catch (System.Exception)
            {
                // ignored
            }
            return hasConsoleInput;
        }

        /// <summary>
        /// Returns only after q is pressed; comparing the ConsoleKey rather than the character
        /// accepts both upper and lower case.
        /// </summary>
        private void ShowConsoleUI()
        {
            Console.WriteLine($"{CONSTS.ProductName} is now running (machine={Environment.MachineName}, port={_deploy.Port}, pid={ProcessHelper.CurrentProcessId}).");
            Console.WriteLine("Press q to quit.");
            ConsoleKeyInfo key;
            do
            {
                key = Console.ReadKey();
            } while (!key.Key.Equals(ConsoleKey.Q));
            Console.WriteLine("Quitting...");
        }

        private void ShowNoUI()
        {
            // Sleeps in a loop so the method never returns, which keeps the self-hosted server
            // running until the process ends.
            while (true)
            {
                System.Threading.Thread.Sleep(Int32.MaxValue); // not ideal
            }
        }

        protected override void StopSpecificVersion()
        {
            _startupLogger("About to stop Self Host.");
            StopSelfHost();
        }

        /// <summary>
        /// The stopping email is sent and waited for before the host is stopped. Any exception,
        /// including one from the email, skips the remaining steps and is logged, and the stopped
        /// message is logged in every case.
        /// </summary>
        private void StopSelfHost()
        {
            try
            {
                _emailService.SendBlocking(CONSTS.ProductName + " - Stopping", _emailTemplateService.GetApplicationStoppingBody(), true);
                _startupLogger("About to call _host.Stop.");
                _host.Stop();
                _startupLogger("_host.Stop called.");
                _nancyBootstrapper.Stop();
            }
            catch (Exception ex)
            {
                _globalLogger.Error(this, ex, "Exception stopping webserver");
            }
            finally
            {
                _globalLogger.Info(this, $"stopped webserver");
            }
        }

        /// <summary>
        /// Nancy calls this as its unhandled-exception callback. It logs the error and then emails
        /// it, catching email failures so that the callback itself doesn't throw.
        /// </summary>
        private void n_UnhandledExceptionCallback(Exception ex)
        {
            _globalLogger.Error(this, ex, "Unhandled Exception (hostConfig.UnhandledExceptionCallback)");
            try
            {
                _emailService.Send(CONSTS.ProductName + " - Unhandled Exception", _emailTemplateService.GetUnhandledExceptionBody(ex), true);
            }
            catch (Exception ex2)
            {
                _globalLogger.Error(this, ex2, "Exception while sending email");
            }
        }

    }
}
