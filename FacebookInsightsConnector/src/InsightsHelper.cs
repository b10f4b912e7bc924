/*
 * Loads a tab-separated metrics table embedded in the assembly for a given version and turns each
 * valid row into an InsightsMetric. Rows are kept only when the first column contains an
 * underscore and the next two columns are non-empty, and one named metric is always dropped. The
 * resulting list is cached in static fields together with its version, so repeated calls for the
 * same version reuse it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using APIConnectorInterfaces;

/// <summary>
/// Import and process metric resources.
/// </summary>
internal static class InsightsHelper
{

    internal class InsightsMetric
    {
        internal string NameWithOrWithoutRealtimeStar;
        internal string Group;
        internal string Desc;
        internal string Periods;
        internal bool Realtime;

        /// <summary>
        /// Strips every "*" from the stored name, so "page_fans*" becomes "page_fans".
        /// </summary>
        internal string MetricName { get { return NameWithOrWithoutRealtimeStar.Replace("*", ""); } }
    }

    /// <summary>
    /// _list and _listVersion are always assigned together, after a full load completes.
    /// </summary>
    private static List<InsightsMetric> _list;
    private static string _listVersion;

    private static IList<string[]> getTSVResource(string name)
    {
        using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
        {
            // ToList reads every row before the using block disposes the stream.
            return s.ConvertStreamToEnumerableArraysMonoSafe("\t").ToList();
        }
    }

    /// <summary>
    /// Imports the metrics from a resource file...they are not just insights metrics though.
    /// </summary>
    /// <returns>The metrics</returns>
    internal static List<InsightsMetric> GetInsightsTables(string version)
    {
        // Caches the most recently loaded version's list; a call with a different version
        // reloads it.
        if (_list == null || _listVersion != version)
        {
            IList<string[]> fromFile = getTSVResource(string.Format("FacebookInsightsConnector.InsightsResources.metrics.{0}.txt", version));
            List<InsightsMetric> final = new List<InsightsMetric>();
            string[] currentRow = null;
            // The lambda reads currentRow, which the loop sets before each call.
            Func<bool> verifyRow = () =>
            {
                return currentRow[0].Contains("_") &&
                !string.IsNullOrEmpty(currentRow[1]) &&
                !string.IsNullOrEmpty(currentRow[2]);
            };
            foreach (string[] row in fromFile)
            {
                currentRow = row;
                if (verifyRow())
                {
                    string metricNameWithOrWithoutRealtime = row[0];
                    if (metricNameWithOrWithoutRealtime == "page_storytellers*")
                    {
                        continue;
                    }
                    string description = row[1];
                    string periods = row[2];
                    // A trailing "*" marks a realtime metric, and Realtime records it.
                    bool realtime = metricNameWithOrWithoutRealtime.EndsWith("*");
                    //Title Case of the metric prefix
                    string group = metricNameWithOrWithoutRealtime.Split('_')[0].EXT_ToTitleCase();
                    // With no values passed, EXT_RemoveCSVValues only splits, trims, drops empty
                    // entries and rejoins with commas, so " day, week ,," becomes "day,week".
                    // Group takes the text before the first underscore, so "page_fans" gives
                    // "Page".
                    final.Add(new InsightsMetric()
                    {
                        NameWithOrWithoutRealtimeStar = metricNameWithOrWithoutRealtime,
                        Realtime = realtime,
                        Desc = description,
                        Periods = periods.EXT_RemoveCSVValues(),
                        Group = group,
                    });
                }
            }
            _list = final;
            _listVersion = version;
        }
        return _list;
    }
}
