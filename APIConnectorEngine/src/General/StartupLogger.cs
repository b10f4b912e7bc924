/*
 * Writes timestamped startup messages to the console and to a file under the application's base
 * directory, deleting that file when a logger is created. One static lock, shared by every
 * instance, serialises file access. File errors are swallowed, so they never reach callers.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace APIConnectorEngine.General
{
    public sealed class StartupLogger
    {
        private static readonly object _lock = new object();
        private readonly string _file;

        public StartupLogger(string fileName)
        {
            _file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            DeleteLog();
        }

        public void DeleteLog()
        {
            lock (_lock)
            {
                try
                {
                    if (File.Exists(_file))
                    {
                        File.Delete(_file);
                    }
                }
                catch (Exception)
                {
                    // the startup log is best effort only
                }
            }
        }

        public void LogToStartUpLog(string msg, EventLogEntryType? type = null)
        {
            // The timestamp uses the current culture's date format and is tab-separated from the
            // message.
            string line = DateTime.Now + "\t" + msg;
            Console.WriteLine(line);
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(_file, line + Environment.NewLine);
                }
                catch (Exception)
                {
                    // the startup log is best effort only
                }
            }
        }
    }
}
