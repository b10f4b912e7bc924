using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace APIConnectorInterfaces.Helpers
{
    public class Json
    {
        protected Json() { }

        /// <summary>
        /// Leaves the JSON as it is; connectors pass their own patcher when keys need fixing first.
        /// </summary>
        public static readonly Func<string, string> DEFAULT_JSON_PATCHER = json => json;

        /// <summary>
        /// Converts JSON to XML under a root element of the given name: each property becomes an
        /// element and each array item a repeated element, e.g. {"a":[1,2]} gives
        /// &lt;DATA&gt;&lt;a&gt;1&lt;/a&gt;&lt;a&gt;2&lt;/a&gt;&lt;/DATA&gt;. A top-level array becomes repeated "item" elements.
        /// </summary>
        public static XmlDocument JsonToXml(string json, string rootName = "root", Func<string, string> troublesomeJSONKeyPatcher = null)
        {
            if (troublesomeJSONKeyPatcher != null)
            {
                // The patcher takes each property name (e.g. one that is not a valid XML name).
                var token = JToken.ReadFrom(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });
                foreach (var property in ((token as JContainer)?.Descendants() ?? Enumerable.Empty<JToken>()).OfType<JProperty>().Reverse().ToList())
                {
                    property.Replace(new JProperty(troublesomeJSONKeyPatcher(property.Name), property.Value));
                }
                json = token.ToString(Newtonsoft.Json.Formatting.None);
            }
            json = json.Trim();
            if (json.StartsWith("["))
            {
                json = "{\"item\":" + json + "}";
            }
            return JsonConvert.DeserializeXmlNode(json, rootName);
        }

        /// <summary>
        /// Undoes the escaping of names that are not valid XML, e.g. "_x0031_st" back to "1st".
        /// </summary>
        public static string RemoveAnyXmlSpecificNaming(string name)
        {
            return XmlConvert.DecodeName(name);
        }

        /// <summary>
        /// The value as a JSON string literal, quotes included, e.g. a"b gives "a\"b"; null gives null.
        /// </summary>
        public static string EscapeJsonValue(string value)
        {
            return JsonConvert.ToString(value);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// The rows as a JSON array of objects, one property per column.
        /// </summary>
        public static string DataTableToJson(DataTable dt)
        {
            return JsonConvert.SerializeObject(dt, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// The object as JSON, its members' names as keys; indented when asked.
        /// </summary>
        public static string ToJson(object value, bool indented = false)
        {
            return JsonConvert.SerializeObject(value, indented ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None);
        }
    }
}
