/*
 * Serializes the XML logger's counter updates and file access through a mutex obtained by a name
 * built from a hash of the log folder, so loggers created with the same folder string ask for the
 * same mutex. Unlike the mutex-based cache, a wait timeout raises nothing: the action is skipped.
 */
using System;
using System.Xml.Linq;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;

namespace APIConnectorEngine.Dalnebex.Connector_Services
{
    public class XmlFileLoggerWithMutex : XmlFileLoggerGeneric
    {
        private readonly System.Threading.Mutex _mutex;

        public XmlFileLoggerWithMutex(string dir, Func<XElement[]> getAdditionalElements) : base(dir, getAdditionalElements)
        {
            _mutex = Util.GetGloballyAccessibleMutex(nameof(XmlFileLoggerWithMutex) + "_" + Security.Hash(dir));
        }

        public XmlFileLoggerWithMutex(string dir) : this(dir, null)
        {
        }

        protected override void RunLocked(Action action)
        {
            bool lockTaken = false;
            try
            {
                try
                {
                    lockTaken = _mutex.WaitOne(5000, false);
                    // After five seconds without ownership, the action does not run. That log line
                    // or counter increment is dropped, and GetLatestErrorMessageAsHtml returns an
                    // empty string.
                    if (!lockTaken) return;
                }
                catch (System.Threading.AbandonedMutexException)
                {
                    // An abandoned mutex still passes ownership to this thread, so the action runs
                    // and the mutex is released in finally.
                    lockTaken = true;
                }
                action();
            }
            finally
            {
                if (lockTaken) _mutex.ReleaseMutex();
            }
        }
    }
}
