using System.Threading;

namespace APIConnectorInterfaces.SynchronisationAndThrottling
{
    /// <summary>
    /// An in-process semaphore: up to maxConcurrent callers of this instance at once.
    /// </summary>
    public class SemaphoreSlimSynchronisationPrimitive : ISynchronisationPrimitive
    {
        private readonly SemaphoreSlim _semaphore;

        public SemaphoreSlimSynchronisationPrimitive(int maxConcurrent)
        {
            _semaphore = new SemaphoreSlim(maxConcurrent, maxConcurrent);
        }

        public void Wait() => _semaphore.Wait();

        public void Release() => _semaphore.Release();
    }
}
