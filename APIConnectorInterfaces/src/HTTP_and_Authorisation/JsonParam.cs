using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace APIConnectorInterfaces.HTTP_and_Authorisation
{
    /// <summary>
    /// One property of a JSON request body.
    /// </summary>
    public interface IJsonParam
    {
        string Name { get; }

        /// <summary>
        /// The property's value as JSON; null leaves the property out of the body.
        /// </summary>
        string JsonValue { get; }
    }

    /// <summary>
    /// A plain value (text or number), written as JSON; a null or empty one is left out.
    /// </summary>
    public class JsonParam : IJsonParam
    {
        private readonly object _value;

        public JsonParam(string name, object value)
        {
            Name = name;
            _value = value;
        }

        public string Name { get; }
        public string JsonValue => _value == null || _value as string == "" ? null : JsonConvert.SerializeObject(_value);
    }

    /// <summary>
    /// A comma-separated list, written as a JSON array of its (trimmed) texts, e.g. "date, query"
    /// as ["date","query"]; an empty list is left out.
    /// </summary>
    public class JsonArrayParam : IJsonParam
    {
        private readonly string _commaSeparated;

        public JsonArrayParam(string name, string commaSeparated)
        {
            Name = name;
            _commaSeparated = commaSeparated;
        }

        public string Name { get; }

        public string JsonValue
        {
            get
            {
                var items = (_commaSeparated ?? "").Split(',').Select(s => s.Trim()).Where(s => s != "").ToArray();
                return items.Length == 0 ? null : JsonConvert.SerializeObject(items);
            }
        }
    }

    /// <summary>
    /// A value that is JSON already (e.g. an array of filter groups a user wrote), written as it is;
    /// an empty one is left out.
    /// </summary>
    public class UnescapedJsonParam : IJsonParam
    {
        private readonly string _json;

        public UnescapedJsonParam(string name, string json)
        {
            Name = name;
            _json = json;
        }

        public string Name { get; }
        public string JsonValue => string.IsNullOrWhiteSpace(_json) ? null : _json.Trim();
    }

    public static class JsonParameterHelper
    {
        /// <summary>
        /// The JSON object of the parameters, in their order, e.g. {"startDate":"2024-01-01","rowLimit":10}.
        /// </summary>
        public static string Get(IEnumerable<IJsonParam> parameters)
        {
            return "{" + string.Join(",", parameters.Where(p => p.JsonValue != null)
                .Select(p => JsonConvert.ToString(p.Name) + ":" + p.JsonValue)) + "}";
        }
    }
}
