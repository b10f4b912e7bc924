using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace AmazonConnector.Helpers
{
	/// <summary>
	/// Builds S3 REST URLs (path style) and sends GET requests signed with AWS Signature Version 4.
	/// An error answer of S3 becomes an APIConnectorException with S3's code and message.
	/// </summary>
	internal static class AmazonRequestHelper
	{
		private const string Service = "s3";
		private const string Algorithm = "AWS4-HMAC-SHA256";

		/// <summary>
		/// The URL of a bucket's object (or of the bucket, or of the service when bucketName is
		/// empty), with the list parameters that are given.
		/// </summary>
		internal static string BuildUri(string region, string bucketName, string objectKey, string prefix, string marker, int? maxKeys)
		{
			string host = (string.IsNullOrEmpty(region) || region == "us-east-1") ? "s3.amazonaws.com" : "s3." + region + ".amazonaws.com";
			StringBuilder uri = new StringBuilder("https://" + host + "/");
			if (!string.IsNullOrEmpty(bucketName))
			{
				uri.Append(Uri.EscapeDataString(bucketName)).Append("/");
				if (!string.IsNullOrEmpty(objectKey))
				{
					uri.Append(string.Join("/", objectKey.Split('/').Select(Uri.EscapeDataString)));
				}
			}
			List<string> query = new List<string>();
			if (!string.IsNullOrEmpty(prefix))
			{
				query.Add("prefix=" + Uri.EscapeDataString(prefix));
			}
			if (!string.IsNullOrEmpty(marker))
			{
				query.Add("marker=" + Uri.EscapeDataString(marker));
			}
			if (maxKeys.HasValue)
			{
				query.Add("max-keys=" + maxKeys.Value);
			}
			if (query.Count > 0)
			{
				uri.Append("?").Append(string.Join("&", query));
			}
			return uri.ToString();
		}

		/// <summary>
		/// The body of a signed GET, as text.
		/// </summary>
		internal static string Get(string region, string accessKey, string secretKey, string uri)
		{
			using (HttpWebResponse response = GetResponse(region, accessKey, secretKey, uri))
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Sends a signed GET and returns the response for the caller to read and dispose.
		/// </summary>
		internal static HttpWebResponse GetResponse(string region, string accessKey, string secretKey, string uri)
		{
			HttpWebRequest request = Web.CreateWebRequestWithProxyAndOtherDefaults(uri);
			Sign(request, region, accessKey, secretKey, DateTime.UtcNow);
			try
			{
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex)
			{
				throw AsConnectorException(ex);
			}
		}

		/// <summary>
		/// Adds x-amz-date, x-amz-content-sha256 and the Authorization header of Signature Version 4
		/// for an empty-bodied GET.
		/// </summary>
		private static void Sign(HttpWebRequest request, string region, string accessKey, string secretKey, DateTime now)
		{
			string amzDate = now.ToString("yyyyMMddTHHmmssZ", System.Globalization.CultureInfo.InvariantCulture);
			string day = amzDate.Substring(0, 8);
			string payloadHash = Hex(SHA256.Create().ComputeHash(new byte[0]));
			request.Headers["x-amz-date"] = amzDate;
			request.Headers["x-amz-content-sha256"] = payloadHash;
			Uri uri = request.RequestUri;
			string host = uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port;
			const string signedHeaders = "host;x-amz-content-sha256;x-amz-date";
			string canonicalRequest = string.Join("\n", new[]
			{
				request.Method,
				CanonicalPath(uri.AbsolutePath),
				CanonicalQuery(uri.Query),
				"host:" + host,
				"x-amz-content-sha256:" + payloadHash,
				"x-amz-date:" + amzDate,
				"",
				signedHeaders,
				payloadHash
			});
			string scope = day + "/" + region + "/" + Service + "/aws4_request";
			string stringToSign = Algorithm + "\n" + amzDate + "\n" + scope + "\n" + Hex(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(canonicalRequest)));
			byte[] key = Hmac(Encoding.UTF8.GetBytes("AWS4" + secretKey), day);
			key = Hmac(Hmac(Hmac(key, region), Service), "aws4_request");
			request.Headers[HttpRequestHeader.Authorization] = Algorithm + " Credential=" + accessKey + "/" + scope + ", SignedHeaders=" + signedHeaders + ", Signature=" + Hex(Hmac(key, stringToSign));
		}

		private static string CanonicalPath(string path)
		{
			return string.Join("/", path.Split('/').Select(s => Uri.EscapeDataString(Uri.UnescapeDataString(s))));
		}

		private static string CanonicalQuery(string query)
		{
			return string.Join("&", query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(p => p.Split(new[] { '=' }, 2))
				.Select(p => Uri.EscapeDataString(Uri.UnescapeDataString(p[0])) + "=" + (p.Length > 1 ? Uri.EscapeDataString(Uri.UnescapeDataString(p[1])) : ""))
				.OrderBy(p => p, StringComparer.Ordinal));
		}

		private static byte[] Hmac(byte[] key, string data)
		{
			using (HMACSHA256 hmac = new HMACSHA256(key))
			{
				return hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
			}
		}

		private static string Hex(byte[] bytes)
		{
			return string.Concat(bytes.Select(b => b.ToString("x2")));
		}

		/// <summary>
		/// S3's error document (Code, Message) as the message, else the web error's own.
		/// </summary>
		private static Exception AsConnectorException(WebException ex)
		{
			string message = ex.Message;
			if (ex.Response != null)
			{
				try
				{
					using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
					{
						XmlDocument error = Xml.CreateSafeXmlDocument();
						error.LoadXml(reader.ReadToEnd());
						message = error.SelectSingleNode("/Error/Code").InnerText + ": " + error.SelectSingleNode("/Error/Message").InnerText;
					}
				}
				catch (Exception)
				{
				}
			}
			return new APIConnectorException(message, null, ex);
		}
	}
}
