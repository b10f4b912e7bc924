/*
 * Appends one tab-separated line per API call to a daily text file per provider, and lets the
 * files in the same folder be listed, read and deleted through the log reader interface. The
 * abstract base builds each line and the file path, and hands only the file append to RunLocked.
 * The concrete subclass implements RunLocked with a static lock, so every tracker in the process
 * shares that lock. Nothing is logged when the global LogAPICalls setting is off, and a failed
 * append is swallowed so tracking never throws to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorEngine.Dalnebex.Connector_Services
{
    public class FileBasedAPIUsageTracker : FileBasedAPIUsageTrackerGeneric
    {
        public FileBasedAPIUsageTracker(string folder, string providerName, ILogger logger)
            : base(folder, providerName, logger)
        {
        }
        public FileBasedAPIUsageTracker(string folder, string providerName, ILogger logger, string[] additionalInfoForAllLogEntries)
            : base(folder, providerName, logger, additionalInfoForAllLogEntries)
        {
        }
        /// <summary>
        /// Static, so all instances in the process, whatever their folder or provider, take turns
        /// through this one lock.
        /// </summary>
        static private object _lock = new object();

        protected override void RunLocked(Action a)
        {
            lock (_lock)
            {
                a();
            }
        }
    }

    public abstract class FileBasedAPIUsageTrackerGeneric : IAPIUsageTracker, ILogReader
    {
        private readonly string[] _additionalInfoForAllLogEntries;
        protected readonly string ProviderName;
        protected readonly string LogDir;
        protected readonly ILogger Logger;

        protected abstract void RunLocked(Action a);

        public FileBasedAPIUsageTrackerGeneric(string folder, string providerName, ILogger logger, string[] additionalInfoForAllLogEntries)
        {
            ProviderName = providerName;
            LogDir = folder;
            Logger = logger;
            _additionalInfoForAllLogEntries = additionalInfoForAllLogEntries;
            // Creates the folder up front so that EnumerateFiles in GetIDs and the appends in
            // TrackAPICall find it.
            if (!Directory.Exists(LogDir))
                Directory.CreateDirectory(LogDir);
        }

        public FileBasedAPIUsageTrackerGeneric(string folder, string providerName, ILogger logger)
            : this(folder, providerName, logger, null)
        {
        }

        public IEnumerable<LogFile> GetIDs()
        {
            // Lists only *.txt files and does so lazily: files are enumerated, and each FileInfo
            // is built, only as the caller iterates. The ID is the bare file name, which
            // GetContents and Delete combine with LogDir again.
            return Directory.EnumerateFiles(LogDir, "*.txt").Select(a =>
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
            return Files.ReadTextFileEvenIfOpen(Path.Combine(LogDir, id));
        }


        public void Delete(string id)
        {
            File.Delete(Path.Combine(LogDir, id));
        }


        public void TrackAPICall(DateTime start, TrackingInfo trackingInfo)
        {
            DateTime now = DateTime.Now;
            if (!APIConnectorInterfaces.Helpers.Injected.GlobalSettingsMgr.LogAPICalls)
                return;
            // This check runs after the settings check, so a tracker without a provider name
            // throws only while API logging is switched on.
            if (string.IsNullOrEmpty(ProviderName))
            {
                throw new DalnebexException(
                    "Connector ID not set, this instance can only be used via the ILoggerReadable interface.");
            }
            // One file per provider per local calendar day, named {provider}_dd_MM_yyyy.txt, so a
            // new file starts at midnight.
            string file = Path.Combine(LogDir,  $"{ProviderName}_{MyExtensions.EXT_ToStringInvariant(now, "dd_MM_yyyy")}.txt");
            var textToLog = new List<string>();
            // The int cast truncates the duration to whole milliseconds before it becomes a
            // double, e.g. 1234.9 ms is logged as 1234.
            double ms = ((int)(now - start).TotalMilliseconds);
            // The column order is: timestamp, duration, the fixed extra values given at
            // construction, provider name, then each tracking info entry.
            textToLog.Add(MyExtensions.EXT_ToStringInvariant(now, CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_MS));
            textToLog.Add(Parsing.FormatToPointDecimal(ms));
            if (_additionalInfoForAllLogEntries != null)
            {
                foreach (var i in _additionalInfoForAllLogEntries)
                    textToLog.Add(i);
            }
            textToLog.Add(ProviderName);
            if (trackingInfo != null)
            {
                foreach (var i in trackingInfo)
                    textToLog.Add(i);
            }
            RunLocked(() =>
            {
                try
                {
                    // Tabs inside values become [TAB] so every line keeps its column layout. Null
                    // entries stay null, and string.Join writes them as empty fields.
                    var sanitised = textToLog.Select(a => a?.Replace("\t", "[TAB]"));
                    File.AppendAllText(file, string.Join("\t", sanitised) + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
