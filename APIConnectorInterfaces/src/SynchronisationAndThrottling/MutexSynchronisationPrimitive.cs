using System;
using System.Threading;

namespace APIConnectorInterfaces.SynchronisationAndThrottling
{
    /// <summary>
    /// A named mutex: one caller at a time among every instance made with the same name. Wait and
    /// Release are called on the same thread.
    /// </summary>
    public class MutexSynchronisationPrimitive : ISynchronisationPrimitive, IDisposable
    {
        private readonly Mutex _mutex;

        public MutexSynchronisationPrimitive(string name)
        {
            _mutex = new Mutex(false, name);
        }

        public void Wait()
        {
            try
            {
                _mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // The mutex is ours now: its last holder ended without releasing it.
            }
        }

        public void Release() => _mutex.ReleaseMutex();

        public void Dispose() => _mutex.Dispose();
    }
}
