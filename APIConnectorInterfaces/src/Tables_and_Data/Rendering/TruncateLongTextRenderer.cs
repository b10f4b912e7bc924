using System;
using System.Net;
using APIConnectorInterfaces.Tables_and_Data.Hosting;

namespace APIConnectorInterfaces.Tables_and_Data.Rendering
{
    /// <summary>
    /// Shows at most the first maxLength characters of a text, with "..." when it is cut.
    /// </summary>
    public class TruncateLongTextRenderer : CustomColumnRenderer
    {
        public static readonly TruncateLongTextRenderer Global_Max100 = new TruncateLongTextRenderer(100);
        public static readonly TruncateLongTextRenderer Global_Max200 = new TruncateLongTextRenderer(200);

        public TruncateLongTextRenderer(int maxLength) : base(value =>
        {
            var text = Convert.ToString(value);
            return WebUtility.HtmlEncode(text.Length > maxLength ? text.Substring(0, maxLength) + "..." : text);
        }, false)
        {
        }
    }
}
