using System;
using System.Collections.Concurrent;

namespace APIConnectorInterfaces.Interfaces.Connector_Services
{
    /// <summary>
    /// A value read from an ISerialisationService, and whether one was kept.
    /// </summary>
    public class SerialisationServiceResult<T>
    {
        public SerialisationServiceResult(bool wasFound, T value)
        {
            WasFound = wasFound;
            Value = value;
        }

        public bool WasFound { get; }
        public T Value { get; private set; }

        /// <summary>
        /// Gives Value the default when nothing was kept.
        /// </summary>
        public SerialisationServiceResult<T> SetIfNotFound(T defaultValue)
        {
            if (!WasFound)
            {
                Value = defaultValue;
            }
            return this;
        }
    }

    /// <summary>
    /// Values kept in memory for the life of the program, one store per scope: each name a creator
    /// is called with gets its own part of the store, and every service for that name sees the same values.
    /// </summary>
    public class InMemorySerialisationService : ISerialisationService
    {
        private readonly ConcurrentDictionary<string, object> _store;
        private readonly string _name;

        public InMemorySerialisationService(ConcurrentDictionary<string, object> store, string name)
        {
            _store = store;
            _name = name;
        }

        /// <summary>
        /// A creator of services sharing one new store.
        /// </summary>
        public static Func<string, ISerialisationService> CreatorOfOneStore()
        {
            var store = new ConcurrentDictionary<string, object>();
            return name => new InMemorySerialisationService(store, name);
        }

        public string Load(string key) => GetObject<string>(key).Value;

        public void Save(string key, string value) => SaveObject(key, value);

        public SerialisationServiceResult<T> GetObject<T>(string key)
        {
            object value;
            return _store.TryGetValue(_name + "|" + key, out value) && value is T ? new SerialisationServiceResult<T>(true, (T)value) : new SerialisationServiceResult<T>(false, default(T));
        }

        public void SaveObject<T>(string key, T value)
        {
            _store[_name + "|" + key] = value;
        }

        public void RemoveObject<T>(string key)
        {
            object old;
            _store.TryRemove(_name + "|" + key, out old);
        }
    }
}
