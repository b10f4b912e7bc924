using System;
using System.Threading;

namespace APIConnectorInterfaces.SynchronisationAndThrottling
{
    /// <summary>
    /// Limits how many callers run a piece of work at once.
    /// </summary>
    public interface ISynchronisationPrimitive
    {
        void Wait();
        void Release();
    }

    /// <summary>
    /// A named semaphore: every instance made with the same name shares the same count of places.
    /// </summary>
    public class SemaphoreSynchronisationPrimitive : ISynchronisationPrimitive, IDisposable
    {
        private readonly Semaphore _semaphore;

        public SemaphoreSynchronisationPrimitive(int maxConcurrent, string name)
        {
            _semaphore = new Semaphore(maxConcurrent, maxConcurrent, name);
        }

        public void Wait() => _semaphore.WaitOne();

        public void Release() => _semaphore.Release();

        public void Dispose() => _semaphore.Dispose();
    }
}
