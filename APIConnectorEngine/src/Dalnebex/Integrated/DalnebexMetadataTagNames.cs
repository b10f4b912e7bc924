/*
 * Maps an input parameter mode, given as text, to its metadata tag string. The text must parse as
 * an eInputParameterMode member; a parse failure or a mode with no tag raises DalnebexException.
 */
using System;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Tables_and_Data.Parameters;

namespace APIConnectorEngine.Dalnebex.Integrated
{
    public static class DalnebexMetadataTagNames
    {
        /// <summary>
        /// These tags are public static fields that can be reassigned, so GetMetadataTag returns
        /// whatever they hold when it is called.
        /// </summary>
        public static string OnlyTryUrlInWebServerOnlyTrySettingsInUI = "DalnebexOnlyTryUrlInWebServerOnlyTrySettingsInUI";

        public static string TryUrlFallBackOnSettings = "DalnebexTryUrlFallBackOnSettings";

        public static string TrySettingsOnly = "DalnebexTrySettingsOnly";

        public static string Encrypted = "DalnebexEncrypted";

        public static string GetMetadataTag(string parameterMode)
        {
            eInputParameterMode mode;
            // Enum.TryParse is case-sensitive here and also accepts numeric text, so an undefined
            // number such as "99" parses and then reaches the default branch.
            if (!Enum.TryParse(parameterMode, out mode))
            {
                throw new DalnebexException(string.Format("Could not parse parameter mode '{0}'", parameterMode));
            }
            switch (mode)
            {
                case eInputParameterMode.OnlyTryUrlInWebServerOnlyTrySettingsInUI:
                    return OnlyTryUrlInWebServerOnlyTrySettingsInUI;
                case eInputParameterMode.TryUrlFallBackOnSettings:
                    return TryUrlFallBackOnSettings;
                case eInputParameterMode.TrySettingsOnly:
                    return TrySettingsOnly;
                default:
                    throw new DalnebexException(string.Format("Unexpected {0} mode '{1}'", nameof(eInputParameterMode), mode));
            }
        }

    }

}
