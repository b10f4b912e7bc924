using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Rendering;

namespace APIConnectorInterfaces
{
    /// <summary>
    /// Extension methods shared by the engine and the connectors.
    /// </summary>
    public static class MyExtensions
    {
        private const string TAG_KEY = "DataColumnTag";
        private const string RENDERER_KEY = "DataColumnRenderer";
        private const string RAW_MIME_TYPE_KEY = "RawDataMimeType";

        /// <summary>
        /// s cut to at most maxLength characters, ending in suffix when cut.
        /// </summary>
        public static string EXT_CapLength(this string s, int maxLength, string suffix)
        {
            return s == null || s.Length <= maxLength ? s : s.Substring(0, maxLength) + suffix;
        }

        public static string EXT_ToStringInvariant(this DateTime dt, string format)
        {
            return dt.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// E.g. "2024-03-07 14:05:09" (CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING).
        /// </summary>
        public static string EXT_ToStringInvariant(this DateTime dt) => dt.EXT_ToStringInvariant(CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING);

        public static T FromJson<T>(this string json) => Helpers.Json.FromJson<T>(json);

        /// <summary>
        /// Compares two strings letter by letter; null equals only null.
        /// </summary>
        public static bool EXT_AreSameLetters(this string a, string b, bool ignoreCase = true)
        {
            return string.Compare(a, b, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == 0;
        }

        /// <summary>
        /// The value of the first of the names that has a non-empty value, else null.
        /// </summary>
        public static string EXT_FirstMatch(this NameValueCollection nvc, params string[] names)
        {
            return names.Select(n => nvc[n]).FirstOrDefault(v => !string.IsNullOrEmpty(v));
        }

        public static bool EXT_CaseInensitiveMatch(this NameValueCollection nvc, string name, string value)
        {
            return nvc[name].EXT_AreSameLetters(value);
        }

        /// <summary>
        /// The named value as an integer when it parses and lies within min..max, else null.
        /// </summary>
        public static int? EXT_GetInteger(this NameValueCollection nvc, string name, int min, int max)
        {
            int i;
            if (int.TryParse(nvc[name], NumberStyles.Integer, CultureInfo.InvariantCulture, out i) && i >= min && i <= max)
            {
                return i;
            }
            return null;
        }

        /// <summary>
        /// Adds the pair and returns the dictionary, for building one in a chain.
        /// </summary>
        public static Dictionary<TKey, TValue> EXT_AddTo<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary.Add(key, value);
            return dictionary;
        }

        /// <summary>
        /// The node's text as an integer; null for no node or not an integer.
        /// </summary>
        public static int? EXT_ParseInnerTextAsInt(this XmlNode node)
        {
            int i;
            return int.TryParse(node?.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : (int?)null;
        }

        public static IDictionary<string, string> EXT_ToDictionary(this NameValueCollection nvc)
        {
            return nvc.AllKeys.Where(k => k != null).ToDictionary(k => k, k => nvc[k]);
        }

        public static void EXT_SetDataColumnTag(this DataColumn dc, eDataType dataType, string dateFormat, string description = null)
        {
            dc.ExtendedProperties[TAG_KEY] = new DataColumnTag { DataType = dataType, DateFormat = dateFormat, Description = description };
        }

        public static void EXT_SetDataColumnTag(this DataColumn dc, eDataType dataType)
        {
            dc.EXT_SetDataColumnTag(dataType, null);
        }

        public static DataColumnTag EXT_GetDataColumnTag(this DataColumn dc)
        {
            return dc.ExtendedProperties[TAG_KEY] as DataColumnTag;
        }

        public static void EXT_SetDataColumnRenderer(this DataColumn dc, IColumnRenderer renderer)
        {
            dc.ExtendedProperties[RENDERER_KEY] = renderer;
        }

        public static void EXT_SetRawDataMimeType(this DataTable dt, string mimeType)
        {
            dt.ExtendedProperties[RAW_MIME_TYPE_KEY] = mimeType;
        }

        public static string EXT_GetRawDataMimeType(this DataTable dt)
        {
            return dt.ExtendedProperties[RAW_MIME_TYPE_KEY] as string;
        }

        public static bool EXT_HasChildElements(this XmlNode node)
        {
            return node.ChildNodes.OfType<XmlElement>().Any();
        }

        /// <summary>
        /// Null when the text is not a whole number.
        /// </summary>
        public static int? EXT_ConvertToInt(this string s)
        {
            int i;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : (int?)null;
        }

        /// <summary>
        /// E.g. 12.5, whatever the machine's culture.
        /// </summary>
        public static string EXT_ToPointSeparatedDecimal(this double d)
        {
            return d.ToString(CultureInfo.InvariantCulture);
        }
    
        /// <summary>
        /// E.g. "page" gives "Page".
        /// </summary>
        public static string EXT_ToTitleCase(this string s)
        {
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(s);
        }

        /// <summary>
        /// The lines of delimited text, each split plainly at the delimiter (no quoting), header
        /// line included.
        /// </summary>
        public static IEnumerable<string[]> ConvertStreamToEnumerableArraysMonoSafe(this Stream s, string delimiter)
        {
            using (var reader = new StreamReader(s))
            {
                return reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split(new[] { delimiter }, StringSplitOptions.None)).ToList();
            }
        }

        /// <summary>
        /// One collection per line after the header line, keyed by the header's names.
        /// </summary>
        public static IEnumerable<NameValueCollection> ConvertStreamToEnumerableNVCsMonoSafe(this Stream s, char delimiter)
        {
            var rows = s.ConvertStreamToEnumerableArraysMonoSafe(delimiter.ToString()).ToList();
            return rows.Skip(1).Select(row =>
            {
                var nvc = new NameValueCollection();
                for (var c = 0; c < rows[0].Length; c++)
                {
                    nvc[rows[0][c].Trim()] = c < row.Length ? row[c] : "";
                }
                return nvc;
            }).ToList();
        }

        /// <summary>
        /// A value read from settings or a request with each line break (CR LF, LF or CR) replaced,
        /// e.g. a multi-line query made one line.
        /// </summary>
        public static string ReplaceNewlineInRetrievedSetting(this ISettingsReader settings, string value, string replacement)
        {
            return value?.Replace("\r\n", replacement).Replace("\n", replacement).Replace("\r", replacement);
        }

        /// <summary>
        /// The whole numbers of a comma-separated list, e.g. "12, 34" -> { 12, 34 }.
        /// </summary>
        public static long[] EXT_FromCSV(this string s)
        {
            return s.Split(',').Select(v => long.Parse(v.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// The SHA-1 of the text's UTF-8 bytes in lower-case hex: a key, not a protection.
        /// </summary>
        public static string Sha1HashNotSecure(this string text) => Helpers.Util.Sha1HashNotSecure(text);

        public static string EXT_Join(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values);
        }

        /// <summary>
        /// The text without any white space, e.g. "views, likes" gives "views,likes".
        /// </summary>
        public static string RemoveAllWhiteSpaceString(this string s)
        {
            return new string(s.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    }
}
