/*
 * Adds encryption at rest in front of another ICache. Strings are UTF-8 encoded, protected with
 * Windows DPAPI for the current user plus a fixed entropy, and stored in the wrapped cache as
 * Base64; reads undo those steps in reverse. Clearing and age-based deletion pass straight
 * through, because they never touch content. Every call to the wrapped cache runs under one
 * per-instance lock, so concurrent callers of the same wrapper take turns. Failures in encryption,
 * decryption or the inner read and write are logged as warnings and become a skipped save or a
 * null result instead of an exception.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorEngine.Dalnebex.Connector_Services
{
    public sealed class EncryptedCacheWrapper : ICache
    {
        private readonly object _lock = new object();

        private readonly ICache _wrappedCache;
        private readonly ILogger _logger;
        /// <summary>
        /// Extra entropy mixed into both Protect and Unprotect. Data saved with one entropy value
        /// can only be read back with the same value, so changing it makes existing entries
        /// unreadable, and they then come back as null through the catch blocks.
        /// </summary>
        private static readonly byte[] Entropy = Convert.FromBase64String("PLACEHOLDERENTROPYBASE64VALUE000");

        public EncryptedCacheWrapper(ICache wrappedCache, ILogger logger)
        {
            _wrappedCache = wrappedCache;
            _logger = logger;
        }

        public void ClearCache()
        {
            lock (_lock)
            {
                _wrappedCache.ClearCache();
            }
        }

        public int ClearCache(string searchPattern, TimeSpan? ifOlderThan)
        {
            lock (_lock)
            {
                return _wrappedCache.ClearCache(searchPattern, ifOlderThan);
            }
        }

        public void SaveToCache(string key, string data)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException($"{nameof(key)} cannot be null or empty");
            }
            // A null value returns without writing anything, so an existing entry for the key is
            // left unchanged rather than overwritten.
            if (data == null)
            {
                //dont save null strings
                return;
            }
            lock (_lock)
            {
                try
                {
                    // The wrapped cache stores strings, so the encrypted bytes are Base64 encoded;
                    // the stored text is longer than the original because the DPAPI output is
                    // larger than its input.
                    string base64EncryptedBytes = Convert.ToBase64String(Protect(Encoding.UTF8.GetBytes(data)));
                    _wrappedCache.SaveToCache(key, base64EncryptedBytes);
                }
                catch (Exception e)
                {
                    _logger.Warn(this, e, $"Failure saving to cache (key={key})");
                }
            }
        }

        public bool DeleteCacheItemIfOlderThan(string key, TimeSpan deleteIfOlderThan)
        {
            lock (_lock)
            {
                return _wrappedCache.DeleteCacheItemIfOlderThan(key, deleteIfOlderThan);
            }
        }

        public string GetFromCache(string key)
        {
            // An empty key is only logged here; the lookup still goes to the wrapped cache.
            if (string.IsNullOrEmpty(key))
            {
                _logger.Warn(this, $"{nameof(GetFromCache)} key null or empty");
            }
            lock (_lock)
            {
                try
                {
                    string stringEnc = _wrappedCache.GetFromCache(key);
                    if (stringEnc == null)
                    {
                        return null;
                    }
                    // Reverses SaveToCache in opposite order. A stored value that was not produced
                    // by Protect for this user and entropy fails in FromBase64String or Unprotect
                    // and ends in the catch, which returns null.
                    return Encoding.UTF8.GetString(Unprotect(Convert.FromBase64String(stringEnc)));
                }
                catch (Exception e)
                {
                    _logger.Warn(this, e, $"Failure getting from cache (key={key})");
                    return null;
                }
            }
        }

        public ICachedItem GetCachedItem(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                _logger.Warn(this, $"{nameof(GetCachedItem)} key null or empty");
            }
            lock (_lock)
            {
                try
                {
                    var item = _wrappedCache.GetCachedItem(key);
                    // A missing item and an item with null data are both reported as a miss.
                    if (item == null || item.Data == null)
                    {
                        return null;
                    }
                    var createdAt = item.CreatedAt;
                    var data = Encoding.UTF8.GetString(Unprotect(Convert.FromBase64String(item.Data)));
                    // Rebuilds the item with the decrypted text and keeps the wrapped item's
                    // creation time, so age checks by callers still work.
                    return new CachedItem(createdAt, data);
                }
                catch (Exception e)
                {
                    _logger.Warn(this, e, $"Failure getting item from cache (key={key})");
                    return null;
                }
            }
        }

        private static byte[] Protect(byte[] data)
        {
            // CurrentUser scope ties the ciphertext to the Windows account running the process, so
            // another account cannot unprotect it.
            return ProtectedData.Protect(data, Entropy, DataProtectionScope.CurrentUser);
        }

        private static byte[] Unprotect(byte[] data)
        {
            return ProtectedData.Unprotect(data, Entropy, DataProtectionScope.CurrentUser);
        }
    }
}
