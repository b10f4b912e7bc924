namespace APIConnectorEngine.Dalnebex
{
  using APIConnectorInterfaces;
  using APIConnectorInterfaces.Helpers;

  using APIConnectorInterfaces.Interfaces.Connector_Services;

  using Microsoft.Win32;

  using System;
  using System.Reflection;

  /// <summary>
  /// Engine utility functions
  /// </summary>
  public class GeneralHelpers
  {
    /// <summary>
    /// Check presence in registry of .NET 4.5.2.
    /// </summary>
    /// <returns>true if .NET 4.5.2 present</returns>
    public static Tuple<bool, string> CheckDotNet4_5_2()
    {
      // don't care in non-windows environment
      if (Env.IsRunningOnMono())
      {
        // On Mono the check always passes with an empty message.
        return new Tuple<bool, string>(true, "");
      }

      try
      {
        // "0" is used when the value is missing; GetValue returns null if the key is missing,
        // which makes ToString throw and end up in the catch block.
        string result = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", "0").ToString();

        // A Release value of 379893 or more counts as .NET 4.5.2 or later.
        if (Int32.Parse(result) >= 379893)
        {
          return new Tuple<bool, string>(true, "Release = " + result);
        }

        return new Tuple<bool, string>(false, "Release = " + result);
      }
      catch (Exception ex)
      {
        // Possible exceptions: /ArgumentException/SecurityException/ UnauthorizedAccessException
        return new Tuple<bool, string>(false, ex.Message);
      }
    }

    /// <summary>
    /// Returns the version of the engine.
    /// N.B. This only works if this containing module
    /// has not been renamed.
    /// </summary>
    public static Version GetEngineVersion()
    {
      // The version is read from the assembly that contains APIConnectorWrapper.
      return typeof(APIConnectorWrapper).Assembly.GetName().Version;
    }

    public class LatestVersionCheck
    {
      public string LatestVersion="";
      public string LatestVersionDownloadUrl="";
      public Exception Error;
    }

    /// <summary>
    /// Check if there are updates available for the currently running engine.
    /// N.B This no longer actually contacts IDS.
    /// </summary>
    public static LatestVersionCheck CheckForUpdates(string uid,Version engineAssemblyVersion,bool webEdition)
    {
      // Always returns empty strings and no error, whatever the arguments are.
      return new LatestVersionCheck();
    }
  }
}
