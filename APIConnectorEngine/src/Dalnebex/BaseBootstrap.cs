/*
 * Runs application startup and shutdown as a template: subclasses supply system-info logging, UI
 * setup, the app root and config path, and the common and version-specific start and stop steps.
 * Both public entry points log system info and then call Start, which records the engine version,
 * runs StartCommon and then StartSpecificVersion. The interactive path also refuses
 * non-interactive sessions, warns about the .NET version, and turns exceptions from Start into log
 * lines or message boxes. The service path does none of this, so its exceptions reach the caller.
 * Stop runs StopSpecificVersion and then Security.Cleanup.
 */
using System;
using APIConnectorEngine.Dalnebex;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorEngine.Dalnebex
{
	using System.Net;
	using System.Reflection;
	using System.Windows.Forms;

	public abstract class BaseBootstrap
	{
		/// <summary>
		/// Receives every startup progress and error line, and is also handed to the argument
		/// parser.
		/// </summary>
		protected readonly Action<string> _startupLogger;
		/// <summary>
		/// Built in the constructor; its SkipUserInteractiveCheck and IsWinForms flags decide
		/// whether startup is refused and whether a message goes to a message box or to the logger.
		/// </summary>
		protected readonly CommandLineArgsParser _commandLineArgs;

		protected abstract void LogSystemInfo();
		protected abstract void InitUi();
		protected abstract string AppRoot {get;}
		protected abstract string RelativeConfigFilePath { get; }
		protected abstract void StartCommon(string appRoot, string relativeConfigFilePath);
		protected abstract void StartSpecificVersion(bool isService);
		protected abstract void StopSpecificVersion();


		protected BaseBootstrap(Action<string> startupLogger)
		{
			_startupLogger = startupLogger;
			_commandLineArgs = new CommandLineArgsParser(startupLogger);
		}












		/// <summary>
		/// Every exception from Start is caught and reported here, so the method returns normally
		/// whether or not startup succeeded.
		/// </summary>
		public void StartNonServiceVersion()
		{
			_startupLogger("StartNonServiceVersion entered.");
			LogSystemInfo();

			// InitUi runs before the checks below, so it has already run even when one of them
			// makes the method return.
			InitUi();

			//requires a special flag in config file or command line skip flag to start otherwise
			if (!Environment.UserInteractive)
			{
				// A non-interactive session continues only with the skip flag or on Mono;
				// otherwise the message is logged and nothing is started.
				if (_commandLineArgs.SkipUserInteractiveCheck)
				{
					_startupLogger("Explicitly ignoring UserInteractive check...");
				}
				else if (Env.IsRunningOnMono() == false)
				{
					var message = $"This application must be run in user interactive mode. Please use a server licence for {CONSTS.ProductName} and configure as a windows service for server usage.";
					_startupLogger(message);
					return;
				}
			}

			// Item1 is the pass flag. A failed check only warns: in WinForms mode OK continues and
			// Cancel aborts, and in other modes the message is logged and startup continues.
			if (GeneralHelpers.CheckDotNet4_5_2().Item1 == false)
			{
				var url = APIConnectorBase.ConvertHelpIdToURL("helpid:Install_web_connectors");
				var message = $"It appears the .NET 4.5.2 or later is not installed on this system which is needed for the application to run {Env.GetOsIndependentNewLines(2)}You will find the link to the download this on the prerequisites section of the help ({url}).";
				if (_commandLineArgs.IsWinForms)
				{
					if (MessageBox.Show(message, "Incorrect .NET Version", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.Cancel)
					{
						_startupLogger("Incorrect .NET Version, user cancelled.");
						return;
					}
					_startupLogger("Incorrect .NET Version, user OK'd.");
				}
				else
				{
					_startupLogger(message);
				}
			}

			try
			{
				Start(false);
			}
			catch (ReflectionTypeLoadException rex)
			{
				// Type-load failures are written to the log with the loader's details and are
				// never shown in a message box, even in WinForms mode.
				_startupLogger("ReflectionTypeLoadException = " + rex.ReflectionTypeLoadExceptionToString() + " (" + rex + ")");
			}
			catch (Exception e)
			{
				var x = e.Message;
				// Known failures are matched by exact equality of the exception message with a
				// constant, so a message with any extra text falls through to the generic branch.
				if (x == CONSTS.LICENCE_TIME_LIMIT_EXCEEDED)
				{
					var message = "There is a new version available for download. Please take this opportunity to use the most recent version.";
					if (_commandLineArgs.IsWinForms)
					{
						MessageBox.Show(message + Env.GetOsIndependentNewLines(2) + $"You can contact us at {CONSTS.SupportLink} if this does not help.", $"{CONSTS.ProductName} Startup Error");
					}
					else
					{
						_startupLogger(message);
					}
					_startupLogger(x);
					return;
				}

				// A rejected EULA is only logged, with no dialog.
				if (x == CONSTS.EULA_NOT_ACCEPTED)
				{
					_startupLogger(x);
					return;
				}

				if (x == CONSTS.MULTIPLE_INSTANCES_NOT_PERMITTED)
				{
					var message = $"It looks like you have tried to launch multiple instances of {CONSTS.ProductName} (which is not supported with your current licence).{Env.GetOsIndependentNewLines(2)}"
								  + $"This is often caused by trying to launch {CONSTS.ProductName} when it is already running (either as a Windows Service or in Desktop mode). For example:{Env.GetOsIndependentNewLines(1)}" +
								  $"- Trying to launch {CONSTS.ProductName} when it was already running." +
								  $"{Env.GetOsIndependentNewLines(1)}- Having the Windows Service version of {CONSTS.ProductName} running and then trying to launch it again manually.{Env.GetOsIndependentNewLines(2)}" +
								  $"In general, if {CONSTS.ProductName} is already running either you should be able to browse to it at the location configured and shown in the startup log (by default this will be http://localhost:5555/web.)";

					if (_commandLineArgs.IsWinForms)
					{
						MessageBox.Show(message + Env.GetOsIndependentNewLines(2) + $"You can contact us at {CONSTS.SupportLink} if this does not help.", $"{CONSTS.ProductName} Startup Error");
					}
					else
					{
						_startupLogger(message);
					}
					_startupLogger(x);
					return;
				}
				// Any other exception is logged in full and then reported with its inner
				// exception.
				_startupLogger("Exception = " + e);

				var msg = $"An unexpected error has occurred [1] - please copy this message (Ctrl+c) and send to {CONSTS.SupportLink}:{Env.GetOsIndependentNewLines(2)}{e}{Env.GetOsIndependentNewLines(2)}{e.InnerException}{Env.GetOsIndependentNewLines(2)}Please try restarting {CONSTS.ProductName}.";
				if (_commandLineArgs.IsWinForms)
				{
					MessageBox.Show(msg, $"{CONSTS.ProductName} Startup Error");
				}
				else
				{
					_startupLogger(msg);
				}
			}

			// Reached after a successful start or a generic or type-load failure; the specific
			// branches above return before this line.
			_startupLogger("StartNonServiceVersion exiting.");
		}



		/// <summary>
		/// No user-interactive check, no .NET check and no exception handling, so a failure
		/// propagates to whatever hosts the service.
		/// </summary>
		public void StartServiceVersion()
		{
			_startupLogger("StartServiceVersion entered.");
			LogSystemInfo();
			Start(true);
			_startupLogger("StartServiceVersion exiting.");
		}


		/// <summary>
		/// The engine version is set before StartCommon, and the common setup always runs before
		/// the version-specific start.
		/// </summary>
		private void Start(bool isService)
		{
			_startupLogger("Start called. isService = " + isService);
			Injected.SetEngineVersion(GeneralHelpers.GetEngineVersion());

			StartCommon(AppRoot, RelativeConfigFilePath);
			StartSpecificVersion(isService);
		}



		public static void LogGlobalSettingsToStartup(IGlobalSettingsMgr settings, Action<string> logger)
		{
			logger("");
			logger("Global Settings...");
			logger("LoggingLevel=" + settings.LoggingLevel);
			logger("LogAPICalls=" + settings.LogAPICalls);
			logger("UseProxy=" + settings.UseProxy);
			logger($"Port={settings.Port}");
			logger("");
		}




		/// <summary>
		/// The UI-thread handler is added only in WinForms mode; the app-domain handler is always
		/// added, and each call adds another pair.
		/// </summary>
		protected void SetupUnhandledExceptionHandlers(ILogger logger)
		{
			if (_commandLineArgs.IsWinForms)
			{
				Application.ThreadException += (s, e) =>
				{
					var text = "Application.ThreadException: " + e.Exception;
					logger.Error(this, e.Exception, "Application.ThreadException: " + e.Exception.Message);
				};
			}
			AppDomain.CurrentDomain.UnhandledException += (s, e) =>
			{
				var text = "CurrentDomain.UnhandledException: " + e.ExceptionObject;
				// ExceptionObject may not be an Exception, so it is wrapped in a DalnebexException for
				// logging.
				logger.Error(this, new DalnebexException(text), text);
			};		
		}

		protected void SetDefaultWebProxy()
		{
			// Sets the process-wide default, which applies to every WebRequest that does not set
			// its own proxy.
			WebRequest.DefaultWebProxy = Web.GetProxy();
		}


		/// <summary>
		/// The version-specific stop runs before Security.Cleanup.
		/// </summary>
		public void Stop()
		{
			_startupLogger("Stop entered.");
			StopSpecificVersion();
			Security.Cleanup();
			_startupLogger("Stop exiting.");
		}
	}
}
