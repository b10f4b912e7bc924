/*
 * Converts a comma-separated list of breakdown names into indexed URL query parameters, and loads
 * breakdown and metric tables from tab-separated resources embedded in the assembly, picked by a
 * version string. Both loaders read their resource through getTSVResource, which yields one
 * NameValueCollection per row, keyed by column header. The metric loader keeps a single cached
 * list in static fields, so alternating between versions rebuilds it on every switch.
 */
using APIConnectorInterfaces;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;

    internal class AppInsightsHelper {
        static List<AppInsightsMetric> _list;
        static string _listVersion;
        internal static string ConvertCSVOfBreakDownsToUrlParams(string csvBreakDowns) {
            // Blank or whitespace-only input returns an empty string, so the caller appends no
            // breakdown parameters.
            if (string.IsNullOrEmpty(csvBreakDowns.Trim())) {
                return "";
            }
            var breakDowns = csvBreakDowns.EXT_SplitCSVAndTrim();
            var breakdownParams = new List<string>();
            int breakDownIndex = 0;
            foreach (var bd in breakDowns) {
                // The index goes up once per entry, so "age, gender" becomes
                // breakdowns[0]=age&breakdowns[1]=gender, with each name and value URL-encoded.
                breakdownParams.Add(APIConnectorInterfaces.Helpers.Web.UrlEncode("breakdowns[" + breakDownIndex++ + "]") + "=" + APIConnectorInterfaces.Helpers.Web.UrlEncode(bd));
            }
            return string.Join("&", breakdownParams.ToArray());
        }

        static IList<NameValueCollection> getTSVResource(string name) {
            using (var ms = Assembly.GetExecutingAssembly().GetManifestResourceStream(name)) {
                return ms.ConvertStreamToEnumerableNVCsMonoSafe('\t').ToList();
            }
        }

        internal class Breakdown {
            internal string BreakdownType;
            internal string Desc;
        }
        internal List<Breakdown> GetBreakdownsFromEmbeddedResources(string version) {
            // The resource name carries the version, so each version needs its own embedded
            // breakdowns file.
            var resource = getTSVResource($"FacebookInsightsConnector.AppInsightsResources.breakdowns.{version}.txt");
            return resource.Select(nc => new Breakdown {
                BreakdownType = nc["Breakdown Type"],
                Desc = nc["Description"]
            }).ToList();
        }
        
        internal class AppInsightsMetric {
            internal string Metric;
            internal string Desc;
            internal string Periods;
        }

        internal static List<AppInsightsMetric> GetMetricsFromEmbeddedResource(string version) {
            // The list is built on the first call for a version and the same instance is returned on
            // every later call for that version.
            if (_list == null || _listVersion != version) {
                var resource = getTSVResource($"FacebookInsightsConnector.AppInsightsResources.metrics.{version}.txt");
                _list = resource.Select(a => {
                    var newObject = new AppInsightsMetric();
                    newObject.Metric = a["Name"];
                    newObject.Desc = a["Description"];
                    newObject.Periods = a["Values For Period"].EXT_RemoveCSVValues("count", "range");
                    return newObject;
                }).ToList();
                // The version is stored only after the list is built, so a throw while reading
                // leaves the earlier list and version still paired.
                _listVersion = version;
            }
            return _list;
        }
    }
