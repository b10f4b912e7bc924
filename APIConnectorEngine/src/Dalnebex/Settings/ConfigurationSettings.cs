/*
 * Stores configuration as an ordered list of key/value Setting pairs and offers dictionary-style
 * access over it. Every lookup is a linear scan using case-sensitive string equality on keys, so
 * cost grows with the number of settings.
 */
using System.Collections.Generic;

namespace APIConnectorEngine.Dalnebex.Settings
{
    public class Setting
    {
        public string Key;
        public object Value;
    }

    public class ConfigSettings
    {
        public readonly List<Setting> Settings = new List<Setting>();

        internal bool ContainsKey(string k)
        {
            return Settings.Find(a => a.Key == k) != null;
        }

        public object this[string key]
        {
            get
            {
                var item = Settings.Find(a => a.Key == key);
                // A missing key yields null, the same result as a key stored with a null value;
                // ContainsKey is the way to tell the two apart.
                return item?.Value;
            }
            set
            {
                var item = Settings.Find(a => a.Key == key);
                // Writing to an existing key replaces its value in place and keeps its position,
                // so keys stay unique when written through the indexer. Adding directly to
                // Settings can create duplicates, and lookups then see only the first match.
                if (item == null)
                    Settings.Add(new Setting { Key = key, Value = value }); // add new setting
                else
                    item.Value = value; // update existing setting
            }
        }
    }
}
