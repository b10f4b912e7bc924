/*
 * Exposes Amazon S3 as a set of named tables: listing buckets, listing a bucket's objects as a
 * flat key list or as one directory level, and fetching one object as binary, as text, or into a
 * local file. PopulateTableSet builds the shared parameter objects once and says which tables need
 * which of them. Each request then goes through onRequestTable, which copies the validated
 * parameter values into an Inputs snapshot, and WriteTable, which sends that snapshot to a paging
 * XML reader or to one of three stream writers. All network calls go through AmazonRequestHelper,
 * and each completed call is reported to TrackAPICall with its start time.
 */
using AmazonConnector.Helpers;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;

namespace AmazonConnector
{
	public class AmazonConnector : APIConnectorBase
	{
		private const string KeyDelimiter = "/";
		/// <summary>
		/// These parameter fields are created once in PopulateTableSet and shared by every table
		/// definition. Per-request values are read from them only inside the validation callback in
		/// onRequestTable.
		/// </summary>
		private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pRegion;
		private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pAccessKey;
		private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pSecretKey;
		private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pBucketName;
		private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pObjectKey;
		private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pDirectory;
		private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pPrefix;
		private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pMaxResults;
		private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pMaxLines;
		private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pLocalSaveFile;
		public override string Name
		{
			get
			{
				return "Garvovex Amazon S3 Connector";
			}
		}
		public override string HelpUrl
		{
			get
			{
				return "";
			}
		}
		public override string APIVersion
		{
			get
			{
				return "2006-03-01";
			}
		}
		/// <summary>
		/// Builds each parameter once and attaches the same instances to several tables. A table
		/// lists a parameter as required or optional, so one parameter can be required by one table
		/// and optional in another. For example, dir is optional in List even though its own mode
		/// is Required.
		/// </summary>
		protected override void PopulateTableSet(TableSet ts)
		{
			APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple parameter = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("region");
			parameter.Label = "Region";
			parameter.ParameterMode = eInputParameterMode.Required;
			parameter.Type = eInputParameterType.String;
			parameter.UiType = eParameterExUIType.Select;
			parameter.Notes = "Amazon S3 region code.";
			parameter.IsConnectionParam = true;
			this.pRegion = parameter;
			// The stored value is the region code, such as "eu-west-1", and the second argument is
			// the label shown to the user. WriteTable passes the code unchanged to
			// AmazonRequestHelper.
			this.pRegion.SetPossibleValues(new PossibleParameterValue[]
			{
				new PossibleParameterValue("us-east-1", "US Standard (N. Virginia)"),
				new PossibleParameterValue("us-west-2", "US West (Oregon)"),
				new PossibleParameterValue("us-west-1", "US West (N. California)"),
				new PossibleParameterValue("eu-west-1", "EU (Ireland)"),
				new PossibleParameterValue("eu-central-1", "EU (Frankfurt)"),
				new PossibleParameterValue("ap-southeast-1", "Asia Pacific (Singapore)"),
				new PossibleParameterValue("ap-southeast-2", "Asia Pacific (Sydney)"),
				new PossibleParameterValue("ap-northeast-1", "Asia Pacific (Tokyo)"),
				new PossibleParameterValue("sa-east-1", "South America (Sao Paulo)")
			});
			parameter = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("accessKey");
			parameter.Label = "Access Key";
			parameter.ParameterMode = eInputParameterMode.Required;
			parameter.Type = eInputParameterType.String;
			parameter.Notes = "Amazon S3 access key.";
			parameter.IsConnectionParam = true;
			this.pAccessKey = parameter;
			// Marked Encrypted and shown with a Password control. In the code here the value
			// reaches AmazonRequestHelper as the plain CurrentValue string.
			parameter = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("secretKeyEncrypted");
			parameter.Label = "Secret Key";
			parameter.ParameterMode = eInputParameterMode.Required;
			parameter.Type = eInputParameterType.String;
			parameter.UiType = eParameterExUIType.Password;
			parameter.Notes = "Amazon S3 secret key.";
			parameter.Encrypted = true;
			parameter.IsConnectionParam = true;
			this.pSecretKey = parameter;
			parameter = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("bucketName");
			parameter.Label = "Bucket Name";
			parameter.ParameterMode = eInputParameterMode.Required;
			parameter.Type = eInputParameterType.String;
			parameter.Notes = "The bucket name.";
			parameter.IsConnectionParam = true;
			this.pBucketName = parameter;
			parameter = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("objectKey");
			parameter.Label = "Object Key";
			parameter.ParameterMode = eInputParameterMode.Required;
			parameter.Type = eInputParameterType.String;
			parameter.Notes = "The object key (name).";
			this.pObjectKey = parameter;
			parameter = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("dir");
			parameter.Label = "Directory";
			parameter.ParameterMode = eInputParameterMode.Required;
			parameter.Type = eInputParameterType.String;
			parameter.Notes = "The relative 'directory path' (key prefix) in the specified S3 bucket e.g. 'SomeFolder/'. Leave empty for root. Note this is case sensitive.";
			this.pDirectory = parameter;
			parameter = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("prefix");
			parameter.Label = "Object Key Prefix";
			parameter.ParameterMode = eInputParameterMode.Required;
			parameter.Type = eInputParameterType.String;
			parameter.Notes = "Limits the response to keys that begin with the specified prefix. You can use prefixes to separate a bucket into different groupings of keys.";
			this.pPrefix = parameter;
			parameter = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("maxResults");
			parameter.Label = "Max results";
			parameter.ParameterMode = eInputParameterMode.Required;
			parameter.Type = eInputParameterType.Int;
			// Bounds of 1 to 1000 match the page size of 1000 that WriteLoopedTable asks for. A
			// single page can therefore hold the whole requested count.
			parameter.Minimum = 1;
			parameter.Maximum = 1000;
			parameter.Notes = "Max number of results (if you want to retrieve fewer than the default 1000 results).";
			this.pMaxResults = parameter;
			parameter = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("maxLines");
			parameter.Label = "Max Lines";
			parameter.ParameterMode = eInputParameterMode.Required;
			parameter.Type = eInputParameterType.Int;
			// Minimum 0 is allowed: in WriteTextStream a limit of 0 stops before the first line is
			// kept, so only an empty text result is written.
			parameter.Minimum = 0;
			parameter.Maximum = 2147483647;
			parameter.DefaultValue = string.Empty;
			parameter.Notes = "The maximum number of lines to get.";
			this.pMaxLines = parameter;
			parameter = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("localSaveFile");
			parameter.Label = "Local save file";
			parameter.ParameterMode = eInputParameterMode.Required;
			parameter.Type = eInputParameterType.String;
			parameter.Notes = "File to save to. If file exists it will be overwritten.";
			this.pLocalSaveFile = parameter;
			// In integrated mode the connection check also needs the region and bucket. Outside
			// it, only the two keys are required, because the check in WriteTable lists buckets
			// with a fixed region and no bucket.
			if (base.HostServices.Environment.IsRunningIntegratedInSense)
			{
				ts.AddTableDefinition("CanAuthenticate").SetIsConnectionCheckTable("authenticated", "true", "error_message").AsRequired(new ParameterBase[]
				{
					this.pAccessKey,
					this.pSecretKey
				}).AsRequired(new ParameterBase[]
				{
					this.pRegion,
					this.pBucketName
				}).SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(base.GetRevokeAccessURL()));
			}
			else
			{
				ts.AddTableDefinition("CanAuthenticate").SetIsConnectionCheckTable("authenticated", "true", "error_message").AsRequired(new ParameterBase[]
				{
					this.pAccessKey,
					this.pSecretKey
				}).SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(base.GetRevokeAccessURL()));
			}
			// Needs no region or bucket: WriteTable always calls this with "us-east-1" and an
			// empty bucket name.
			ts.AddTableDefinition("ListBuckets").AsRequired(new ParameterBase[]
			{
				this.pAccessKey,
				this.pSecretKey
			}).SetNotes("Returns a list of all buckets owned by the authenticated user.");
			ts.AddTableDefinition("List").AsRequired(new ParameterBase[]
			{
				this.pRegion,
				this.pAccessKey,
				this.pSecretKey,
				this.pBucketName
			}).AsOptional(new ParameterBase[]
			{
				this.pDirectory,
				this.pMaxResults
			}).SetNotes("Returns the objects in a bucket using a directory/file paradigm. Note that this is for user convenience, the underlying API call and storage is S3 bucket/key based. You must have READ access to the bucket.");
			ts.AddTableDefinition("ListObjects").AsRequired(new ParameterBase[]
			{
				this.pRegion,
				this.pAccessKey,
				this.pSecretKey,
				this.pBucketName
			}).AsOptional(new ParameterBase[]
			{
				this.pPrefix,
				this.pMaxResults
			}).SetNotes("Returns the objects in a bucket. You must have READ access to the bucket.");
			ts.AddTableDefinition("GetRawObject").AsRequired(new ParameterBase[]
			{
				this.pRegion,
				this.pAccessKey,
				this.pSecretKey,
				this.pBucketName,
				this.pObjectKey
			}).SetIsRaw(TableDefinition.eRawDataType.Binary).SetNotes("Returns an object from Amazon S3. You must have READ access to the object.");
			ts.AddTableDefinition("GetRawObjectAsText").AsRequired(new ParameterBase[]
			{
				this.pRegion,
				this.pAccessKey,
				this.pSecretKey,
				this.pBucketName,
				this.pObjectKey
			}).AsOptional(new ParameterBase[]
			{
				this.pMaxLines
			}).SetIsRaw(TableDefinition.eRawDataType.Text).SetNotes("Returns an object from Amazon S3. You must have READ access to the object.");
			// Unlike the other object tables, this one writes a status row rather than the
			// object's bytes, and it declares that data must be delivered with the request.
			ts.AddTableDefinition("SaveRawObjectToDisk").AsRequired(new ParameterBase[]
			{
				this.pRegion,
				this.pAccessKey,
				this.pSecretKey,
				this.pBucketName,
				this.pObjectKey,
				this.pLocalSaveFile
			}).AddSpecialTableRequirements(new eSpecialTableRequirement[]
			{
				eSpecialTableRequirement.Mandatory_DataDeliveredWithRequest
			}).SetNotes("Saves an object from Amazon S3 to disk. You must have READ access to the object.");
		}
		/// <summary>
		/// Snapshots the parameter values inside the thread-safe validation callback. From then on
		/// the request works only on its own Inputs object and not on the shared parameter fields.
		/// The table name from the request then picks the branch in WriteTable.
		/// </summary>
		public override void onRequestTable(RequestPackage r)
		{
			AmazonConnector.Inputs inputs = new AmazonConnector.Inputs();
			this.tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, delegate
			{
				inputs.region = this.pRegion.CurrentValue;
				inputs.accessKey = this.pAccessKey.CurrentValue;
				inputs.secretKey = this.pSecretKey.CurrentValue;
				inputs.bucketName = this.pBucketName.CurrentValue;
				inputs.objectKey = this.pObjectKey.CurrentValue;
				inputs.dir = this.pDirectory.CurrentValue;
				inputs.prefix = this.pPrefix.CurrentValue;
				inputs.maxResults = this.pMaxResults.CurrentValueAsInt();
				inputs.maxLines = this.pMaxLines.CurrentValueAsInt();
				inputs.localSaveFile = this.pLocalSaveFile.CurrentValue;
			});
			this.WriteTable(r, r.TableName, inputs);
		}
		/// <summary>
		/// Sends each table name to one fetch routine. An unknown name throws
		/// APIConnectorUnsupportedTableException instead of writing an empty result.
		/// </summary>
		private void WriteTable(RequestPackage r, string tbl, AmazonConnector.Inputs i)
		{
			bool dontWriteTable = false;
			switch (tbl)
			{
				case "CanAuthenticate":
					// Set before the delegate is created so the captured value is true. The check
					// then runs a real one-result bucket listing but writes no rows, and the
					// delegate returns null to the base helper.
					dontWriteTable = true;
					base.WriteStandardAuthTable(r, delegate
					{
						this.WriteLoopedTable("us-east-1", i.accessKey, i.secretKey, "", "", new int?(1), r, "//ns:Bucket", SELS.AWS_ListBuckets, dontWriteTable, false);
						return null;
					});
					return;
				case "ListBuckets":
					this.WriteLoopedTable("us-east-1", i.accessKey, i.secretKey, "", "", i.maxResults, r, "//ns:Bucket", SELS.AWS_ListBuckets, dontWriteTable, false);
					return;
				case "List":
					// Adds a trailing slash so the prefix matches only keys inside that folder.
					// For example, "Reports" becomes "Reports/", so "Reports2024.csv" is excluded.
					// An empty dir stays empty and lists the bucket root.
					string directory = i.dir;
					if (!string.IsNullOrEmpty(directory) && !directory.EndsWith("/"))
					{
						directory += "/";
					}
					this.WriteLoopedTable(i.region, i.accessKey, i.secretKey, i.bucketName, directory, i.maxResults, r, "//ns:Contents", SELS.AWS_ListObjects, dontWriteTable, true);
					return;
				case "ListObjects":
					this.WriteLoopedTable(i.region, i.accessKey, i.secretKey, i.bucketName, i.prefix, i.maxResults, r, "//ns:Contents", SELS.AWS_ListObjects, dontWriteTable, false);
					return;
				case "GetRawObject":
					// The three object tables build the same URI with no prefix, marker or page
					// size. They differ only in how the response body is written.
					string rawUri = AmazonRequestHelper.BuildUri(i.region, i.bucketName, i.objectKey, null, null, null);
					this.WriteStream(i.region, i.accessKey, i.secretKey, rawUri, r);
					return;
				case "GetRawObjectAsText":
					string textUri = AmazonRequestHelper.BuildUri(i.region, i.bucketName, i.objectKey, null, null, null);
					this.WriteTextStream(i.region, i.accessKey, i.secretKey, textUri, r, i.maxLines);
					return;
				case "SaveRawObjectToDisk":
					string saveUri = AmazonRequestHelper.BuildUri(i.region, i.bucketName, i.objectKey, null, null, null);
					this.SaveStream(i.region, i.accessKey, i.secretKey, saveUri, r, i.localSaveFile);
					return;
				default:
					throw new APIConnectorUnsupportedTableException(this, tbl, null);
			}
		}
		/// <summary>
		/// Reads an S3 listing one page at a time until the listing ends, the result count is
		/// reached, or the request is cancelled. Each page asks for up to 1000 entries starting
		/// after marker. The nodes matched by nodeSelector are optionally reduced to one directory
		/// level, cut to the remaining count, and written as one DataTable per page. The marker for
		/// the next page is the last key seen, and it is only set when the response says
		/// IsTruncated is "true", compared without case.
		/// </summary>
		private void WriteLoopedTable(string region, string accessKey, string secretKey, string bucketName, string prefix, int? maxResults, RequestPackage r, string nodeSelector, List<Selector> sels, bool dontWriteTable, bool asDirectory = false)
		{
			bool moreResults = true;
			bool lastIsDirectory = false;
			string marker = null;
			int pageSize = 1000;
			XmlNode lastKeyNode = null;
			int resultCount = 0;
			int page = 1;
			while (moreResults)
			{
				// page++ is applied after the text is built, so the messages read "page 1", "page
				// 2", and so on.
				r.Progress.Set(0, 0, "Retrieving page " + page++ + " of results");
				string requestUri = AmazonRequestHelper.BuildUri(region, bucketName, "", prefix, marker, new int?(pageSize));
				DateTime now = DateTime.Now;
				string xml = AmazonRequestHelper.Get(region, accessKey, secretKey, requestUri);
				base.TrackAPICall(now, TrackingInfo.Table(r.TableName, null));
				XmlDocument xmlDocument = Xml.CreateSafeXmlDocument();
				xmlDocument.LoadXml(xml);
				// Cancellation is checked after the request so a page that arrives late is dropped
				// without being written.
				if (r.Progress.Cancelled)
				{
					break;
				}
				XmlNamespaceManager nsmgr = AmazonConnector.GetNameSpaceManager(xmlDocument.NameTable);
				List<XmlNode> nodes = this.ToList(xmlDocument.SelectNodes(nodeSelector, nsmgr));
				// Directory mode keeps only entries exactly one level below the prefix. With
				// prefix "Docs/": "Docs/a.txt" becomes "a.txt" and is kept, "Docs/sub/" becomes
				// "sub" and is kept, "Docs/sub/b.txt" still contains "/" and is dropped, and
				// "Docs/" itself is skipped because it equals the prefix.
				if (asDirectory)
				{
					List<XmlNode> directoryNodes = new List<XmlNode>();
					foreach (XmlNode contentNode in nodes)
					{
						XmlNode keyNode = contentNode.SelectSingleNode("ns:Key", nsmgr);
						if (keyNode != null)
						{
							string key = keyNode.InnerText;
							if (!(key == prefix))
							{
								if (!string.IsNullOrEmpty(prefix))
								{
									// Uses the first place the prefix occurs anywhere in the key,
									// not only at its start. If the prefix is not found, the full
									// key is checked as it is.
									int prefixIndex = key.IndexOf(prefix);
									if (prefixIndex >= 0)
									{
										int start = prefixIndex + prefix.Length;
										key = key.Substring(start);
									}
								}
								while (key.EndsWith("/"))
								{
									key = key.Substring(0, key.Length - 1);
								}
								if (!string.IsNullOrEmpty(key) && !key.Contains("/"))
								{
									directoryNodes.Add(contentNode);
								}
							}
						}
					}
					// The paging marker is taken from the last raw node, not the last kept one.
					// Paging then still moves forward when a page has many nested keys and few or
					// no kept entries. lastIsDirectory lets such a page ask for more even when no
					// rows were kept.
					if (nodes.Count > 0)
					{
						lastKeyNode = nodes.Last<XmlNode>().SelectSingleNode("ns:Key", nsmgr);
						lastIsDirectory = true;
					}
					nodes = directoryNodes;
				}
				// Cuts the page to what is still allowed. For example, with maxResults 5 and 1000
				// nodes, take is 5, resultCount becomes 5, wantMore becomes false, and the loop
				// ends after one page. A null maxResults keeps every node.
				int take = nodes.Count;
				if (maxResults.HasValue)
				{
					take = Math.Min(nodes.Count, maxResults.Value - resultCount);
				}
				List<XmlNode> results = new List<XmlNode>();
				for (int i = 0; i < take; i++)
				{
					results.Add(nodes[i]);
				}
				if (r.Progress.Cancelled)
				{
					break;
				}
				if (!dontWriteTable)
				{
					using (DataTable dt = base.DataHelper.ConvertToDataTable(results, sels, nsmgr))
					{
						r.Write(dt);
					}
				}
				resultCount += results.Count;
				// Paging stops by default and restarts only when every check below passes. A page
				// with no usable last key therefore ends the loop instead of asking for the same
				// page again.
				moreResults = false;
				marker = null;
				bool wantMore = true;
				if (maxResults.HasValue)
				{
					wantMore = (maxResults.Value - resultCount > 0);
				}
				// Outside directory mode this needs results.Count > 0, so results.Last below
				// always has an element. In directory mode lastResultKeyNode is null and the
				// marker comes from lastKeyNode.
				if ((wantMore && lastIsDirectory) || (wantMore && results.Count > 0))
				{
					XmlNode truncatedNode = xmlDocument.SelectSingleNode("//ns:IsTruncated", nsmgr);
					if (truncatedNode != null && !string.IsNullOrEmpty(truncatedNode.InnerText) && truncatedNode.InnerText.ToUpper().Equals("TRUE"))
					{
						XmlNode lastResultKeyNode = asDirectory ? null : results.Last<XmlNode>().SelectSingleNode("ns:Key", nsmgr);
						if ((lastResultKeyNode != null && !string.IsNullOrEmpty(lastResultKeyNode.InnerText)) || (lastKeyNode != null && !string.IsNullOrEmpty(lastKeyNode.InnerText)))
						{
							moreResults = true;
							if (asDirectory)
							{
								marker = lastKeyNode.InnerText;
							}
							else
							{
								marker = lastResultKeyNode.InnerText;
							}
						}
					}
					lastIsDirectory = false;
				}
			}
		}
		/// <summary>
		/// Copies an XmlNodeList into a List so it can be indexed and replaced. A null list becomes
		/// an empty list.
		/// </summary>
		private List<XmlNode> ToList(XmlNodeList nodes)
		{
			List<XmlNode> list = new List<XmlNode>();
			if (nodes != null)
			{
				foreach (XmlNode item in nodes)
				{
					list.Add(item);
				}
			}
			return list;
		}
		/// <summary>
		/// Maps the "ns" prefix used in every XPath here to the S3 document namespace for the same
		/// API date as APIVersion. S3 listing XML puts its elements in that namespace, so
		/// unprefixed paths would match nothing.
		/// </summary>
		private static XmlNamespaceManager GetNameSpaceManager(XmlNameTable xmlNameTable)
		{
			XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlNameTable);
			xmlNamespaceManager.AddNamespace("ns", "http://s3.amazonaws.com/doc/2006-03-01/");
			return xmlNamespaceManager;
		}
		/// <summary>
		/// Copies the object body to the request as raw binary in 16384-byte reads. On a server
		/// only the first read is written, with the third WriteRAW argument set to true. Elsewhere
		/// every read is written as its own exactly sized copy until the stream ends or the request
		/// is cancelled.
		/// </summary>
		private void WriteStream(string region, string accessKey, string secretKey, string uri, RequestPackage r)
		{
			Stopwatch.StartNew();
			DateTime now = DateTime.Now;
			using (HttpWebResponse response = AmazonRequestHelper.GetResponse(region, accessKey, secretKey, uri))
			{
				using (Stream responseStream = response.GetResponseStream())
				{
					int bytesRead = 0;
					int maxChunk = 0;
					int totalBytes = 0;
					byte[] buffer = new byte[16384L];
					if (r.Environment == eEnvironment.Server)
					{
						if ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
						{
							maxChunk = Math.Max(bytesRead, maxChunk);
							totalBytes += bytesRead;
							byte[] firstChunk = new byte[bytesRead];
							Array.Copy(buffer, firstChunk, bytesRead);
							r.WriteRAW(firstChunk, "application/octet-stream", true);
						}
						else
						{
							// An empty body still produces one zero-length write, so the request
							// always receives a raw result.
							r.WriteRAW(new byte[0], "application/octet-stream", true);
						}
					}
					else
					{
						while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0 && !r.Progress.Cancelled)
						{
							maxChunk = Math.Max(bytesRead, maxChunk);
							totalBytes += bytesRead;
							byte[] chunk = new byte[bytesRead];
							Array.Copy(buffer, chunk, bytesRead);
							r.WriteRAW(chunk, "application/octet-stream", false);
						}
						// Sends a zero-length write when nothing was read, for the same reason as
						// the server branch.
						if (totalBytes == 0)
						{
							r.WriteRAW(new byte[0], "application/octet-stream", false);
						}
					}
				}
			}
			base.TrackAPICall(now, TrackingInfo.Table(r.TableName, null));
		}
		/// <summary>
		/// Reports its outcome as a single one-row table with status "OK" or "error" plus the
		/// exception message. Any failure is caught and turned into an error row, whether it comes
		/// from the permission check, deleting the file, the GET, or writing the file. The API call
		/// is tracked only on success.
		/// </summary>
		private void SaveStream(string region, string accessKey, string secretKey, string uri, RequestPackage r, string saveFile)
		{
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("status");
			dataTable.Columns.Add("error_message");
			try
			{
				// The host's path check runs before any file is touched. A disallowed path ends in
				// an error row without deleting an existing file.
				base.HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(saveFile);
				// Deleting first is required because the FileStream below uses FileMode.CreateNew,
				// which throws if the file still exists.
				if (File.Exists(saveFile))
				{
					File.Delete(saveFile);
				}
				Stopwatch.StartNew();
				DateTime now = DateTime.Now;
				using (HttpWebResponse response = AmazonRequestHelper.GetResponse(region, accessKey, secretKey, uri))
				{
					using (Stream responseStream = response.GetResponseStream())
					{
						int maxChunk = 0;
						int totalBytes = 0;
						byte[] buffer = new byte[16384L];
						// The file is created only after the response stream is open, so a failed
						// GET leaves no new file behind. A previous file at that path has already
						// been deleted by then.
						using (FileStream fileStream = new FileStream(saveFile, FileMode.CreateNew))
						{
							int bytesRead;
							while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0 && !r.Progress.Cancelled)
							{
								maxChunk = Math.Max(bytesRead, maxChunk);
								totalBytes += bytesRead;
								byte[] chunk = new byte[bytesRead];
								Array.Copy(buffer, chunk, bytesRead);
								fileStream.Write(chunk, 0, chunk.Length);
							}
							if (totalBytes == 0)
							{
								byte[] empty = new byte[0];
								fileStream.Write(empty, 0, empty.Length);
							}
						}
					}
				}
				base.TrackAPICall(now, TrackingInfo.Table(r.TableName, null));
				dataTable.Rows.Add(new object[]
				{
					"OK",
					string.Empty
				});
			}
			catch (Exception ex)
			{
				dataTable.Rows.Add(new object[]
				{
					"error",
					ex.Message
				});
			}
			r.WriteSingle(dataTable);
		}
		/// <summary>
		/// Returns the object as text in chunks of up to 1000 lines, optionally stopping after
		/// maxLinesTotal lines. On a server it also stops at 1,000,000 bytes counted in the
		/// reader's current encoding. The line that would cross that limit is dropped, and the
		/// final chunk is written with the third WriteRAW argument true.
		/// </summary>
		private void WriteTextStream(string region, string accessKey, string secretKey, string uri, RequestPackage r, int? maxLinesTotal)
		{
			Stopwatch.StartNew();
			DateTime now = DateTime.Now;
			using (HttpWebResponse response = AmazonRequestHelper.GetResponse(region, accessKey, secretKey, uri))
			{
				using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
				{
					int linesPerChunk = 1000;
					int maxChunkLines = 0;
					long totalLines = 0L;
					long maxBytes = 1000000L;
					long totalBytes = 0L;
					bool overMaxBytes = false;
					bool moreLines = true;
					while (moreLines && !r.Progress.Cancelled)
					{
						string[] lines = new string[linesPerChunk];
						int lineCount = 0;
						// i counts lines within this chunk, so totalLines + i is the number of
						// lines already kept. For example, with maxLinesTotal 2500 the third chunk
						// stops at i = 500 after 2000 earlier lines. That is 2500 lines in all,
						// and the 2501st line is read but not kept.
						for (int i = 0; i < linesPerChunk; i++)
						{
							string line;
							if ((line = streamReader.ReadLine()) == null)
							{
								moreLines = false;
								break;
							}
							if (maxLinesTotal.HasValue && totalLines + (long)i == (long)maxLinesTotal.Value)
							{
								moreLines = false;
								break;
							}
							if (r.Environment == eEnvironment.Server)
							{
								totalBytes += (long)streamReader.CurrentEncoding.GetByteCount(line);
								if (totalBytes > maxBytes)
								{
									overMaxBytes = true;
									moreLines = false;
									break;
								}
							}
							lines[i] = line;
							lineCount++;
						}
						if (lineCount > 0)
						{
							// Adds a newline before every chunk except the first, so the written
							// pieces join back into the original lines with no break missing or
							// doubled.
							string chunkText = (totalLines > 0L) ? Environment.NewLine : string.Empty;
							chunkText += string.Join(Environment.NewLine, lines, 0, lineCount);
							r.WriteRAW(chunkText, "text/plain", overMaxBytes);
						}
						maxChunkLines = Math.Max(lineCount, maxChunkLines);
						totalLines += (long)lineCount;
					}
					// An empty object, or a limit of 0, still produces one empty text write.
					if (totalLines == 0L)
					{
						r.WriteRAW(string.Empty, "text/plain", false);
					}
				}
			}
			base.TrackAPICall(now, TrackingInfo.Table(r.TableName, null));
		}
		/// <summary>
		/// Declares one wildcard URL pattern that covers the S3 hosts this connector calls.
		/// Starting from an empty list, the result holds only that entry.
		/// </summary>
		public override IRequiredPermissions GetRequiredPermissions()
		{
			return new SimpleRequiredPermissionsList(new string[0]).AddIfNotPresent(new string[]
			{
				"https://*s3*.amazonaws.com/*"
			});
		}
		/// <summary>
		/// These link and feed methods return fixed values and do not depend on any parameter or
		/// request.
		/// </summary>
		public override IEnumerable<UsefulLink> GetAPITermsOfUse()
		{
			return UsefulLink.Single("AWS Service Terms", "https://aws.amazon.com/service-terms/", null);
		}
		public override IEnumerable<UsefulLink> GetAPIChangeLog()
		{
			return UsefulLink.Single("Amazon S3 release notes", "http://aws.amazon.com/releasenotes/Amazon-S3", null);
		}
		public override IEnumerable<UsefulLink> GetAPIDocs()
		{
			return UsefulLink.Single("Amazon S3 REST API", "http://docs.aws.amazon.com/AmazonS3/latest/API/APIRest.html", null);
		}
		public override IEnumerable<UsefulLink> GetAPIStatusPage()
		{
			return UsefulLink.Single("Amazon Web Services health dashboard", "http://status.aws.amazon.com/", null);
		}
		public override string GetRSSFeedForAPI()
		{
			return "http://feeds.feedburner.com/AmazonWebServicesBlog";
		}
		public override ePriceBand GetPriceBand()
		{
			return ePriceBand.Free;
		}
		/// <summary>
		/// Holds one request's parameter values, copied in onRequestTable, so WriteTable and the
		/// fetch routines never read the shared parameter fields. maxResults and maxLines are
		/// nullable, and null means no limit in WriteLoopedTable and WriteTextStream.
		/// </summary>
		private class Inputs
		{
			internal string region;
			internal string accessKey;
			internal string secretKey;
			internal string bucketName;
			internal string objectKey;
			internal string dir;
			internal string prefix;
			internal string localSaveFile;
			internal int? maxResults;
			internal int? maxLines;
		}
	}
}
