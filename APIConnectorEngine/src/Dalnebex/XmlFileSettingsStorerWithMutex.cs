using APIConnectorEngine.Dalnebex.Settings;

using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;

using System;
using System.Threading;

using System.Xml.Serialization;

namespace APIConnectorEngine.Dalnebex
{
  /// <summary>
  /// Stores settings to a file on disk (XML) - protects access via a mutex specific to the settings file path.
  /// This class should always be used wrapped in an EncryptedXmlFileSettingsStorer.
  /// </summary>
  public class XmlFileSettingsStorerWithMutex : XmlFileSettingsStorerGeneric
  {
    // Should take less than NORMAL_TIMEOUT if no other process is using mutex
    // If an exception occurs (e.g. file lock) it could take until MAX_TIMEOUT before exception is thrown
    private static readonly TimeSpan NORMAL_TIMEOUT=TimeSpan.FromSeconds(1);
    /// <summary>
    /// The worst case is a 1 s wait plus a 3 s wait, so about 4 s before a TimeoutException is
    /// thrown.
    /// </summary>
    private static readonly TimeSpan MAX_TIMEOUT=TimeSpan.FromSeconds(3);

    private readonly Mutex _mutex;

    public XmlFileSettingsStorerWithMutex(string settingsFilePath,ILogger logger) : base(settingsFilePath,logger)
    {
      // The mutex name comes from a hash of the path, so every process that opens the same path
      // string shares one mutex.
      _mutex=Util.GetGloballyAccessibleMutex(String.Format("{0}_{1}","XmlFileSettingsStorerWithMutex",Security.Hash(settingsFilePath)));
    }

    protected override void RunLocked(Action action)
    {
      bool locked=false;

      try
      {
        try
        {
          locked=_mutex.WaitOne(NORMAL_TIMEOUT,false);

          if (!locked)
          {
            Logger.Warn(this,$"{nameof(XmlFileSettingsStorerWithMutex)}: Could not get mutex for {SettingsFilePath} in {NORMAL_TIMEOUT}, retrying...");

            locked=_mutex.WaitOne(MAX_TIMEOUT,false);
          }

          if (!locked)
          {
            throw new TimeoutException($"{nameof(XmlFileSettingsStorerWithMutex)}: Could not get mutex for {SettingsFilePath} after {NORMAL_TIMEOUT} and then {MAX_TIMEOUT} - throwing TimeoutException.");
          }
        }
        catch (AbandonedMutexException)
        {
          Logger.Warn(this,$"AbandonedMutexException for {SettingsFilePath}");

          // Another holder exited without releasing the mutex; ownership passes to this thread, so
          // the action still runs and the mutex is released afterwards.
          locked=true;
        }

        // A TimeoutException skips the action, and the finally block does not release a mutex that
        // was never acquired.
        action();
      }
      finally
      {
        if (locked)
        {
          _mutex.ReleaseMutex();
        }
      }
    }
  }
}
