/*
 * Starts the application by creating a startup log, clearing what an earlier run left in it, then
 * giving a logging delegate to WebBootstrap and starting the non-service version. Any exception
 * that escapes startup is written to the console and then, if possible, to the startup log.
 */
using System;
using System.Windows.Forms;
using APIConnectorEngine.General;
using APIConnectorEngine.Dalnebex;
using APIConnectorInterfaces;

namespace TorleNor
{
    static class Program
    {
        private static StartupLogger _logger;

        /// <summary>
        ///   The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            _logger = new StartupLogger(CONSTS.StartupLogFile);
            // Clearing first means the log holds only messages from this run's startup.
            _logger.DeleteLog();
            _logger.LogToStartUpLog("Main entered.");
            try
            {
                // The bootstrap receives this delegate, so its own messages go to the same startup
                // log.
                var loggerAction = new Action<string>(s => _logger.LogToStartUpLog(s));
                var bootstrap = new WebBootstrap(loggerAction);
                loggerAction($"Attempting to start {CONSTS.ProductName}.");
                bootstrap.StartNonServiceVersion();
            }
            catch (Exception ex)
            {
                var message = $"Error starting {CONSTS.ProductName}: {ex}";
                Console.WriteLine(message);
                // Logging can fail as well, so the error goes to the console first and a logging
                // failure is caught here rather than escaping Main.
                try
                {
                    _logger.LogToStartUpLog(message);
                }
                catch (Exception ex2)
                {
                    Console.WriteLine("Error writing startup log: " + ex2);
                }
            }
        }
    }
}
