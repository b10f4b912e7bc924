using System;
using System.Globalization;
using System.Threading;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorInterfaces.HTTP_and_Authorisation
{
    public interface ICallThrottler
    {
        /// <summary>
        /// Blocks until the next call may be made, and counts it as made.
        /// </summary>
        void Wait();

        /// <summary>
        /// 0 or less lets calls through at once.
        /// </summary>
        void SetMinimumMilliSecondsBetweenRequests(int minimumMilliSecondsBetweenRequests);
    }
}

namespace APIConnectorInterfaces
{
    /// <summary>
    /// Lets calls through no closer together than a minimum time. A throttler kept in a store is
    /// shared by the requests that use it; throttlers made per request share the time of the last
    /// call through a serialisation service, under the key given.
    /// </summary>
    public class CallThrottler : HTTP_and_Authorisation.ICallThrottler
    {
        private readonly object _lock = new object();
        private readonly ISerialisationService _store;
        private readonly string _key;
        private int _minimumMilliSecondsBetweenRequests;
        private DateTime _lastCall = DateTime.MinValue;

        public CallThrottler(int minimumMilliSecondsBetweenRequests, ISerialisationService serialisationService = null, string key = null)
        {
            _minimumMilliSecondsBetweenRequests = minimumMilliSecondsBetweenRequests;
            _store = serialisationService;
            _key = key;
        }

        /// <summary>
        /// At most maxCallsInPeriod calls in each period (a minute when not given), spaced evenly.
        /// </summary>
        public CallThrottler(TimeSpan? period = null, int maxCallsInPeriod = 60)
            : this((int)((period ?? TimeSpan.FromMinutes(1)).TotalMilliseconds / Math.Max(1, maxCallsInPeriod)))
        {
        }

        public static CallThrottler CreateFromMaxCallsPerMinute(int maxCallsPerMinute)
        {
            var throttler = new CallThrottler(0);
            throttler.SetMaxCallsPerMinute(maxCallsPerMinute);
            return throttler;
        }

        /// <summary>
        /// E.g. 60 lets one call through a second; 0 or less sets no limit.
        /// </summary>
        public void SetMaxCallsPerMinute(int maxCallsPerMinute)
        {
            _minimumMilliSecondsBetweenRequests = maxCallsPerMinute > 0 ? 60000 / maxCallsPerMinute : 0;
        }

        public void Wait()
        {
            lock (_lock)
            {
                long ticks;
                var last = _store != null && long.TryParse(_store.Load(_key), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks) ? new DateTime(ticks) : _lastCall;
                var wait = last.AddMilliseconds(_minimumMilliSecondsBetweenRequests) - DateTime.UtcNow;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
                _lastCall = DateTime.UtcNow;
                _store?.Save(_key, _lastCall.Ticks.ToString(CultureInfo.InvariantCulture));
            }
        }

        public void SetMinimumMilliSecondsBetweenRequests(int minimumMilliSecondsBetweenRequests)
        {
            _minimumMilliSecondsBetweenRequests = minimumMilliSecondsBetweenRequests;
        }
    }
}
