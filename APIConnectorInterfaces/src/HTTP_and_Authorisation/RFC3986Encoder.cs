using System.Text;

namespace APIConnectorInterfaces.HTTP_and_Authorisation
{
    /// <summary>
    /// Percent-encodes text as RFC 3986 (and OAuth 1.0a) asks: every UTF-8 byte but the unreserved
    /// characters A-Z a-z 0-9 - . _ ~ becomes %XX with upper-case hex digits.
    /// </summary>
    public class RFC3986Encoder
    {
        public string Encode(string value)
        {
            var sb = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                var c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
