/*
 * Gives do-nothing versions of the logger, API usage tracker, cache and settings services, plus an
 * in-memory settings store. The logger, tracker and cache discard whatever they are given and
 * answer every query as if empty. The settings store keeps values in one dictionary, locked for
 * each call, so it can be shared between threads.
 */
using System;
using System.Collections.Generic;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorInterfaces.Dummy_Implementations
{
    /// <summary>
    /// Writes nothing; used where no log is wanted.
    /// </summary>
    public class DummyLogger : ILogger
    {
        /// <summary>
        /// Reports Error as its level, but every method below discards its message whatever the
        /// level.
        /// </summary>
        public eLogLevel Level => eLogLevel.Error;
        public void LogToTestOnly(object sender, string msg) { }
        public void Trace(object sender, string msg, AdditionalInfo additionalInfo = null) { }
        public void Info(object sender, string msg, AdditionalInfo additionalInfo = null) { }
        public void Warn(object sender, string msg, AdditionalInfo additionalInfo = null) { }
        public void Warn(object sender, Exception e, string msg, AdditionalInfo additionalInfo = null) { }
        public void Error(object sender, Exception excp, string msg, AdditionalInfo additionalInfo = null) { }
        public void SaveLatestErrorMessageAsHtml(string contents) { }
        /// <summary>
        /// Returns an empty string rather than null.
        /// </summary>
        public string GetLatestErrorMessageAsHtml() => "";
    }

    public class DummyAPIUsageTracker : IAPIUsageTracker
    {
        public void TrackAPICall(DateTime start, TrackingInfo trackingInfo) { }
    }

    /// <summary>
    /// A cache that keeps nothing, for connectors that need none.
    /// </summary>
    public class NotACache : ICache
    {
        /// <summary>
        /// The cache holds no state, so this single instance can be shared by every user.
        /// </summary>
        public static readonly NotACache Default = new NotACache();

        public void ClearCache() { }
        /// <summary>
        /// Nothing is ever stored, so the count of items cleared is always 0.
        /// </summary>
        public int ClearCache(string searchPattern, TimeSpan? ifOlderThan) => 0;
        public void SaveToCache(string key, string data) { }
        /// <summary>
        /// Reports true for any key, as if the item had been deleted.
        /// </summary>
        public bool DeleteCacheItemIfOlderThan(string key, TimeSpan deleteIfOlderThan) => true;
        /// <summary>
        /// Every lookup is a miss.
        /// </summary>
        public string GetFromCache(string key) => null;
        public ICachedItem GetCachedItem(string key) => null;
    }

    /// <summary>
    /// Settings kept in memory only, lost when the program ends.
    /// </summary>
    public class DummySettingsStorer : ISettingsStorer
    {
        private readonly Dictionary<string, object> _settings = new Dictionary<string, object>();

        public IEnumerable<string> GetAllKeys()
        {
            // Copies the keys while the lock is held, so a caller can enumerate them while other
            // threads change settings.
            lock (_settings) return new List<string>(_settings.Keys);
        }

        public object GetSetting(string key) => GetSetting(key, null);

        public object GetSetting(string key, object defaultValue)
        {
            object value;
            // A stored null counts as missing, e.g. after SaveSetting("a", null), GetSetting("a",
            // 5) returns 5.
            lock (_settings) return _settings.TryGetValue(key, out value) && value != null ? value : defaultValue;
        }

        public void SaveSetting(string key, object obj)
        {
            // Overwrites any value already stored under the key.
            lock (_settings) _settings[key] = obj;
        }

        public void DeleteSetting(string key)
        {
            // Removing a key that is not there does nothing.
            lock (_settings) _settings.Remove(key);
        }

        public void DeleteAllSettings()
        {
            lock (_settings) _settings.Clear();
        }
    }
}
