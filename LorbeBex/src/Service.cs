/*
 * Runs a Windows service that records its lifecycle in a startup log and hands the real work to a
 * WebBootstrap object. The constructor builds two logging delegates over one StartupLogger, clears
 * the old log, checks the installed .NET version and creates the bootstrap. OnStart, OnStop and
 * OnShutdown log before and after calling into the bootstrap. Start failures are logged and
 * rethrown, so the service fails to start, while stop and shutdown failures are only logged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using APIConnectorEngine.General;
using APIConnectorEngine.Dalnebex;
using APIConnectorInterfaces;
using TorleNor;

namespace LorbeBex
{
    public class Service : ServiceBase
    {
        /// <summary>
        /// Both delegates write through the same StartupLogger; the simple one always logs at
        /// Information level.
        /// </summary>
        private readonly Action<string, EventLogEntryType> _startupLogger;
        private readonly Action<string> _startupLoggerSimple;
        private readonly WebBootstrap _bootstrap;
        private IContainer components;

        /// <summary>
        /// Creates a new instance of the {QVSource} service and sets 
        /// the StartupLogger as well as a simplified string logger, 
        /// then writes diagnostic information about the environment.
        /// </summary>
        public Service()
        {
            try
            {
                InitializeComponent();

                var logger = new StartupLogger(CONSTS.ServiceStartupLogFile);

                _startupLoggerSimple = str =>
                    logger.LogToStartUpLog(str, EventLogEntryType.Information);

                _startupLogger = (str, type) =>
                    logger.LogToStartUpLog(str, type);

                // Runs before any message is logged in this constructor, so the version warning
                // and later lifecycle messages follow the deletion.
                logger.DeleteLog();

                var result = APIConnectorEngine.Dalnebex.GeneralHelpers.CheckDotNet4_5_2();
                // Item1 is the pass flag and Item2 the detail text; a failed check only logs a
                // warning and construction continues.
                if (!result.Item1)
                {
                    _startupLoggerSimple("Error checking .NET version: " + result.Item2 + ". .NET 4.5.2 or later is required. Will continue to attempt to run.");
                }
                _bootstrap = new WebBootstrap(_startupLoggerSimple);
            }
            catch (Exception e)
            {
                _startupLoggerSimple("Error creating " + CONSTS.ProductName + " Service (" + e + ")");
                // Rethrown after logging so the service is not run without a bootstrap or loggers.
                throw;
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                _startupLoggerSimple("Attempting to start " + CONSTS.ProductName + " Service.");
                _bootstrap.StartServiceVersion();
                _startupLoggerSimple(CONSTS.ProductName + " Service started.");
                base.OnStart(args);
            }
            catch (System.Reflection.TargetInvocationException e1)
            {
                // Reflection wraps exceptions from invoked code, so the inner exception is logged
                // and rethrown when there is one; otherwise the wrapper itself is used.
                Exception e = e1;
                if (e1.InnerException != null)
                    e = e1.InnerException;

                _startupLogger("OnStart:ERROR (TargetInvocationException): " + e, EventLogEntryType.Error);
                throw e;
            }
            catch (Exception e)
            {
                _startupLogger("OnStart:ERROR: " + e, EventLogEntryType.Error);
                throw e;
            }

        }

        protected override void OnStop()
        {
            try
            {
                _startupLoggerSimple("Attempting to stop " + CONSTS.ProductName + " Service.");
                _bootstrap.Stop();
                _startupLoggerSimple(CONSTS.ProductName + " Service stopped.");
                base.OnStop();
            }
            catch (System.Reflection.TargetInvocationException e1)
            {
                Exception e = e1;
                if (e1.InnerException != null)
                    e = e1.InnerException;

                // Stop errors are logged but not rethrown, so OnStop still returns normally.
                _startupLogger("OnStop:ERROR: " + e, EventLogEntryType.Error);

            }
            catch (Exception e)
            {
                _startupLogger("OnStop:ERROR: " + e, EventLogEntryType.Error);
            }
        }

        protected override void OnShutdown()
        {
            try
            {
                _startupLoggerSimple("Attempting to shut down " + CONSTS.ProductName + " Service.");
                // Uses the same Stop call as OnStop; this handler is only called because
                // InitializeComponent sets CanShutdown.
                _bootstrap.Stop();
                _startupLoggerSimple(CONSTS.ProductName + " Service shut down.");
                base.OnShutdown();
            }
            catch (System.Reflection.TargetInvocationException e1)
            {
                Exception e = e1;
                if (e1.InnerException != null)
                    e = e1.InnerException;

                _startupLogger("OnShutDown:ERROR: " + e, EventLogEntryType.Error);
            }
            catch (Exception e)
            {
                _startupLogger("OnShutdown:ERROR: " + e, EventLogEntryType.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // This class never assigns components, so here only the base disposal has work to do.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ServiceName is the name the service control manager uses for this service.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanShutdown = true;
            this.ServiceName = "QVSource";

        }
    }
}
