using System;
using System.Net;
using APIConnectorInterfaces.Tables_and_Data.Rendering;

namespace APIConnectorInterfaces.Tables_and_Data.Hosting
{
    /// <summary>
    /// Renders a column's value with a function of the connector's, e.g. s => "&lt;b&gt;" + s + "&lt;/b&gt;".
    /// With htmlEncodeValue the value is HTML-encoded before the function sees it.
    /// </summary>
    public class CustomColumnRenderer : IColumnRenderer
    {
        private readonly Func<object, string> _render;
        private readonly bool _htmlEncodeValue;

        public CustomColumnRenderer(Func<object, string> render, bool htmlEncodeValue)
        {
            _render = render;
            _htmlEncodeValue = htmlEncodeValue;
        }

        public string Render(object value) => _render(_htmlEncodeValue ? WebUtility.HtmlEncode(Convert.ToString(value)) : value);
    }
}
