using System;
using System.Xml;

namespace APIConnectorInterfaces.Tables_and_Data.Sels.Converters
{
    /// <summary>
    /// ISO 8601 durations as services write them, e.g. "PT1H2M3S" or "P1DT30M".
    /// </summary>
    public static class ISO8601Duration
    {
        /// <summary>
        /// The duration, or null when the text is empty or no ISO 8601 duration.
        /// </summary>
        public static TimeSpan? ToTimeSpan(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            try
            {
                return XmlConvert.ToTimeSpan(text.Trim());
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
