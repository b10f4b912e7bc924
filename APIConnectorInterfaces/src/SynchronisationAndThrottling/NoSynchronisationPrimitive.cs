using System;

namespace APIConnectorInterfaces.SynchronisationAndThrottling
{
    /// <summary>
    /// No limit: the work runs at once, on the caller's thread.
    /// </summary>
    public static class NoSynchronisationPrimitive
    {
        public static readonly Action<Action> DEFAULT_NO_RUNNER = work => work();
    }
}
