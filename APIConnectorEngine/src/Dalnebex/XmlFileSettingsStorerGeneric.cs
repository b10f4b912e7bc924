/*
 * Persists key/value settings as one XML-serialised ConfigSettings document. The document is
 * reloaded from disk on every call and rewritten whole on every change. Subclasses supply
 * RunLocked, which wraps each load-modify-save so that writers do not interleave. A missing file
 * reads as an empty set of settings, and DeleteAllSettings simply removes the file.
 */
using APIConnectorEngine.Dalnebex.Settings;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace APIConnectorEngine.Dalnebex
{
  /// <summary>
  /// Stores settings to a file on disk (XML).
  /// This class should always be used wrapped in an EncryptedXmlFileSettingsStorer.
  /// Must be subclassed and locking logic implemented in RunLocked.
  /// </summary>
  public abstract class XmlFileSettingsStorerGeneric:ISettingsStorer
  {
    protected XmlFileSettingsStorerGeneric(string settingsFilePath,ILogger logger)
    {
      // An empty path also throws ArgumentNullException.
      if (String.IsNullOrEmpty(settingsFilePath))
      {
        throw new ArgumentNullException("settingsFilePath");
      }

      this.SettingsFilePath=settingsFilePath;
      this.Logger=logger;

      this.Logger.Trace(this,$"Creating XmlFileSettingsStorer for settings file '{this.SettingsFilePath}'");

      string dirName=new FileInfo(this.SettingsFilePath).DirectoryName;

      // The directory is created up front so that SaveSettings' OpenWrite can create the file on
      // the first save.
      if (!Directory.Exists(dirName))
      {
        this.Logger.Trace(this,$"Creating directory {dirName}");

        Directory.CreateDirectory(dirName);
      }
    }

    private ConfigSettings LoadSettings()
    {
      // With no file, reads return null or the default, and the first save creates the file.
      if (!File.Exists(this.SettingsFilePath))
      {
        return new ConfigSettings();
      }

      using (FileStream fs=File.OpenRead(this.SettingsFilePath))
      using (XmlReader reader=XmlReader.Create(fs,XML_READER_SETTINGS))
      {
        // A null result from the deserializer is replaced with an empty ConfigSettings, so callers
        // can always use .Settings.
        ConfigSettings cfg= (ConfigSettings)_serializer.Deserialize(reader);

        if (cfg == null)
        {
          cfg=new ConfigSettings();
        }

        return cfg;
      }
    }

    private void SaveSettings(ConfigSettings settings)
    {
      // OpenWrite does not truncate, so SetLength(0) is needed; otherwise a shorter document would
      // leave old bytes at the end of the file. The document is built in memory first, so a value
      // that cannot be serialized throws before the file is truncated.
      using (FileStream fs=File.OpenWrite(this.SettingsFilePath))
      {
        var ms=new MemoryStream();
        using (XmlWriter writer=XmlWriter.Create(ms,XML_WRITER_SETTINGS))
        {
          _serializer.Serialize(writer,settings);
        }
        // Reset to zero length
        fs.SetLength(0);
        ms.WriteTo(fs);
      }
    }

    public void DeleteAllSettings()
    {
      this.RunLocked(()=>
      {
        if (File.Exists(this.SettingsFilePath))
        {
          File.Delete(this.SettingsFilePath);
        }
      }
      );
    }

    public void DeleteSetting(string key)
    {
      this.RunLocked(()=>
      {
        ConfigSettings settings = this.LoadSettings();

        // SingleOrDefault throws InvalidOperationException if the file holds two settings with the
        // same key. Keys are compared case-sensitively. The same lookup in SaveSetting and
        // GetSetting behaves the same way.
        Setting existingSetting = settings.Settings.SingleOrDefault(s=>s.Key == key);

        if (existingSetting != null)
        {
          settings.Settings.Remove(existingSetting);
          // The file is rewritten only when a setting was actually removed; deleting a missing key
          // leaves it untouched.
          this.SaveSettings(settings);
        }
      }
      );
    }

    public void SaveSetting(string key,object obj)
    {
      this.RunLocked(()=>
      {
        ConfigSettings settings = this.LoadSettings();

        Setting existingSetting = settings.Settings.SingleOrDefault(s=>s.Key == key);

        if (existingSetting == null)
        {
          settings.Settings.Add(new Setting() { Key=key,Value=obj });
        }
        else
        {
          existingSetting.Value=obj;
        }

        this.SaveSettings(settings);
      }
      );
    }

    public IEnumerable<string> GetAllKeys()
    {
      ConfigSettings settings = null;

      // Only the load runs under the lock. The lookup below works on this call's own copy of the
      // settings after the lock is released.
      this.RunLocked(()=> settings=this.LoadSettings());

      // Select is lazy, but it runs over the list already loaded, so enumerating it later does not
      // read the file again.
      return settings.Settings.Select(s=> s.Key);
    }

    public object GetSetting(string key,object defaultValue)
    {
      // A key whose stored value is null is treated the same as a missing key, and both return
      // defaultValue.
      object result = this.GetSetting(key);

      if (result == null)
      {
        result=defaultValue;
      }

      return result;
    }

    public object GetSetting(string key)
    {
      ConfigSettings settings = null;

      this.RunLocked(()=> settings=this.LoadSettings());

      Setting setting = settings.Settings.SingleOrDefault(s => s.Key == key);

      return setting == null ? null : setting.Value;
    }

    private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(ConfigSettings));
    /// <summary>
    /// Entitize writes newlines inside values as character references, so they read back unchanged
    /// instead of being normalised.
    /// </summary>
    private static readonly XmlWriterSettings XML_WRITER_SETTINGS=new XmlWriterSettings() { NewLineHandling = NewLineHandling.Entitize,Indent = true };
    /// <summary>
    /// With DTD processing prohibited and no resolver, a settings file that contains a DTD fails to
    /// load rather than being processed.
    /// </summary>
    private static readonly XmlReaderSettings XML_READER_SETTINGS=new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit,XmlResolver = null };

    /// <summary>
    /// Must be subclassed to provide locking functionality - e.g. none, mutex etc.
    /// </summary>
    protected abstract void RunLocked(Action action);

    protected readonly ILogger Logger;

    protected readonly string SettingsFilePath;
  }
}
