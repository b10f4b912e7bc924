using System;
using System.Threading;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorEngine.Dalnebex.Connector_Services
{
    /// <summary>
    /// Serialises usage-log access across threads and processes with a named mutex keyed on a hash
    /// of the folder. Trackers sharing a folder share one lock, and different folders never wait on
    /// each other.
    /// </summary>
    public class FileBasedAPIUsageTrackerWithMutex : FileBasedAPIUsageTrackerGeneric
    {
        private readonly Mutex _mutex;

        // in this constructor, we can pass any number of additional info slots we wish for each and every log-item
        public FileBasedAPIUsageTrackerWithMutex(string folder, string providerName, ILogger logger, string[] additionalInfoForAllLogEntries) : base (folder, providerName, logger, additionalInfoForAllLogEntries)
        {
            _mutex = Util.GetGloballyAccessibleMutex(string.Format("{0}_{1}", "FileBasedAPIUsageTrackerWithMutex", Security.Hash(folder)));
        }
        /// <summary>
        /// No additional info is added to log entries.
        /// </summary>
        public FileBasedAPIUsageTrackerWithMutex(string folder, string providerName, ILogger logger)
            : this(folder, providerName, logger, null) { }

        /// <summary>
        /// The action runs on the calling thread, which must also release the mutex, since a Mutex
        /// belongs to the thread that acquired it. A Mutex is re-entrant, so nested calls on one
        /// thread do not deadlock.
        /// </summary>
        protected override void RunLocked(Action action)
        {
            bool isLocked = false;
            try
            {
                try
                {
                    // Wait until it is safe to enter, and do not enter if the request times out.
                    isLocked = _mutex.WaitOne(5000, false);
                    // After 5 seconds without the lock the action is skipped and TimeoutException
                    // propagates. isLocked stays false, so nothing is released.
                    if (!isLocked)
                        throw new TimeoutException(string.Format(
                            "TimeoutException in {0} waiting for exclusive access for LogDir={1}, ProviderName={2}", "FileBasedAPIUsageTrackerWithMutex", LogDir, ProviderName));
                }
                catch (AbandonedMutexException ae)
                {
                    // TL;DR: just flag it to be logged
                    // 
                    // The AbandonedMutexException is probably a NOT an error since the documentation for AbandonedMutexException states:
                    //      Exception thrown when one thread acquires a Mutex object that another thread has abandoned by exiting without releasing it.

                    Logger.Warn(this, ae,
                        string.Format("AbandonedMutexException in {0} for LogDir={1}, ProviderName={2}", "FileBasedAPIUsageTrackerWithMutex", LogDir, ProviderName));

                    // Note: to go further on this matter, we would have to re-read the entry we think our mutex-ed process changed, and re-verify the whole thing, and THEN call the action
                    //       and that is more than the abandoned thread was able to finish, and what good would it be since it still hanged?

                    isLocked = true;
                    // Abandoned locks are acceptable as when no one will ever clear that log file anyway, so we: let action() proceed much like we wold have in a normal locked state
                }


                // Place code to access non-reentrant resources here.
                action();
            }
            finally
            {
                // Whatever happens, release the mutex at the end.
                if (isLocked)
                {
                    // This also runs after an AbandonedMutexException, because the wait then did
                    // acquire the mutex. Skipping it would leave the mutex held by this thread.
                    _mutex.ReleaseMutex();
                }
            }
        }
    }
}
