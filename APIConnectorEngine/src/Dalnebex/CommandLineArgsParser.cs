/*
 * Reads the process command line once, in the constructor, and exposes a config file path and two
 * flags. Only the first user argument can name the config file, while the flags are matched
 * anywhere in the arguments. Any exception is logged instead of thrown, so fields keep their
 * defaults or whatever was set before the failure.
 */
namespace APIConnectorEngine.Dalnebex
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public class CommandLineArgsParser
  {
    private static readonly string SkipUserArg = "skipUserInteractiveCheck";
    private static readonly string NoUiArg = "noUI";

    private static readonly string DefaultConfigFileName ="deploy.config";
    private static readonly string DefaultConfigFileExt =".config";

    private readonly bool _skipUserInteractiveCheck;
    private readonly bool _noWinForms;

    /// <summary>
    /// The initializer runs before the constructor body, so the path stays "deploy.config" unless
    /// args[1] replaces it, even if parsing later throws.
    /// </summary>
    private readonly string _relativeConfigFilePath = CommandLineArgsParser.DefaultConfigFileName;
    public bool SkipUserInteractiveCheck => _skipUserInteractiveCheck;
    public string RelativeConfigFilePath => _relativeConfigFilePath;
    public bool NoWinForms => _noWinForms;
    /// <summary>
    /// IsWinForms is always the inverse of NoWinForms.
    /// </summary>
    public bool IsWinForms => !_noWinForms;

    public CommandLineArgsParser(Action<string> logger)
    {
      try
      {
        // The first command line arg is taken as the config file name,
        // unless it is one of the flags.
        string[] args=Environment.GetCommandLineArgs();
        List<string> parsedArgsList=new List<string>();
        // Environment.GetCommandLineArgs puts the executable at index 0, so index 1 is the first
        // user argument. For example, "app.exe my.config noUI" gives config "my.config" with
        // NoWinForms true, but "app.exe noUI my.config" keeps the default path.
        if (args.Length > 1)
        {
          string _relativeConfigFilePath1=args[1];
          if (!string.IsNullOrEmpty(_relativeConfigFilePath1) && !_relativeConfigFilePath1.ToLowerInvariant().Equals(CommandLineArgsParser.SkipUserArg.ToLowerInvariant()) &&
              !_relativeConfigFilePath1.ToLowerInvariant().Equals(CommandLineArgsParser.NoUiArg.ToLowerInvariant()))
          {
            _relativeConfigFilePath=_relativeConfigFilePath1;
            parsedArgsList.Add(string.Format("config='{0}'", _relativeConfigFilePath1));
          }
        }

        // Both flags are searched across every argument, index 0 included, and compared
        // case-insensitively, so "NOUI" also matches; null entries are skipped.
        if (args.Any(arg => arg != null && arg.ToLowerInvariant().Equals(CommandLineArgsParser.SkipUserArg.ToLowerInvariant())))
        {
          _skipUserInteractiveCheck = true;
          parsedArgsList.Add(CommandLineArgsParser.SkipUserArg);
        }

        if (args.Any(arg => arg != null && arg.ToLowerInvariant().Equals(CommandLineArgsParser.NoUiArg.ToLowerInvariant())))
        {
          _noWinForms = true;
          parsedArgsList.Add(CommandLineArgsParser.NoUiArg);
        }

        if (parsedArgsList.Count > 0)
        {
          logger("CommandLineArgsParser: Parsed command line args: " + string.Join(" ", parsedArgsList));
        }
        else
        {
          logger("CommandLineArgsParser: No command line args parsed.");
        }
      }
      catch (Exception ex)
      {
        string errorMsg="Failed to parse command line args!";
        logger("CommandLineArgsParser: " + errorMsg + " Exception=" + ex);
      }
    }
  }
}
