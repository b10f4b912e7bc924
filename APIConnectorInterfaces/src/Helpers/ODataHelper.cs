using System;
using System.Data;
using System.Linq;
using System.Xml;
using APIConnectorInterfaces.Interfaces;

namespace APIConnectorInterfaces.Helpers
{
    /// <summary>
    /// Reads OData Atom feeds (as OData services and SharePoint's REST API answer by default) into
    /// tables, one page at a time: each entry's properties become a row, its links to related
    /// resources the columns X_Feed and X_Entry, and the feed's next link is the following page.
    /// </summary>
    public static class ODataHelper
    {
        public const string NS_APP = "http://www.w3.org/2007/app";
        public const string NS_ATOM = "http://www.w3.org/2005/Atom";
        public const string NS_DATA = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        public const string NS_METADATA = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
        private const string REL_RELATED = NS_DATA + "/related/";

        /// <summary>
        /// No Accept header is sent: the service answers in its default format.
        /// </summary>
        public const string AcceptContentTypeNotSpecified = "";

        public static readonly string[] AcceptContentTypes =
        {
            AcceptContentTypeNotSpecified,
            "application/atom+xml",
            "application/xml",
            "application/atomsvc+xml",
            "application/json",
            "application/json;odata=verbose",
            "*/*",
        };

        /// <summary>
        /// The prefixes app (service documents), x (Atom), d (data) and m (metadata).
        /// </summary>
        public static XmlNamespaceManager GetNameSpaceManager(XmlNameTable nameTable)
        {
            var nsmgr = new XmlNamespaceManager(nameTable);
            nsmgr.AddNamespace("app", NS_APP);
            nsmgr.AddNamespace("x", NS_ATOM);
            nsmgr.AddNamespace("d", NS_DATA);
            nsmgr.AddNamespace("m", NS_METADATA);
            return nsmgr;
        }

        /// <summary>
        /// Writes the entries of a feed page (or a single entry) as one table, no more than
        /// maxResults rows in all; currentCount counts the rows written so far. postAdjuster may
        /// change the page's table before it is written. False: the page is written (a writer that
        /// fails throws).
        /// </summary>
        public static bool Write(RequestPackage r, int? maxResults, XmlDocument doc, XmlNamespaceManager nsmgr, ref int currentCount, Action<DataTable> postAdjuster = null)
        {
            var root = doc.DocumentElement;
            if (root == null || root.NamespaceURI != NS_ATOM || (root.LocalName != "feed" && root.LocalName != "entry"))
            {
                return true;
            }
            var entries = root.LocalName == "entry" ? new XmlNode[] { root } : root.SelectNodes("x:entry", nsmgr).Cast<XmlNode>().ToArray();
            if (maxResults.HasValue)
            {
                entries = entries.Take(Math.Max(0, maxResults.Value - currentCount)).ToArray();
            }
            if (entries.Length == 0)
            {
                return false;
            }
            using (var dt = new DataTable())
            {
                foreach (var entry in entries)
                {
                    var row = dt.NewRow();
                    foreach (XmlElement property in entry.SelectNodes("x:content/m:properties/* | m:properties/*", nsmgr))
                    {
                        AddProperty(dt, row, property, property.LocalName);
                    }
                    foreach (XmlElement link in entry.SelectNodes("x:link", nsmgr))
                    {
                        var rel = link.GetAttribute("rel");
                        if (rel.StartsWith(REL_RELATED, StringComparison.Ordinal))
                        {
                            var kind = link.GetAttribute("type").Contains("type=feed") ? "_Feed" : "_Entry";
                            Set(dt, row, rel.Substring(REL_RELATED.Length) + kind, link.GetAttribute("href"));
                        }
                    }
                    dt.Rows.Add(row);
                }
                postAdjuster?.Invoke(dt);
                currentCount += dt.Rows.Count;
                r.Write(dt);
                return false;
            }
        }

        /// <summary>
        /// A complex property's parts become columns Name_Part; a null one stays empty.
        /// </summary>
        private static void AddProperty(DataTable dt, DataRow row, XmlElement property, string name)
        {
            var children = property.ChildNodes.OfType<XmlElement>().ToArray();
            if (children.Length > 0 && property.GetAttribute("type", NS_METADATA).StartsWith("Collection(") == false)
            {
                foreach (var child in children)
                {
                    AddProperty(dt, row, child, name + "_" + child.LocalName);
                }
                return;
            }
            Set(dt, row, name, property.GetAttribute("null", NS_METADATA) == "true" ? null : property.InnerText);
        }

        private static void Set(DataTable dt, DataRow row, string column, string value)
        {
            if (!dt.Columns.Contains(column))
            {
                dt.Columns.Add(column);
            }
            row[column] = (object)value ?? DBNull.Value;
        }

        /// <summary>
        /// Reports the rows read so far out of the feed's count (m:count, when asked for with
        /// $inlinecount) or maxResults, whichever is less.
        /// </summary>
        public static void UpdateProgress(IProgress progress, XmlDocument doc, XmlNamespaceManager nsmgr, int? maxResults, int currentCount)
        {
            int count;
            var total = int.TryParse(doc.SelectSingleNode("/x:feed/m:count", nsmgr)?.InnerText, out count) ? count : 0;
            if (maxResults.HasValue && (total == 0 || maxResults.Value < total))
            {
                total = maxResults.Value;
            }
            progress.Set(total, currentCount, total > 0 ? $"Retrieved {currentCount} of {total} rows." : $"Retrieved {currentCount} rows.");
        }

        /// <summary>
        /// The absolute URL of the feed's next page (its link rel="next"), or null on the last page.
        /// </summary>
        public static string GetNextUrl(XmlDocument doc, XmlNamespaceManager nsmgr)
        {
            var next = doc.SelectSingleNode("/x:feed/x:link[@rel='next']", nsmgr) as XmlElement;
            if (next == null)
            {
                return null;
            }
            var href = next.GetAttribute("href");
            var xmlBase = doc.DocumentElement.GetAttribute("base", "http://www.w3.org/XML/1998/namespace");
            Uri absolute;
            return Uri.TryCreate(href, UriKind.Absolute, out absolute) || string.IsNullOrEmpty(xmlBase) ? href : new Uri(new Uri(xmlBase), href).ToString();
        }
    }
}
