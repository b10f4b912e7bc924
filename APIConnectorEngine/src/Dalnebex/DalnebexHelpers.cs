/*
 * Engine helpers: a FIPS-mode probe, licence checks that throw for unlicensed connectors, master
 * encryption and decryption, HTML rendering of error XML, cell cleaning for tab- and
 * comma-separated output, and reading an assembly's link time from its PE header. MasterDecrypt
 * links the two ciphers: it tries the shared AES instance and falls back to the legacy TripleDES
 * decryptor only when AES fails. The cell cleaners share the replacement constants, and
 * ConvertToCsv repeats their line-break handling inline before quoting each value. XslError2Html
 * keeps one compiled stylesheet in a static field across calls.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Reflection;
using System.Xml.Xsl;

using System.Net.NetworkInformation;
using System.Security.Cryptography;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using static APIConnectorInterfaces.Helpers.Injected;
using APIConnectorInterfaces.Interfaces;

namespace APIConnectorEngine.Dalnebex
{
    public class DalnebexHelpers
    {
        /// <summary>
        /// Used by the cell cleaners and ConvertToCsv. \r\n, \n and \r each become a single space,
        /// so a value stays on one output line.
        /// </summary>
        internal const string TAB_REPLACEMENT = "";
        internal const string RN_REPLACEMENT = " ";
        internal const string R_REPLACEMENT = " ";
        internal const string N_REPLACEMENT = " ";
        internal const string NewLine_REPLACEMENT = "";

        private const string PassPhrase_AES = "PLACEHOLDER_AES_PASSPHRASE";

        /// <summary>
        /// Probes the runtime by creating an MD5 instance. Any exception is read as FIPS-only mode
        /// being enforced and returns true; success returns false, and the instance is not kept.
        /// </summary>
        public static bool IsFIPSCompliantOnlyEnabled()
        {
            try
            {
                System.Security.Cryptography.MD5.Create();
                return false;
            }
            catch (System.Exception)
            {
                return true;
            }
        }


        /// <summary>
        /// The same check with no balloon and no analytics tracking.
        /// </summary>
        internal static void ThrowExceptionIfNotLicensed(APIConnectorInterfaces.Licensing.ILicenceManager licenceManager, APIConnectorInterfaces.Interfaces.Connector_Interfaces.IAPIConnector connector)
        {
            DalnebexHelpers.ThrowExceptionIfNotLicensed(licenceManager, connector, (x) => { }, null);
        }
        /// <summary>
        /// A null showBalloon is replaced by a no-op so it can be called unconditionally. For an
        /// unlicensed connector the order is: log a LicIssue event if a tracker was given, show the
        /// balloon, then throw APIConnectorLicenceException. A licensed connector returns with no
        /// side effects.
        /// </summary>
        internal static void ThrowExceptionIfNotLicensed(APIConnectorInterfaces.Licensing.ILicenceManager licenceManager, APIConnectorInterfaces.Interfaces.Connector_Interfaces.IAPIConnector connector, Action<string> showBalloon, IAnalyticsSink tracker)
        {
            var connectorId = connector.ConnectorId;

            if (showBalloon == null)
            {
                showBalloon = (x) => { };
            }

            if (!licenceManager.IsConnectorLicensed(connector.ConnectorId))
            {
                if (tracker != null)
                {
                    tracker.LogDataRequestEvent(connectorId, "LicIssue", "ConnectorNotLicensed");
                }
                showBalloon(connectorId + " is not licensed.");
                throw new APIConnectorLicenceException(CONSTS.ProductName + " Connector " + connectorId + " is not licensed.", typeof(DalnebexHelpers));
            }
        }

        /// <summary>
        /// Decrypt-only TripleDES, used as the fallback for values that the AES instance cannot
        /// read. Its key is derived once in the static constructor.
        /// </summary>
        private static class TripleDESEncryption_OBSOLETE
        {
            // !!! DO NOT change this string, since archived, encrypted passwords depend on it.
            const string PassPhrase_FIPS = "PLACEHOLDER_FIPS_PASSPHRASE";

            /// <summary>
            /// Holds the 24-byte key shared by all decryptions, set once per process.
            /// </summary>
            static readonly byte[] key;

            /// <summary>
            /// Runs once, before the class is first used.
            /// </summary>
            static TripleDESEncryption_OBSOLETE()
            {
                using (SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(PassPhrase_FIPS));

                    // 3DES encryption needs the key to be exactly 16 or 24 bytes
                    // length. We use the hash result and extend it up to 24 bytes,
                    // if required.
                    sha.Clear();

                    // Bytes 0 to 19 take the 20-byte SHA-1 hash and bytes 20 to 23 repeat hash
                    // bytes 0 to 3, so the key depends only on the passphrase.
                    key = new byte[24];

                    Buffer.BlockCopy(hash, 0, key, 0, hash.Length);
                    Buffer.BlockCopy(hash, 0, key, hash.Length, 4); // since SHA1 hash is 20 bytes long only
                }
            }

            /// <summary>
            /// Encrypt is fixed to false, so the message is always Base64-decoded, decrypted in ECB
            /// mode with PKCS7 padding, and returned as UTF-8 text. Bad Base64 throws
            /// FormatException and a wrong key or corrupt data throws CryptographicException; both
            /// reach the caller.
            /// </summary>
            internal static string FIPS_DecryptString_OBSOLETE(string Message)
            {
                bool Encrypt = false;

                Encoding encoding = Encoding.UTF8;

                byte[] messageBytes = null;
                byte[] output = null;

                using (var tripleDES = new TripleDESCryptoServiceProvider())
                {
                    tripleDES.Key = key;
                    tripleDES.Mode = CipherMode.ECB;
                    tripleDES.Padding = PaddingMode.PKCS7;

                    // base64 decode Message
                    if (Encrypt) messageBytes = encoding.GetBytes(Message);
                    else messageBytes = Convert.FromBase64String(Message);

                    try
                    {
                        using (var tranform = Encrypt ? tripleDES.CreateEncryptor() : tripleDES.CreateDecryptor())
                        {
                            output = tranform.TransformFinalBlock(messageBytes, 0, messageBytes.Length);
                        }
                    }
                    finally
                    {
                        // Clear runs even when the transform throws.
                        tripleDES.Clear();
                    }
                }

                if (Encrypt)
                {
                    // base64 encode the output
                    return Convert.ToBase64String(output);
                }

                return encoding.GetString(output);

            }

        }

        /// <summary>
        /// Built once from the fixed passphrase and shared by MasterEncrypt and MasterDecrypt, so
        /// text encrypted by one decrypts with the other.
        /// </summary>
        public static readonly AesEncryption AESMaster = new AesEncryption(PassPhrase_AES);

        /// <summary>
        /// Encrypt Message (NOT FIPS 140-2 compliant)
        /// </summary>
        /// <param name="Message">(cleartext) message</param>
        /// <returns>Base64 encoded Encrypted message</returns>
        public static string MasterEncrypt(string Message)
        {
            return AESMaster.Encrypt(Message);
        }

        /// <summary>
        /// Tries AES first. On CryptographicException or FormatException it retries the same text
        /// with the legacy TripleDES decryptor, whose own exceptions then propagate. Other AES
        /// exceptions are not caught.
        /// </summary>
        public static string MasterDecrypt(string Message)
        {
            try
            {
                return AESMaster.Decrypt(Message);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return DalnebexHelpers.FIPS_DecryptString_OBSOLETE(Message);
            }
            catch (System.FormatException)
            {
                return DalnebexHelpers.FIPS_DecryptString_OBSOLETE(Message);
            }
        }

        internal static string FIPS_DecryptString_OBSOLETE(string Message)
        {
            return TripleDESEncryption_OBSOLETE.FIPS_DecryptString_OBSOLETE(Message);
        }

        #region CONVERT XML FILE TO HTML FILE
        /// <summary>
        /// Compiled on the first call with that call's logo path, product name and page title
        /// filled in, then reused by every later call. It is recompiled only when a transform
        /// throws InvalidOperationException.
        /// </summary>
        private static XslCompiledTransform _xsl = null;

        /// <summary>
        /// Never throws. Any failure returns a plain message that holds the HTML-encoded input XML
        /// and the exception text.
        /// </summary>
        internal static string XslError2Html(XElement xmlString, string pageTitle = "")
        {
            try
            {
                XDocument output = new XDocument();
                
                // because exceptions contains newlines but are encoded as xml, we need to
                // manually replace newlines with a non-spurious value as if we just replaced new lines with spaces, the exception would
                // no longer me human readable
                var doCopy = new XElement(xmlString);

                var exceptionElem = doCopy.Element("Exception");
                if (exceptionElem != null)
                {
                    // Environment.NewLine and \r\n are replaced before lone \r and \n so that a
                    // CRLF pair becomes one marker, not two. For example, 'line1\r\nline2' ends up
                    // as 'line1<br />line2'.
                    exceptionElem.Value = exceptionElem.Value.Replace(Environment.NewLine, "[NEWLINE]");
                    exceptionElem.Value = exceptionElem.Value.Replace("\r\n", "[NEWLINE]");
                    exceptionElem.Value = exceptionElem.Value.Replace("\r", "[NEWLINE]");
                    exceptionElem.Value = exceptionElem.Value.Replace("\n", "[NEWLINE]");
                }

                var xsltString = Properties.Resources.QVSourceErrorEmailXSL;
                // Placeholders are filled in the stylesheet text before compiling. A null or empty
                // pageTitle defaults to the product name plus ' Status'.
                xsltString = xsltString.Replace("[LOGO_PATH]", BaseUrlResolver.Invoke() + "/themes/default/logo.png");
                xsltString = xsltString.Replace("[CONSTS.ProductName]", CONSTS.ProductName);
                if (string.IsNullOrEmpty(pageTitle))
                {
                    pageTitle = CONSTS.ProductName + " Status";
                }
                xsltString = xsltString.Replace("[PAGE_TITLE]", pageTitle);
                using (XmlWriter xw = output.CreateWriter())
                {
                    if (_xsl == null)
                    {
                        _xsl = new XslCompiledTransform(true);

                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.DtdProcessing = DtdProcessing.Prohibit;
                        _xsl.Load(XmlReader.Create(new StringReader(xsltString), settings));
                    }
                    try
                    {
                        _xsl.Transform(doCopy.CreateReader(), xw);
                    }
                    catch (InvalidOperationException)
                    {
                        // Recompiles from this call's stylesheet text and transforms once more; a
                        // second failure falls through to the outer catch.
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.DtdProcessing = DtdProcessing.Prohibit;
                        _xsl.Load(XmlReader.Create(new StringReader(xsltString), settings));
                        _xsl.Transform(doCopy.CreateReader(), xw);
                    }
                }

                // The marker becomes <br /> only after serialization, so the tag is not escaped.
                return output.ToString().Replace("[NEWLINE]", "<br />");
            }
            catch (Exception e)
            {
                return "Error converting " + APIConnectorInterfaces.Helpers.Web.HtmlEncode(xmlString.ToString()) + " to HTML (" + e + ")";
            }
        }

        #endregion
        #region CONVERT CELL VALUE TO TEXT SAFE

        /// <summary>
        /// Flattens a value for a tab-separated cell: tabs use TAB_REPLACEMENT and every line break
        /// becomes one space, so 'a\r\nb\nc' gives 'a b c'. CRLF is replaced before lone \n and \r
        /// so a pair yields one space. A null text throws NullReferenceException.
        /// </summary>
        internal static string CleanUpCellForTSVFile(string text)
        {
            // replace all tabs with nothing/empty
            if (text.Contains("\t"))
            {

                text = text.Replace("\t", TAB_REPLACEMENT);
            }
            if (text.Contains("\r\n"))
            {
                text = text.Replace("\r\n", RN_REPLACEMENT);
            }

            if (text.Contains("\n"))
            {
                text = text.Replace("\n", N_REPLACEMENT);
            }
            if (text.Contains(Environment.NewLine))
            {
                text = text.Replace(Environment.NewLine, NewLine_REPLACEMENT);
            }
            if (text.Contains("\r"))
            {
                text = text.Replace("\r", R_REPLACEMENT);
            }

            return text;

        }

        /// <summary>
        /// Same line-break flattening as CleanUpCellForTSVFile, but tabs are kept. The result is
        /// then trimmed and quoted by SafeToCSVString.
        /// </summary>
        internal static string CleanUpCellForCSVFile(string text)
        {
            if (text.Contains("\r\n"))
            {
                text = text.Replace("\r\n", RN_REPLACEMENT);
            }

            if (text.Contains("\n"))
            {
                text = text.Replace("\n", N_REPLACEMENT);
            }
            if (text.Contains(Environment.NewLine))
            {
                text = text.Replace(Environment.NewLine, NewLine_REPLACEMENT);
            }
            if (text.Contains("\r"))
            {
                text = text.Replace("\r", R_REPLACEMENT);
            }

            text = SafeToCSVString(text);

            return text;
        }

        /// <summary>
        /// Callers flatten line breaks first, so in practice only commas or quotes trigger quoting.
        /// For example, ' say "hi", ok ' is trimmed, its quotes are doubled, and the whole value is
        /// wrapped in quotes: "say ""hi"", ok".
        /// </summary>
        internal static string SafeToCSVString(string s)
        {
            // encloses the value in double quotes (escaping any double quotes within it) when it contains commas, line breaks or double quotes
            s = s.Trim();
            if (s.Contains(",") || s.Contains("\r") || s.Contains("\n") || s.Contains("\""))
            {
                s = s.Replace("\"", "\"\""); // Microsoft format for escaping a quote with a quote
                s = string.Format("\"{0}\"", s);
            }
            return s;
        }

        #endregion

        #region CONVERT DATATABLE DATA TO TAB SEPARATED TEXT FORMAT: TSV

        /// <summary>
        /// Convert "flat" Datatable to CSV type text file format (even though, we end up with a tab separated values)
        /// </summary>
        /// <param name="dt">The DataTable.</param>
        /// <param name="includeHeaderRow">if set to <c>true</c> [include header row].</param>
        /// <returns></returns>
        internal static string ConvertToCsv(System.Data.DataTable dt, bool includeHeaderRow)
        {
            // Values are separated by tabs (tsv) - which is really just cosmetic, when opened in Excel or Notepad.

            StringBuilder SbCSV = new StringBuilder();
            // Counts the cells written in the current row so that a tab goes only between cells;
            // three columns give two tabs per row. It is reset for every data row.
            int numColsWr = 0;

            if (includeHeaderRow)
            {
                // Header names are written as they are, without flattening or quoting.
                foreach (System.Data.DataColumn column in dt.Columns)
                {
                    //Add the Header row for CSV file.
                    string partColNm = column.ColumnName;

                    SbCSV.Append(partColNm);
                    numColsWr++;
                    if (numColsWr < dt.Columns.Count)
                    { // we don;t want to end the CSV file with a delimiter in the end of the row
                        //Add the tab for Seperating the columns
                        SbCSV.Append("\t");
                    }
                }
                //Append new line - close off current row in CSV
                SbCSV.Append((Environment.NewLine));
            }


            foreach (System.Data.DataRow row in dt.Rows)// iterate of all the rows of theDataTable
            {
                numColsWr = 0;

                // iterate over the cell values for this row of data.
                foreach (System.Data.DataColumn column in dt.Columns)
                {
                    

                    // Values are looked up by column name and converted with ToString, so DBNull
                    // gives an empty cell.
                    string cell = row[column.ColumnName].ToString();
                    // Replace all tabs with nothing / show a blank space instead
                    if (cell.Contains("\t"))
                    {
                        cell = cell.Replace("\t", TAB_REPLACEMENT);
                    }

                    // Replace all newlines with nothing / show space instead ('1 2 3=123', '1. 2. 3.= 1. 2. 3.')
                    if (cell.Contains("\r\n"))
                    {
                        cell = cell.Replace("\r\n", RN_REPLACEMENT);
                    }

                    if (cell.Contains("\n"))
                    {
                        cell = cell.Replace("\n", N_REPLACEMENT);
                    }
                    if (cell.Contains(Environment.NewLine))
                    {
                        cell = cell.Replace(Environment.NewLine, NewLine_REPLACEMENT);
                    }
                    if (cell.Contains("\r"))
                    {
                        cell = cell.Replace("\r", R_REPLACEMENT);
                    }

                    // Quoting follows CSV rules even though the separator is a tab, so a value
                    // containing a comma is wrapped in quotes.
                    cell = SafeToCSVString(cell);
                    SbCSV.Append(cell);
                    
                    numColsWr++;
                    if (numColsWr < dt.Columns.Count)
                    {
                        //Add the tab for Seperating the columns
                        SbCSV.Append("\t");
                    }
                }
                //Append new line - closing off current row in CSV
                SbCSV.Append(Environment.NewLine);
                
            }

            return SbCSV.ToString();
        }
        #endregion

        #region GET ASSEMBLY COMPILE TIME

        /// <summary>
        /// Follows the PE format. The 32-bit value at offset 60 points to the PE signature, and the
        /// COFF TimeDateStamp sits 8 bytes after it, past the 4-byte signature, Machine and
        /// NumberOfSections. The stamp counts seconds since the Unix epoch in UTC and is converted
        /// to target, or to the local zone when target is null.
        /// </summary>
        public static DateTime GetLinkerTime(Assembly assembly, TimeZoneInfo target = null)
        {
            var filePath = assembly.Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;

            // Only the first 2048 bytes are read. A header pointer past 2036 puts the 4-byte
            // timestamp outside the buffer, and BitConverter throws.
            var buffer = new byte[2048];

            using (var hostfile = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                hostfile.Read(buffer, 0, 2048);

            var offset = BitConverter.ToInt32(buffer, c_PeHeaderOffset);

            var secondsSince1970 = BitConverter.ToInt32(buffer, offset + c_LinkerTimestampOffset);
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            var linkTimeUtc = epoch.AddSeconds(secondsSince1970);

            var tz = target ?? TimeZoneInfo.Local;
            var localTime = TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);

            return localTime;
        }

        #endregion
    }
}
