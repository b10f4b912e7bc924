/*
 * Writes log entries as single-line XML elements to a daily text file and exposes the folder's
 * files through the log reader interface. Every entry, whatever its level, first goes to the
 * registered listener and receives a sequence number; only entries at or above the level set in
 * the global settings reach the file. RunLocked, supplied by the subclasses, guards the shared
 * event counter, the file appends and the latest-error HTML file. File write errors are swallowed,
 * so logging does not throw to callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorEngine.Dalnebex.Connector_Services
{
    public abstract class XmlFileLoggerGeneric : ILogger, ILogReader, ISupportSimpleLogListener
    {
        /// <summary>
        /// Static, so the sequence numbers are shared by every logger instance; the increment is
        /// serialized only among instances whose RunLocked uses the same lock.
        /// </summary>
        static int _logEventId;

        private readonly Func<XElement[]> _getAdditionalElements;
        protected readonly string LogDir = "";

        /// <summary>
        /// Starts as a no-op so writeLog can call it unconditionally; SetListener replaces it.
        /// </summary>
        private Action<eLogLevel, string> _listener = (lev, str) => { };

        protected abstract void RunLocked(Action a);
        private const string FILE_EXT = ".txt";

        public XmlFileLoggerGeneric(string dir, Func<XElement[]> getAdditionalElements)
        {
            _getAdditionalElements = getAdditionalElements;
            if (!string.IsNullOrEmpty(LogDir))
                return;
            LogDir = dir;
            if (!Directory.Exists(LogDir))
                Directory.CreateDirectory(LogDir);
        }

        public XmlFileLoggerGeneric(string dir) : this(dir, null)
        {
        }

        /// <summary>
        /// Parsed from the settings string on every read, so a change to the setting applies to the
        /// next entry; a string that names no eLogLevel member makes Enum.Parse throw.
        /// </summary>
        public eLogLevel Level
            => (eLogLevel)Enum.Parse(typeof(eLogLevel), Injected.GlobalSettingsMgr.LoggingLevel);

        private void writeLog(eLogLevel level, object sender, string msg, Exception excp, AdditionalInfo additionalInfo)
        {
            _listener(level, GetType().Name + ": " + msg);
            var ourLogLevel = Level;
            // Compares the entry's level with the configured level through eLogLevel's numeric
            // order; entries below the configured level are still sent to the listener and
            // numbered, but are not written.
            bool shouldReportToDevUsingMonoDevelopSavedLogsIfSet = level >= ourLogLevel;
            XElement xml = null;
            RunLocked(() =>
            {
                // The number is read before the increment, so the first entry in the process is
                // numbered 0.
                xml = XmlLogEntry.GetXmlVersionOfLog(level, sender, msg, excp, (_logEventId).ToString(), additionalInfo);
                _logEventId++;
            });


            if (_getAdditionalElements != null)
            {
                // The extra elements are added to every entry, including entries that are then
                // filtered out by level.
                foreach (var e in _getAdditionalElements())
                    xml.Add(e);
            }

            if (!shouldReportToDevUsingMonoDevelopSavedLogsIfSet)
                return;
            // One file per local calendar day, named Log_dd_MM_yyyy.txt.
            string file = Path.Combine(LogDir, "Log_" + MyExtensions.EXT_ToStringInvariant(DateTime.Now, "dd_MM_yyyy") + FILE_EXT);
            RunLocked(() =>
            {
                try
                {
                    File.AppendAllText(file, xml + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (Exception)
                {
                }

            });
            // When running on Mono, Error and Warn entries that passed the level filter are also
            // echoed to the console.
            if (Env.IsRunningOnMono())
            {
                if (level == eLogLevel.Error || level == eLogLevel.Warn)
                    Console.WriteLine(xml);
            }
        }

        public IEnumerable<LogFile> GetIDs()
        {
            // Lists every file in the folder with no extension filter, so LatestError.html is
            // listed as well.
            return Directory.EnumerateFiles(LogDir).Select(a =>
            {
                var fi = new FileInfo(a);
                return new LogFile
                {
                    ID = fi.Name,
                    LastWritten = fi.LastWriteTime,
                    Size = fi.Length
                };
            });
        }

        public string GetContents(string id)
        {
            var path = Path.Combine(LogDir, id);
            if (!File.Exists(path))
                return null;
            // Returns null for an unknown ID instead of throwing.
            return Files.ReadTextFileEvenIfOpen(path);
        }

        public void Delete(string id)
        {
            File.Delete(Path.Combine(LogDir, id));
        }


        public void LogToTestOnly(object sender, string msg)
        {
        }

        public void Trace(object sender, string msg, AdditionalInfo additionalInfo = null)
        {
            writeLog(eLogLevel.Trace, sender, msg, null, additionalInfo);
        }

        public void Warn(object sender, Exception e, string msg, AdditionalInfo additionalInfo = null)
        {
            writeLog(eLogLevel.Warn, sender, msg, e, additionalInfo);
        }

        public void Warn(object sender, string msg, AdditionalInfo additionalInfo = null)
        {
            writeLog(eLogLevel.Warn, sender, msg, null, additionalInfo);
        }

        public void Info(object sender, string msg, AdditionalInfo additionalInfo = null)
        {
            writeLog(eLogLevel.Info, sender, msg, null, additionalInfo);
        }

        public void Error(object sender, Exception excp, string msg, AdditionalInfo additionalInfo = null)
        {
            writeLog(eLogLevel.Error, sender, msg, excp, additionalInfo);
        }

        public void SaveLatestErrorMessageAsHtml(string contents)
        {
            string file = Path.Combine(LogDir, "LatestError.html");
            RunLocked(() =>
            {
                File.WriteAllText(file, contents);
            });
        }

        public string GetLatestErrorMessageAsHtml()
        {
            string file = Path.Combine(LogDir, "LatestError.html");
            string res = "";
            RunLocked(() =>
            {
                // File.ReadAllText throws if SaveLatestErrorMessageAsHtml has never written the
                // file, and the exception leaves through RunLocked to the caller.
                res = File.ReadAllText(file);
            });
            return res;
        }

        public void SetListener(Action<eLogLevel, string> listener)
        {
            _listener = listener;
        }
    }

    public class XmlFileLogger : XmlFileLoggerGeneric
    {
        /// <summary>
        /// Static, so all XmlFileLogger instances in the process share one lock, and with it the
        /// event counter and the files.
        /// </summary>
        private static readonly object _lock = new object();

        public XmlFileLogger(string dir) : base(dir, null)
        {
        }

        public XmlFileLogger(string dir, Func<XElement[]> getAdditionalElements) : base(dir, getAdditionalElements)
        {

        }

        protected override void RunLocked(Action a)
        {
            lock (_lock)
            {
                a();
            }
        }
    }
}
