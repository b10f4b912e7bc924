using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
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
    }
}
