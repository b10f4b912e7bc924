/*
 * Adapts a NameValueCollection to ISettingsReader, exposing its keys and string values. All
 * members are explicit interface implementations, so callers must hold the reader as
 * ISettingsReader to reach them.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.XPath;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorEngine.Dalnebex.Settings
{
    internal class NVCReader : ISettingsReader
    {
        private readonly NameValueCollection _nvc;

        internal NVCReader(NameValueCollection nvc)
        {
            _nvc = nvc;
        }

        #region Implementation of ISettingsReader
        IEnumerable<string> ISettingsReader.GetAllKeys()
        {
            List<string> l = new List<string>();
            // Keys are copied into a new list, so the returned sequence does not follow later
            // changes to the collection.
            foreach (string k in _nvc.Keys)
            {
                l.Add(k);
            }
            return l;
        }

        object ISettingsReader.GetSetting(string key)
        {
            // An absent key returns null. Several values stored under one key come back
            // comma-joined, which is how NameValueCollection returns them.
            return _nvc[key];
        }
        object ISettingsReader.GetSetting(string key, object defaultValue)
        {
            var res = _nvc[key];
            // A missing key and an empty string both fall back to defaultValue. The one-argument
            // overload instead returns the empty string unchanged.
            if (!string.IsNullOrEmpty(res))
            {
                return res;
            }
            return defaultValue;
        }
        #endregion
    }
}
