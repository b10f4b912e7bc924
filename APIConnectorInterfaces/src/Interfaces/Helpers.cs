using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace APIConnectorInterfaces.Interfaces
{
    /// <summary>
    /// The framework's helpers under one name, for code that calls them as Helpers.Web, Helpers.Xml...
    /// </summary>
    public static class Helpers
    {
        public class Web : APIConnectorInterfaces.Helpers.Web { }

        public class Xml : APIConnectorInterfaces.Helpers.Xml { }

        public class Json : APIConnectorInterfaces.Helpers.Json { }

        /// <summary>
        /// Replaces the characters a load script cannot take in a field name (e.g. "a.b[c]" gives
        /// "a_b_c_").
        /// </summary>
        public static string EnsureColNameGarvovexCompatible(string columnName)
        {
            return Regex.Replace(columnName, @"[\[\]\.\s""'`]", "_");
        }

        /// <summary>
        /// start to end (both included) in pieces of at most maxDays days, each from its first to
        /// its last day.
        /// </summary>
        public static List<Tuple<DateTime, DateTime>> GetDateRanges(DateTime start, DateTime end, int maxDays)
        {
            var ranges = new List<Tuple<DateTime, DateTime>>();
            for (var s = start.Date; s <= end.Date; s = s.AddDays(maxDays))
            {
                var e = s.AddDays(maxDays - 1);
                ranges.Add(Tuple.Create(s, e < end.Date ? e : end.Date));
            }
            return ranges;
        }
    }
}
