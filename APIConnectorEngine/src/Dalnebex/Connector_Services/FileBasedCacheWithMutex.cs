/*
 * Runs the file cache's writes and deletes under a mutex obtained by name instead of an in-process
 * lock. The name combines the class name with a hash of the cache folder, so instances built with
 * the same folder string ask for the same mutex name. If waiting for the mutex times out, an
 * exception is thrown. SaveToCache logs that exception, while the delete and clear paths pass it
 * to the caller.
 */
using System;
using System.Threading;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorEngine.Dalnebex.Connector_Services
{
    public class FileBasedCacheWithMutex : FileBasedCacheGeneric
    {
        private readonly Mutex _mutex;

        public FileBasedCacheWithMutex(string cacheFolder, ILogger logger) : this(cacheFolder, DefaultFileExtension, logger)
        {
        }

        public FileBasedCacheWithMutex(string cacheFolder, string fileExtension, ILogger logger) : base(cacheFolder, fileExtension, logger)
        {
            _mutex = Util.GetGloballyAccessibleMutex(nameof(FileBasedCacheWithMutex) + "_" + Security.Hash(cacheFolder));
        }
        protected override void RunLocked(Action action)
        {
            bool lockTaken = false;
            try
            {
                try
                {
                    // Waits at most five seconds for ownership before giving up with a
                    // TimeoutException.
                    lockTaken = _mutex.WaitOne(5000, false);
                    if (!lockTaken)
                    {
                        throw new TimeoutException($"Timeout waiting for exclusive access in {nameof(FileBasedCacheWithMutex)} for cacheFolder={CacheFolder}");
                    }
                }
                catch (AbandonedMutexException ex)
                {
                    Logger.Warn(this, ex, $"AbandonedMutexException in {nameof(FileBasedCacheWithMutex)} for cacheFolder={CacheFolder}");
                    // When the wait ends in AbandonedMutexException, this thread still becomes the
                    // owner, so the action runs and the finally block releases the mutex.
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
