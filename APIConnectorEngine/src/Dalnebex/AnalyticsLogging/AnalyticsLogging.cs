using System;
using APIConnectorInterfaces.Interfaces;

namespace APIConnectorEngine.Dalnebex.AnalyticsLogging
{

    /// <summary>
    /// 
    /// This class holds the GlobalSink instance to allow static access from everywhere, we use global access, because the connector engine
    ///  is a singleton, that creates itself. No class can inject any other instance into the creation of this singleton.
    /// 
    /// </summary>
    public class AnalyticsLogging
    {

        /// <summary>
        /// Fixed for the life of the type in this AppDomain and handed to every sink set later.
        /// </summary>
        private static readonly string _session = Guid.NewGuid().ToString();

        public static string GetSessionID() { return _session; }

        /// <summary>
        /// Until SetGlobalSink runs, events go to a no-op sink and are lost, not buffered.
        /// </summary>
        private static IAnalyticsSink _GlobalSink = new DummyAnalyticsSink();        

        public static void SetGlobalSink(IAnalyticsSink sink)
        {
            // Configure runs before the swap, so readers never get an unconfigured sink. A null
            // sink throws here and the previous sink stays in place.
            sink.Configure(_session);
            _GlobalSink = sink;
        }

        public static IAnalyticsSink GlobalSink
        {
            get
            {
                var dummy = _GlobalSink; // > just to auto init dummy sink
                return _GlobalSink;
            }
        }
    }

    /// <summary>
    /// Every member does nothing; this is the default sink.
    /// </summary>
    public class DummyAnalyticsSink : IAnalyticsSink
    {
        public void Configure(string sessionId) { }
        public void LogDataRequestEvent(string providerName, string category, string label) { }
        public void LogDataRequestTableLoad(string providerName, string tableName, string extraInfo) { }

        public void LogGlobalEvent(eEvents evt) { }
        public void LogError(string msg) { }

        public void FlushRemaining() { }
    }

}
