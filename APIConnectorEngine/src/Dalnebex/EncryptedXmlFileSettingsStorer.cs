/*
 * Wraps one XML settings storer per file path and serialises every call through an instance lock,
 * encrypting values for the *Encrypted* methods. Create picks the plain storer on Mono and the
 * mutex-backed one otherwise, and refuses a second non-test instance for a path already recorded.
 * Encrypted reads that fail fall back to an older decrypt routine and then re-save the value with
 * the current encryption. Plain and encrypted methods share one file and one lock, so a key read
 * with the wrong kind of method returns ciphertext or fails to decrypt.
 */
namespace APIConnectorEngine.Dalnebex
{
  using APIConnectorEngine.Dalnebex.Settings;

  using APIConnectorInterfaces.Helpers;
  using APIConnectorInterfaces.Interfaces.Connector_Services;

  using System;
  using System.Collections.Generic;
  using System.Security.Cryptography;

  /// <summary>
  /// Makes a ISettingsStorer threadsafe by wrapping calls with a lock. Encrypts and decrypts certain values.
  /// </summary>
  public sealed class EncryptedXmlFileSettingsStorer:IEncryptedSettingsStorer
  {
    private readonly ISettingsStorer _wrappedSettingsStorer;
    private readonly ILogger _logger;

    /// <summary>
    /// This per-instance lock only serialises calls made through this object. Protection between
    /// instances or processes comes from the wrapped storer's own RunLocked.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// Paths are recorded for the life of the process and never removed. They are compared as exact
    /// strings, so two spellings of the same file count as different paths.
    /// </summary>
    private static readonly List<string> _filePathsInUse = new List<string>();

    public static IEncryptedSettingsStorer Create(string filePath, ILogger logger)
    {
      return EncryptedXmlFileSettingsStorer.Create(filePath, logger, forTest:false);
    }

    public static IEncryptedSettingsStorer CreateForTest(string filePath, ILogger logger)
    {
      return EncryptedXmlFileSettingsStorer.Create(filePath, logger, forTest:true);
    }

    private static IEncryptedSettingsStorer Create(string filePath, ILogger logger, bool forTest)
    {
      // CreateForTest skips this check, so tests can open one path repeatedly, but the path is
      // still recorded.
      if (!forTest && EncryptedXmlFileSettingsStorer._filePathsInUse.Contains(filePath))
      {
        throw new InvalidOperationException($"Already created a {typeof(EncryptedXmlFileSettingsStorer).Name} for path={filePath}");
      }

      _filePathsInUse.Add(filePath);

      string dirName=System.IO.Path.GetDirectoryName(filePath);

      if (!System.IO.Directory.Exists(dirName))
      {
        System.IO.Directory.CreateDirectory(dirName);
      }

      ISettingsStorer settingsStorer;

      if (Env.IsRunningOnMono())
      {
        settingsStorer = new XmlFileSettingsStorer(filePath, logger);
      }
      else
      {
        settingsStorer = new XmlFileSettingsStorerWithMutex(filePath, logger);
      }

      logger.Trace(typeof(EncryptedXmlFileSettingsStorer).Name, $"{settingsStorer.GetType().Name} created, path={filePath}");

      return new EncryptedXmlFileSettingsStorer(settingsStorer, logger);
    }

    private EncryptedXmlFileSettingsStorer(ISettingsStorer wrappedSettingsStorer,ILogger logger)
    {
      _wrappedSettingsStorer = wrappedSettingsStorer;
      _logger=logger;
    }

    #region Methods from ISettingsStorer

    public object GetSetting(string key)
    {
      lock (_lock)
      {
        return _wrappedSettingsStorer.GetSetting(key);
      }
    }

    public IEnumerable<string> GetAllKeys()
    {
      lock (_lock)
      {
        return _wrappedSettingsStorer.GetAllKeys();
      }
    }

    public object GetSetting(string key,object defaultValue)
    {
      lock (_lock)
      {
        return _wrappedSettingsStorer.GetSetting(key,defaultValue);
      }
    }

    public void SaveSetting(string key,object obj)
    {
      lock (_lock)
      {
        _wrappedSettingsStorer.SaveSetting(key,obj);
      }
    }

    public void DeleteSetting(string key)
    {
      lock (_lock)
      {
        _wrappedSettingsStorer.DeleteSetting(key);
      }
    }

    public void DeleteAllSettings()
    {
      lock (_lock)
      {
        _wrappedSettingsStorer.DeleteAllSettings();
      }
    }

    #endregion

    #region Methods from IEncryptedSettingsStorer

    public object GetEncryptedSetting(string key)
    {
      lock (_lock)
      {
        // A missing key comes back as null, and SafeDecrypt passes null through unchanged.
        return this.SafeDecrypt(key,_wrappedSettingsStorer.GetSetting(key));
      }
    }

    public object GetEncryptedSetting(string key,object defaultValue)
    {
      lock (_lock)
      {
        // When the key is missing, the default value is returned as given and is never decrypted.
        object storedValue=_wrappedSettingsStorer.GetSetting(key,null);
        // A value that is present but fails both decryptions throws here instead of returning
        // defaultValue.
        return storedValue == null ? defaultValue : this.SafeDecrypt(key,storedValue);
      }
    }

    public void SaveEncryptedSetting(string key,object obj)
    {
      lock (_lock)
      {
        // Only obj.ToString() is encrypted, so the original type is lost on the way back. A null
        // obj is stored as null without encryption.
        _wrappedSettingsStorer.SaveSetting(key,this.SafeEncrypt(obj));
      }
    }

    // For reading settings
    private object SafeDecrypt(string key,object value)
    {
      if (value == null)
      {
        return value;
      }

      // Each of the three catches below sends every kind of failure to the same fallback, so their
      // behaviour is identical.
      try
      {
        return DalnebexHelpers.AESMaster.Decrypt(value.ToString());
      }
      catch (CryptographicException _castException)
      {
        return this.DeprecatedDecryptAndResave(key,value,_castException);
      }
      catch (FormatException _formatException)
      {
        return this.DeprecatedDecryptAndResave(key,value,_formatException);
      }
      catch (Exception _exception)
      {
        return this.DeprecatedDecryptAndResave(key,value,_exception);
      }
    }

    /// <summary>
    /// Deals with decryption of settings done with the older method.
    /// When old settings are found they are re-saved encrypted using the latest encryption method
    /// </summary>
    private object DeprecatedDecryptAndResave(string key,object value,Exception originalException)
    {
      this._logger.Info(this,$"Failed to decrypt setting for key '{key}'. Reason: {originalException.Message}. Retrying...");

      if (value == null)
      {
        return value;
      }

      string decryptedValue=null;

      try
      {
        decryptedValue = DalnebexHelpers.FIPS_DecryptString_OBSOLETE(value.ToString());

        this._logger.Info(this,$"Successfully decrypted setting for key '{key}'.");
      }
      catch (Exception ex2)
      {
        this._logger.Warn(this,$"Failed to decrypt setting for key '{key}' on second attempt. Reason: {ex2}.");
        // The older routine's exception is rethrown, so the caller sees that error rather than the
        // first one.
        throw;
      }

      try
      {
        // Re-save the setting encrypted using the latest method
        this.SaveEncryptedSetting(key,decryptedValue);

        this._logger.Info(this,$"Successfully re-saved setting for key '{key}'.");
      }
      catch (Exception ex3)
      {
        // don't want to throw in the event of a failure to re-save because we sucessfully read the setting.
        this._logger.Warn(this,$"Failed to re-save setting for key '{key}'. Reason: {ex3}.");
      }

      // The plain text is returned even if the re-save failed, in which case the next read goes
      // through this fallback again.
      return decryptedValue;
    }

    // For saving settings
    private object SafeEncrypt(object value)
    {
      if (value == null)
      {
        return value;
      }

      return DalnebexHelpers.MasterEncrypt(value.ToString());
    }

    #endregion
  }
}
