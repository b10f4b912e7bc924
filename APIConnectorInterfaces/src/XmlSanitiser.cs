namespace APIConnectorInterfaces
{
    public static class XmlSanitiser
    {
        /// <summary>
        /// The text with the characters that XML 1.0 does not allow dropped, so a load script can read it.
        /// </summary>
        public static string SanitiseForQlik(string xml) => Helpers.Xml.CleanInvalidXmlChars(xml);
    }
}
