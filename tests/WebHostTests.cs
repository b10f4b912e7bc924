using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using APIConnectorEngine.Dalnebex;
using APIConnectorEngine.Dalnebex.AnalyticsLogging;
using APIConnectorEngine.Dalnebex.Connector_Services;
using APIConnectorEngine.Dalnebex.WebServer;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces;
using APIConnectorWeb.Nancy;
using APIConnectorWeb.Services;
using APIConnectorWeb.Services.Licensing;
using Nancy.Hosting.Self;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The desktop program and the service, started from out/, end at the startup licence check;
    /// behind it, the web host's own classes serve the status page and refuse an unlicensed
    /// connector's table; the console UI quits on q.
    /// </summary>
    public class WebHostTests
    {
        private static readonly string Out = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "out"));

        /// <summary>
        /// Runs a program in out/ and returns what it printed; onLine may answer a line on stdin.
        /// </summary>
        private static string Run(string file, string args, Action<string, StreamWriter> onLine = null)
        {
            var psi = new ProcessStartInfo(file, args) { WorkingDirectory = Out, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["TERM"] = "xterm";
            psi.EnvironmentVariables["MONO_PATH"] = Out;
            var output = new StringBuilder();
            using (var p = Process.Start(psi))
            {
                DataReceivedEventHandler read = (s, e) =>
                {
                    lock (output) output.AppendLine(e.Data);
                    if (e.Data != null) onLine?.Invoke(e.Data, p.StandardInput);
                };
                p.OutputDataReceived += read;
                p.ErrorDataReceived += read;
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                if (!p.WaitForExit(90000))
                {
                    p.Kill();
                    Assert.Fail($"{file} {args} did not end.");
                }
                p.WaitForExit(); // until the output is read to its end
            }
            lock (output) return output.ToString();
        }

        [Fact]
        public void DesktopStart_ParsesArgs_FindsConnectors_AndEndsAtLicenceCheck()
        {
            Run("mono", "TorleNor.exe deploy.config noUI skipUserInteractiveCheck");
            var log = File.ReadAllText(Path.Combine(Out, CONSTS.StartupLogFile));
            Assert.Contains("System Info...", log);
            Assert.Contains("Running on Mono.", log);
            Assert.Contains("CommandLineArgsParser: Parsed command line args: config='deploy.config' skipUserInteractiveCheck noUI", log);
            foreach (var dll in Directory.GetDirectories(Path.Combine(Out, CONSTS.ConnectorsSubDirectory)).Select(d => Path.Combine(d, Path.GetFileName(d) + ".dll")).Where(File.Exists))
            {
                Assert.Contains(dll, log); // found, or its error logged
            }
            Assert.Contains("TextAnalyser_RegExConnector found in ", log);
            Assert.Contains("There is a new version available for download.", log);
            Assert.Contains(CONSTS.LICENCE_TIME_LIMIT_EXCEEDED, log);
        }

        [Fact]
        public void ServiceStart_LogsLicenceErrorInOnStart()
        {
            var lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock");
            Run("mono-service", $"--debug -d:{Out} -l:{lockFile} LorbeBex.exe");
            var log = File.ReadAllText(Path.Combine(Out, CONSTS.ServiceStartupLogFile));
            Assert.Contains("Reading deploy config " + Path.Combine(Out, "deploy.config"), log);
            Assert.Contains("OnStart:ERROR: APIConnectorInterfaces.Exceptions.APIConnectorLicenceException: " + CONSTS.LICENCE_TIME_LIMIT_EXCEEDED, log);
        }

        [Fact]
        public void ConsoleUI_QuitsOnQ()
        {
            var script = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csx");
            File.WriteAllText(script, "class ConsoleUi : TorleNor.WebBootstrap { public ConsoleUi() : base(s => { }) { _deploy = new APIConnectorWeb.Services.Deploy.DeployConfig(); } }\n" +
                                      "new ConsoleUi().ShowUI(System.Console.WriteLine);\n");
            var output = Run("script", $"-qec \"csharp -r:TorleNor.exe -r:APIConnectorWeb.dll -r:APIConnectorEngine.dll {script} -- noUI\" /dev/null", (line, stdin) =>
            {
                if (line.Contains("Press q to quit.")) stdin.Write("xq");
            });
            File.Delete(script);
            Assert.Contains("Starting basic console UI...", output);
            Assert.Contains("Quitting...", output);
        }

        [Fact]
        public void WebHost_AnswersStatusPage_AndRefusesUnlicensedConnectorsTable()
        {
            const string id = "TextAnalyser_RegExConnector";
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Injected.GlobalSettingsMgr = new FixedGlobalSettings();
            var logger = new XmlFileLogger(Path.Combine(dir, "Logs"));
            var wrapper = DalnebexApp.CreateNewAPIConnectorWrapper(id, Path.Combine(Out, CONSTS.ConnectorsSubDirectory), ConnectorServicesCfg.Create(dir, id, null));
            var server = new DalnebexWebServer(logger, new DummyAnalyticsSink());
            server.RegisterHandlers(new[] { wrapper });
            var licenceSettings = EncryptedXmlFileSettingsStorer.CreateForTest(Path.Combine(dir, CONSTS.SettingsRoot, "LicenceSettings.xml"), logger);
            var licenceManager = new LicenceManager(new List<IAPIConnectorWrapper> { wrapper }, licenceSettings, default(DateTime), default(DateTime), default(DateTime), logger);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var host = new NancyHost(new NancyBootstrapper(server, licenceManager, "/web"), new HostConfiguration { RewriteLocalhost = false }, new Uri($"http://localhost:{port}/web"));
            host.Start();
            try
            {
                var status = Web.HttpWebRequestGet($"http://localhost:{port}/web");
                Assert.Contains($"<td>{id}</td>", status);
                Assert.Contains("<td>false</td>", status);

                var refused = Assert.Throws<WebException>(() => Web.HttpWebRequestGet($"http://localhost:{port}/web/{id}?table=SimpleMatch&format=csv&text=abc&regEx=(b)"));
                var details = WebExceptionDetails.FindAndParseWebException(refused);
                Assert.Equal((int)HttpStatusCode.InternalServerError, details.StatusCode);
                Assert.Contains($"{CONSTS.ProductName} Connector {id} is not licensed.", details.ResponseText);
            }
            finally
            {
                host.Stop();
                Directory.Delete(dir, true);
            }
        }
    }
}
