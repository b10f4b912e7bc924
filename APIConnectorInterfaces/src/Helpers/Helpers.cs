using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace APIConnectorInterfaces.Helpers
{
    public static class Env
    {
        public static bool IsRunningOnMono()
        {
            return Type.GetType("Mono.Runtime") != null;
        }

        /// <summary>
        /// True when the program's folder is on a network share.
        /// </summary>
        public static bool IsRunningFromNetworkDrive()
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            return baseDir.StartsWith(@"\\") || new DriveInfo(Path.GetPathRoot(baseDir)).DriveType == DriveType.Network;
        }

        public static string GetOsIndependentNewLines(int count)
        {
            return string.Concat(Enumerable.Repeat(Environment.NewLine, count));
        }
    }

    public static class Security
    {
        private const string NONCE_CHARS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        private static RandomNumberGenerator _rng;

        private static RandomNumberGenerator Rng => _rng ?? (_rng = RandomNumberGenerator.Create());

        public static string GenerateNonce(int numberOfCharacters)
        {
            var bytes = new byte[numberOfCharacters];
            lock (NONCE_CHARS)
            {
                Rng.GetBytes(bytes);
            }
            return new string(bytes.Select(b => NONCE_CHARS[b % NONCE_CHARS.Length]).ToArray());
        }

        public static string FIPS_Base64SHA1Digest(string input)
        {
            using (var sha = SHA1.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(input)));
            }
        }

        /// <summary>
        /// A hex SHA-256 of the UTF-8 text: stable across runs, so it names mutexes and cache keys.
        /// </summary>
        public static string Hash(string input)
        {
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Releases the random number generator; it is made again when next needed.
        /// </summary>
        public static void Cleanup()
        {
            lock (NONCE_CHARS)
            {
                _rng?.Dispose();
                _rng = null;
            }
        }
    }

    public static class Util
    {
        /// <summary>
        /// A named mutex, visible to every process of the machine on Windows ("Global\" prefix).
        /// </summary>
        public static Mutex GetGloballyAccessibleMutex(string name)
        {
            return new Mutex(false, Env.IsRunningOnMono() ? name : @"Global\" + name);
        }

        /// <summary>
        /// Copies every value of from into to, replacing values of the same name.
        /// </summary>
        public static void AddAcross(NameValueCollection from, NameValueCollection to)
        {
            foreach (string key in from.AllKeys)
            {
                to[key] = from[key];
            }
        }

        public static string RemoveControlCharacters(string s)
        {
            return new string(s.Where(c => !char.IsControl(c)).ToArray());
        }

        /// <summary>
        /// A hex SHA-1 of the UTF-8 text, for cache keys (not for security).
        /// </summary>
        public static string Sha1HashNotSecure(string input)
        {
            using (var sha = SHA1.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// The items in lists of at most size, in order, e.g. 5 items in size 2 give 2, 2 and 1.
        /// </summary>
        public static System.Collections.Generic.List<System.Collections.Generic.List<T>> GetSubLists<T>(System.Collections.Generic.IList<T> items, int size)
        {
            return Enumerable.Range(0, (items.Count + size - 1) / size).Select(i => items.Skip(i * size).Take(size).ToList()).ToList();
        }
    }

    public static class Files
    {
        /// <summary>
        /// Reads a text file that another process may still have open for writing.
        /// </summary>
        public static string ReadTextFileEvenIfOpen(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var sr = new StreamReader(fs))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Reads a file's bytes while another process may still have it open for writing.
        /// </summary>
        public static byte[] ReadFileEvenIfOpen(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var ms = new MemoryStream())
            {
                fs.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }

    public static class Parsing
    {
        /// <summary>
        /// Parses a number written with a point for decimals, whatever the machine's culture.
        /// </summary>
        public static bool TryParseStandardDouble(string s, ref double result)
        {
            return double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
        }

        public static string FormatToPointDecimal(this double d)
        {
            return d.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A number written with a point for decimals, whatever the machine's culture.
        /// </summary>
        public static decimal ParseStandardDecimal(string s)
        {
            return decimal.Parse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static double ParseStandardDouble(string s)
        {
            return double.Parse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A date (and time) as parameters give it, e.g. 2017-06-30, whatever the machine's culture;
        /// read as UTC unless it names its zone.
        /// </summary>
        public static DateTime ParseStandardDateString(string s)
        {
            return DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal);
        }
    }

    public static class Exceptions
    {
        /// <summary>
        /// The exception and the message of each type that failed to load, one per line.
        /// </summary>
        public static string ReflectionTypeLoadExceptionToString(this ReflectionTypeLoadException e)
        {
            var loaderErrors = e.LoaderExceptions.Where(x => x != null).Select(x => x.Message).Distinct();
            return e.Message + Environment.NewLine + string.Join(Environment.NewLine, loaderErrors);
        }
    }

    public static class StringHelpers
    {
        private static readonly Regex SENSITIVE_PARAMS = new Regex(
            @"(?<=[?&](access_token|refresh_token|client_secret|api_key|apikey|key|password|token|code)=)[^&#]*",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Hides the values of query parameters that carry secrets, e.g. ?access_token=abc becomes
        /// ?access_token=CENSORED.
        /// </summary>
        public static string CensorCommonSensitiveUrlParams(this string url)
        {
            return url == null ? null : SENSITIVE_PARAMS.Replace(url, "CENSORED");
        }
    }

    public class Xml
    {
        protected Xml() { }

        /// <summary>
        /// Drops the characters that XML 1.0 does not allow.
        /// </summary>
        public static string CleanInvalidXmlChars(string text)
        {
            return text == null ? null : new string(text.Where(c => XmlConvert.IsXmlChar(c) || char.IsSurrogate(c)).ToArray());
        }

        /// <summary>
        /// An XmlDocument that never resolves external entities.
        /// </summary>
        public static XmlDocument CreateSafeXmlDocument()
        {
            return new XmlDocument { XmlResolver = null };
        }

        /// <summary>
        /// The same, loading text with SanitiseAndLoad; a text that fails to load is logged to logger when one is given.
        /// </summary>
        public static XmlDocumentEx CreateSafeXmlDocumentEx(Interfaces.Connector_Services.ILogger logger)
        {
            return new XmlDocumentEx(logger) { XmlResolver = null };
        }
    }
}
