namespace APIConnectorEngine.Dalnebex
{
  using APIConnectorEngine.Properties;

  using APIConnectorInterfaces.Interfaces.Connector_Services;

  using System;

  /// <summary>
  /// Helper for inspecting Eula version.
  /// </summary>
  public class EulaHelper
  {
    // Versioning system for Eula
    // Used to determine which version the user has accepted.

    // Main Eula - For Web Connectors
    // Don't change unless you haven't released it yet, or unless you actually want to change the Eula.
    public static readonly int LatestMainEulaVersion=1;

    // Beta Eula - For Connector Development Kit (CDK)
    // Don't change unless you actually want to change the Beta Eula.
    public static readonly int LatestBetaEulaVersion=1;


    public static bool IsValidMainEula(ILogger logger,string eulaVersionAsString)
    {
      return EulaHelper.IsValidVersion(logger,eulaVersionAsString,EulaHelper.LatestMainEulaVersion);
    }

    public static bool IsValidBetaEula(ILogger logger,string eulaVersionAsString)
    {
      return EulaHelper.IsValidVersion(logger,eulaVersionAsString,EulaHelper.LatestBetaEulaVersion);
    }

    /// <summary>
    /// Check if the given eula version is ok .
    /// N.B. Can be BIGGER than what was expected (allows user having run a later version of the engine).
    /// </summary>
    /// <returns>true if the given eula version is >= the latest one.</returns>
    private static bool IsValidVersion(ILogger logger,string eulaVersionAsString,int latestEulaVersion)
    {
      try
      {
        if (!string.IsNullOrEmpty(eulaVersionAsString))
        {
          string eulaStr=eulaVersionAsString.Trim();
          int eulaVersion;

          if (Int32.TryParse(eulaStr,out eulaVersion))
          {
            // A higher version also passes, so a user who accepted the agreement in a newer engine
            // is not prompted again.
            return (eulaVersion >= latestEulaVersion);
          }
        }
      }
      catch (Exception ex)
      {
        string msg=$"Could not parse EULA version '{eulaVersionAsString}'";
        logger.Warn(nameof(EulaHelper),ex,msg);
      }
      // Returns false for null, empty, non-numeric or overflowing input, so the agreement counts
      // as not accepted.
      return false;
    }

    public static string GetEulaAsHtml()
    {
      return Resources.TorleNor_Addendum_070116;
    }

    public static string GetBetaEulaAsHtml()
    {
      return Resources.TorleNor_Beta_EULA;
    }
  }
}
