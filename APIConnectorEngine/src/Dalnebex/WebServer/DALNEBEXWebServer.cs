/*
 * Serves HTTP requests for connector tables. With no wrapper it writes a status page. Otherwise it
 * checks the licence, reads reserved query parameters, and then either clears the connector's
 * cache, streams a raw table, or picks an output format and request mode and drives the connector
 * through a WebTableWriter. Registered wrappers sit in a dictionary keyed by connector id, and
 * registration and enumeration share one lock. Failures at each level are logged with an
 * AdditionalInfo bag that grows as the request is parsed, and writeLatestErrorToResponseAndStorage
 * renders them to the response with status 500.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using APIConnectorEngine.Dalnebex.Settings;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Licensing;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;

namespace APIConnectorEngine.Dalnebex.WebServer
{
	/// <summary>
	/// ProcessHttpRequest receives its wrapper from the caller rather than looking it up in the
	/// registered dictionary, so the dictionary is only read through
	/// EnumerateRegisteredHandlersThreadSafe.
	/// </summary>
	public class DalnebexWebServer : IProcessHttpTableRequest
	{

		/// <summary>
		/// Guards _apiConnectorWrappers; both RegisterHandlers and
		/// EnumerateRegisteredHandlersThreadSafe take it for their whole loop.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// Keyed by each connector's ConnectorId, so registering a second wrapper with the same id
		/// replaces the first rather than adding a duplicate.
		/// </summary>
		private readonly IDictionary<string, IAPIConnectorWrapper> _apiConnectorWrappers = new Dictionary<string, IAPIConnectorWrapper>();
		/// <summary>
		/// Receives a table-load entry for each non-raw table request, is passed to the licence
		/// check, and is flushed by SendFinalUsageReports.
		/// </summary>
		private readonly IAnalyticsSink _dataLoadRequestTracker;
		private readonly ILogger _logger;
	    /// <summary>
	    /// Set by writeLatestErrorToResponseAndStorage and by the outer HttpListenerException
	    /// catch, where no error body is written.
	    /// </summary>
	    private const int HTTP_CODE_FOR_ERROR = 500;

		public DalnebexWebServer(ILogger logger, IAnalyticsSink dataLoadTracker)
		{
			_dataLoadRequestTracker = dataLoadTracker;
			_logger = logger;
		}

		public void RegisterHandlers(IEnumerable<IAPIConnectorWrapper> apiConnectorWrappers)
		{
			lock (_lock)
			{
				foreach (var cw in apiConnectorWrappers)
				{
					_apiConnectorWrappers[cw.Connector.ConnectorId] = cw;
				}
			}
		}

		/// <summary>
		/// The action runs while the lock is held, so registrations from other threads wait until
		/// it returns; it must not change registrations itself, because altering the dictionary
		/// during the foreach throws.
		/// </summary>
		public void EnumerateRegisteredHandlersThreadSafe(Action<IAPIConnectorWrapper> ac)
		{
			lock (_lock)
			{
				foreach (var cw in _apiConnectorWrappers.Values)
				{
					ac(cw);
				}
			}
		}

		/// <summary>
		/// Pushes out whatever usage data the analytics sink still holds; nothing else here flushes
		/// it.
		/// </summary>
		internal void SendFinalUsageReports()
		{
			_dataLoadRequestTracker.FlushRemaining();
		}

		/// <summary>
		/// Control flows through four exits: a status page when wrapper is null, a cache-clear CSV
		/// when clearcache is given, a raw table, or a formatted table in Sync, Parallel, Csv or
		/// Batch mode. Each failure ends in an error response instead of propagating, except a null
		/// Connector and non-HttpListener exceptions from the status page.
		/// </summary>
		public void ProcessHttpRequest(ILicenceManager licenceManager, IWebRequestAndResponse reqAndResp, IAPIConnectorWrapper wrapper, AdditionalProcessHttpRequestCfg additionalProcessHttpRequestCfg)

		{

			// Because this is false, every FlushAndCloseOutputStream call guarded by it is
			// skipped, and closing the response is left to whoever called this method.
			const bool useAsync = false;

			var thisObj = this;

			// The same progress object goes into every RequestPackage built below, and the finally
			// block marks it cancelled on every exit.
			var status = new WebServerProgress();

			// Headers are added before any body is written, so status pages, table output and
			// error responses all carry the no-cache and engine-version headers.
			reqAndResp.AddCustomHeader("Cache-Control", "no-cache, no-store, must-revalidate");
			reqAndResp.AddCustomHeader("Pragma", "no-cache");
			reqAndResp.AddCustomHeader("Expires", "0");
			reqAndResp.AddCustomHeader(CONSTS.ProductNameNoSpaces + "-Engine-Version", GeneralHelpers.GetEngineVersion().ToString());
			// Default content type; the status branch and the error writer overwrite it.
			reqAndResp.ContentType ="text/plain;";

			var queryParams = new NameValueCollection();

			var nameValueCollection = System.Web.HttpUtility.ParseQueryString(reqAndResp.Query);

			queryParams = nameValueCollection;



			// The bag gathers request context (start time, censored URL, connector, app id, table,
			// format, mode, client details) and is attached to every log call and error XML below.
			var addInfo = new AdditionalInfo().Add(AdditionalInfo.KEY_REQUEST_START, DateTime.Now.EXT_ToStringInvariant(CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING));

			var censoredRequestUrl = reqAndResp.Url;
			// Sensitive parameters are masked before the URL enters addInfo, so logs and error
			// pages never see the raw URL.
			censoredRequestUrl = StringHelpers.CensorCommonSensitiveUrlParams(censoredRequestUrl);

			addInfo.Add(AdditionalInfo.KEY_REQUEST_URL_DECODED, censoredRequestUrl);

			// A null wrapper means no connector was matched, so a status page is served and the
			// method returns before any licence or parameter handling.
			if (wrapper == null)
			{

				try
				{
					var statusProvider = new DalnebexStatusProvider(this, _logger);
					var statusResponse = statusProvider.GetResponse(licenceManager, queryParams);

					// The format enum's name becomes the subtype; for example the html format
					// gives "text/html".
					reqAndResp.ContentType = "text/" + statusResponse.Format;

					if (statusResponse.Format == DalnebexStatusProvider.eStatusResponseFormat.html)
					{
						reqAndResp.WriteString(
							"<html><body style='font-family:verdana;font-size:12px'>");
					}

					reqAndResp.WriteString(statusResponse.Response);

					if (statusResponse.Format == DalnebexStatusProvider.eStatusResponseFormat.html)
					{
						reqAndResp.WriteString("</body></html>");
					}

					// Only HttpListenerException is caught here, so any other failure from the
					// status provider propagates to the caller.
					if (useAsync) { reqAndResp.FlushAndCloseOutputStream(); }
				}
				catch (System.Net.HttpListenerException eOuter)
				{
					_logger.Error(thisObj, eOuter, "Error sending status output", addInfo);

				}
				return;
			}


			//Grab and log Load Token if available
			var loadToken = queryParams[CONSTS.ReservedParameterNames.loadAccessToken];
			if (!string.IsNullOrEmpty(loadToken)) addInfo.Add(AdditionalInfo.KEY_LOAD_ACCESS_TOKEN, loadToken);


			var conn = wrapper.Connector;
			// This throw sits outside the try below, so it reaches the caller instead of being
			// rendered as an error page.
			if (conn == null)
			{
				throw new DalnebexException("Connector for IAPIConnector is null.");
			}

		    var connectorId = conn.ConnectorId;
			addInfo.Add(AdditionalInfo.KEY_CONNECTOR_ID, connectorId);

			// The app id is taken from the reserved appID parameter or, failing that, from
			// "qvAppId".
			var appID = queryParams.EXT_FirstMatch(CONSTS.ReservedParameterNames.appID, "qvAppId");

            var ignoreCache = queryParams.EXT_CaseInensitiveMatch(CONSTS.ReservedParameterNames.noCache, "true");
			

			addInfo.Add(AdditionalInfo.KEY_APPID, appID).Add(AdditionalInfo.KEY_IGNORE_CACHE, ignoreCache);

									   

			try
			{

				var reqAndRespLocalRef = reqAndResp;

				// Runs before any parameter is acted on; an unlicensed connector throws, and the
				// outer catches turn that into a 500 error response.
				DalnebexHelpers.ThrowExceptionIfNotLicensed(licenceManager, conn, Injected.ShowBalloon, _dataLoadRequestTracker);

				var tableName = queryParams[CONSTS.ReservedParameterNames.table];
				var clearCache = queryParams[CONSTS.ReservedParameterNames.clearcache];

				// With neither parameter there is nothing to do, so an error XML is written with
				// status 500.
				if (tableName == null && clearCache == null)
				{
					_logger.Error(thisObj, null, "No " + CONSTS.ReservedParameterNames.table + " or " + CONSTS.ReservedParameterNames.clearcache + " parameter found.", addInfo);

					 var xml = XmlLogEntry.GetXmlVersionOfLog(eLogLevel.ERROR, thisObj, "No table or command requested.", null, null, addInfo);
					 writeLatestErrorToResponseAndStorage( xml, reqAndResp);

					if (useAsync) { reqAndResp.FlushAndCloseOutputStream(); }
					return;
				}

				addInfo.Add(AdditionalInfo.KEY_TABLE, tableName);

				// clearcache wins over table when both are given; any value other than "true"
				// skips the clear but still returns, leaving an empty body.
				if (clearCache != null)
				{
					if (string.Compare(clearCache, "true", true) == 0)
					{
						using (var dt = new DataTable())
						{
							dt.Columns.Add(CONSTS.ProductNameNoSpaces + "_ClearCache_Result");
							dt.Columns.Add(CONSTS.ProductNameNoSpaces + "_ClearCache_SearchPattern");
							dt.Columns.Add(CONSTS.ProductNameNoSpaces + "_ClearCache_NoItemsDeleted");

							var searchPattern = queryParams[CONSTS.ReservedParameterNames.clearcache_searchPattern];
							var ageInHours = queryParams[CONSTS.ReservedParameterNames.clearcache_ageInHours];

							var ageInHoursInt = 0;
							// A missing or non-numeric ageInHours leaves 0, giving a zero
							// TimeSpan; for example ageInHours=24 becomes TimeSpan(24,0,0).
							int.TryParse(ageInHours, out ageInHoursInt);


							try
							{


								var noItemsDeleted = -1;
                                var cache = wrapper.ConnectorServices.Cache;
								// With a search pattern, only matching entries are cleared and the
								// returned count is reported; with no pattern, the whole cache is
								// cleared and the count column reads "All".
								if (!string.IsNullOrEmpty(searchPattern))
								{
									if (cache != null)
									{
										noItemsDeleted = wrapper.ConnectorServices.Cache.ClearCache(searchPattern, new TimeSpan(ageInHoursInt, 0, 0));

										dt.Rows.Add(new object[] { "Success", searchPattern, noItemsDeleted });
									}
									else
									{
										dt.Rows.Add(new object[] { "Error - No Cache available.", "", 0 });
									}

								}
								else
								{
									if (cache != null)
									{
										wrapper.ConnectorServices.Cache.ClearCache();
										dt.Rows.Add(new object[] { "Success", "", "All" });
									}
									else
									{
										dt.Rows.Add(new object[] { "Error - No Cache available.", "", "All" });
									}
								}
							}
							catch (Exception ex)
							{
								// Only two values are supplied, so the NoItemsDeleted column of
								// this error row is left unset.
								dt.Rows.Add(new object[] { "Error: " + ex.Message, "" });
							}

							reqAndRespLocalRef.WriteString(DalnebexHelpers.ConvertToCsv(dt, true));
						}
					}

					if (useAsync) { reqAndResp.FlushAndCloseOutputStream(); }
					return;
				}


				// Matches names case-insensitively by lowering both sides. An unknown name yields
				// null and the request still proceeds as non-raw with no async or batch flags,
				// while two names differing only in case make SingleOrDefault throw into the catch
				// below. tableName is non-null here because the clearcache branch has already
				// returned.
				var table = conn.GetTableSet().TablesAndLinkedTables.SingleOrDefault(t => t.Name.ToLower() == tableName.ToLower());

				// Declared outside the try so the HttpListenerException catch can check whether
				// writing had begun and how many tables were written.
				WebTableWriter webTableWriter = null;
				eRequestType mode = eRequestType.Sync;
				string paramsPath = "";


				try
				{
					var tableIsRaw = table != null ? table.IsRaw : false;

					addInfo.Add(AdditionalInfo.KEY_REQUEST_ISRAW, tableIsRaw);



					// Raw tables skip format selection, parameter files, usage logging and the
					// Start/Finish calls, and always make a single Sync request.
					if (tableIsRaw)
					{
						var extReqInfo = new AdditionalRequestInfo(appID, eRequestType.Sync, reqAndResp.UserHostAddress, ignoreCache, eResponseFormat.Raw);

						webTableWriter = new WebTableWriter(connectorId, tableName, reqAndResp, eResponseFormat.Raw, _logger, additionalProcessHttpRequestCfg);

						var rp = new RequestPackage(tableName, eEnvironment.DesignTime, false, queryParams, webTableWriter, status, extReqInfo);
						conn.OnRequestTable(rp);
					}
					else
					{
						//Determine format of output
						eResponseFormat outputFormat = eResponseFormat.QvxCsv;
						var formatStr = queryParams[CONSTS.ReservedParameterNames.format];
						var formatFromConnector = false;
						if (string.IsNullOrEmpty(formatStr) && conn is IWantToControlMyResponseFormats)
						{
							var defaultFormat = ((IWantToControlMyResponseFormats)conn).GetDefaultResponseFormat();
							if (defaultFormat != null)
							{
								var defaultFormatAssumeNotNull = ((IWantToControlMyResponseFormats)conn).GetDefaultResponseFormat();
								// A connector default of Raw is rejected, since raw output is only
								// allowed for tables flagged IsRaw.
								if (defaultFormatAssumeNotNull == eResponseFormat.Raw) throw new DalnebexException("Not expecting " + defaultFormatAssumeNotNull + " format.");
								outputFormat = defaultFormatAssumeNotNull.Value;
								formatFromConnector = true;
							}
						}

						if (!formatFromConnector && !string.IsNullOrEmpty(formatStr))
						{
							if (formatStr.EXT_AreSameLetters("qvx", ignoreCase: true))
							{
								outputFormat = eResponseFormat.QvxCsv;
							}
							else if (formatStr.EXT_AreSameLetters("html", ignoreCase: true))
							{
								outputFormat = eResponseFormat.Html;
							}
							else if (formatStr.EXT_AreSameLetters("tsv", ignoreCase: true))
							{
								outputFormat = eResponseFormat.TabSeparatedCsv;
							}
							else if (formatStr.EXT_AreSameLetters("csv", ignoreCase: true))
							{
								outputFormat = eResponseFormat.CommaSeparatedCsv;
							}
							else if (formatStr.EXT_AreSameLetters("odata", ignoreCase: true))
							{
								outputFormat = eResponseFormat.ODataJson_EXPERIMENTAL;
							}
							else if (formatStr.EXT_AreSameLetters("xml", ignoreCase: true))
							{
								outputFormat = eResponseFormat.Xml;
							}
							else if (formatStr.EXT_AreSameLetters("json", ignoreCase: true))
							{
								outputFormat = eResponseFormat.Json;
							}

							else { throw new DalnebexException("Unsupported format (" + formatStr + ")."); }
						}

						addInfo.Add(AdditionalInfo.KEY_REQUEST_FORMAT, outputFormat.ToString());



						// Only the first parameter found, checked in the order sync, parallel (or
						// its obsolete async name), batch, auto, sets the mode; with none of them
						// mode stays Sync and paramsPath stays empty.
						var paramsCsvPath_USE_PARAMS_SYNC = queryParams.EXT_FirstMatch(CONSTS.ReservedParameterNames.processParamsSync);
						if (!string.IsNullOrEmpty(paramsCsvPath_USE_PARAMS_SYNC))
						{
							paramsPath = paramsCsvPath_USE_PARAMS_SYNC;
							mode = eRequestType.Csv;
						}
						else
						{
							var paramsCsvPath_USE_PARAMS_PARALLEL = queryParams.EXT_FirstMatch(CONSTS.ReservedParameterNames.processParamsParallel, CONSTS.ReservedParameterNames.processParamsAsync_OBSOLETE);
							if (!string.IsNullOrEmpty(paramsCsvPath_USE_PARAMS_PARALLEL))
							{
								paramsPath = paramsCsvPath_USE_PARAMS_PARALLEL;
								mode = eRequestType.Parallel;
							}
							else
							{
								var paramsCsvPath_USE_PARAMS_BATCH = queryParams.EXT_FirstMatch(CONSTS.ReservedParameterNames.processParamsBatch);
								if (!string.IsNullOrEmpty(paramsCsvPath_USE_PARAMS_BATCH))
								{
									paramsPath = paramsCsvPath_USE_PARAMS_BATCH;
									mode = eRequestType.Batch;
								}
								else
								{
									var paramsCsvPath_AUTO = queryParams.EXT_FirstMatch(CONSTS.ReservedParameterNames.processParamsAuto);
									if (!string.IsNullOrEmpty(paramsCsvPath_AUTO))
									{
										paramsPath = paramsCsvPath_AUTO;
										mode = eRequestType.Auto;
									}
								}

							}
						}

						List<NameValueCollection> liParams = null;
						if (!string.IsNullOrEmpty(paramsPath))
						{
							addInfo.Add(AdditionalInfo.KEY_REQUEST_PARAMSPATH, paramsPath);

							var paramsPathLower = paramsPath.ToLower();
							// Local paths must pass the deployment's permission checker before
							// they are read, while http and https URLs skip that check.
							if (!paramsPathLower.StartsWith("http://") && !paramsPathLower.StartsWith("https://"))
							{
								if (!wrapper.ConnectorServices.Environment.FileSystemAccess.PathPermissionChecker.AllowedAccess(
								paramsPath))
								{
									throw new FileSystemAccessPreventedAPIConnectorException(string.Format(
									"Trying to run processParamsXXXX ({0}) with path '{1}' is not permitted in this deployment.",
									mode, paramsPath), this);
								}
							}

							try
							{
								if (Env.IsRunningOnMono())
								{
									liParams = DelimitedFileHelpers.ConvertCSVLocalOrWebFileToEnumerableNVCsMonoSafe(paramsPath).ToList();
								}
								else
								{
									liParams = DelimitedFileHelpers.ConvertCSVLocalOrWebFileToEnumerableNVCs(paramsPath).ToList();
								}

							}
							catch (Exception)
							{
								// The balloon is shown, then the original exception is rethrown
								// with its stack intact.
								Injected.ShowBalloon("Error reading data from " + paramsPath);
								throw;
							}

							// An empty parameter file is treated as an error rather than as a
							// request with no rows.
							if (liParams.Count < 1)
							{
								Injected.ShowBalloon("No parameters found in " + paramsPath);
								throw new APIConnectorException("No parameters found in location " + paramsPath, this);
							}
							var firstRow = liParams[0];
							var nvcReader = new NVCReader(firstRow);
						}

						// Stays null when the table is unknown, so Parallel is refused only when a
						// known table explicitly sets SupportAsyncRequests to false; Batch is
						// refused whenever support is not confirmed, unknown tables included.
						bool? supportsAync = null;
						var supportsBatch = false;
						if (table != null)
						{
							supportsAync = table.SupportAsyncRequests;
							supportsBatch = table.SupportBatchRequests;
						}

						// Auto resolves to Batch if supported, else Parallel if async is
						// explicitly allowed, else Csv; for example a table with
						// SupportBatchRequests false and SupportAsyncRequests true runs in
						// Parallel.
						if (mode == eRequestType.Auto)
						{
							mode = eRequestType.Csv;
							if (supportsBatch) mode = eRequestType.Batch;
							else if (supportsAync == true) mode = eRequestType.Parallel;
						}
						else if (mode == eRequestType.Parallel && supportsAync == false)
						{
							throw new APIConnectorException("Table " + tableName + " of " + connectorId + " explicitly disallows Parallel requests.", this);
						}
						else if (mode == eRequestType.Batch && supportsBatch == false)
						{
							throw new APIConnectorException("Table " + tableName + " of " + connectorId + " does not support Batch requests. Use Sync or Parallel (if allowed) requests.", this);
						}

						addInfo.Add(AdditionalInfo.KEY_REQUEST_MODE, mode)
							.Add(AdditionalInfo.KEY_USER_AGENT, reqAndResp.UserAgent)
						.Add(AdditionalInfo.KEY_USERIP,
						(reqAndResp.UserHostAddress != null ? reqAndResp.UserHostAddress.ToString() : "[null]"));

						// Logged before any data is written, so failed loads are counted too.
						_dataLoadRequestTracker.LogDataRequestTableLoad(connectorId, tableName);

						// Splits a comma list and trims each item, for example "a, b ,c" becomes
						// ["a","b","c"]; a missing or empty parameter gives null.
						Func<string, string[]> splitColumns = paramName =>
						{
							return !string.IsNullOrEmpty(queryParams[paramName])
										   ? queryParams[paramName].Split(',').Select(a => a.Trim()).ToArray()
										   : null;
						};

						var ensureColumns = splitColumns(CONSTS.ReservedParameterNames.ensureColumns);
						var filterColumns = splitColumns(CONSTS.ReservedParameterNames.filterColumns);

						webTableWriter = new WebTableWriter(connectorId, tableName, reqAndResp, outputFormat, _logger, additionalProcessHttpRequestCfg, ensureColumns, filterColumns);
						// Start is called before any mode runs; Finish further down is reached
						// only when the chosen mode completes without throwing.
						webTableWriter.Start();

						switch (mode)
						{
							case eRequestType.Sync:
								{

									var extReqInfo = new AdditionalRequestInfo(appID, mode, reqAndResp.UserHostAddress, ignoreCache, outputFormat);
									var request = new RequestPackage(tableName, eEnvironment.DesignTime, false, queryParams, webTableWriter, status, extReqInfo);
									conn.OnRequestTable(request);

									break;
								}
							case eRequestType.Parallel:
								{
									var extReqInfo = new AdditionalRequestInfo(appID, mode, reqAndResp.UserHostAddress, ignoreCache, outputFormat);

									// Defaults to 30 threads; a maxThreadsForParallelRequest value
									// read by EXT_GetInteger with bounds 1 and 50 replaces it when
									// one is returned.
									var threadCount = 30;
									var configuredThreadCount = queryParams.EXT_GetInteger(CONSTS.ReservedParameterNames.maxThreadsForParallelRequest, 1, 50);
									if (configuredThreadCount != null) threadCount = configuredThreadCount.Value;

									ParallelRequestManager.ProcessRequestsInParallel(liParams, tableName, webTableWriter, conn,
										extReqInfo, addInfo, queryParams, _logger, threadCount);
									break;
								}
							// Every mode except Sync is reached only when a parameter file was
							// read, so liParams is non-null in the Parallel, Csv and Batch cases.
							case eRequestType.Csv:
								{
									// Rows run one at a time in file order, numbered from 1, and
									// the first failing row stops the rest.
									var lineNo = 1;
									foreach (var qsp in liParams)
									{
										try
										{

											try
											{
												// Row keys are set on the writer before each
												// request, and the last one is quoted in the error
												// message if that row fails.
												webTableWriter.CurrentRowKey = qsp.EXT_FirstMatch(CONSTS.ReservedParameterNames.rowKey, CONSTS.ReservedParameterNames.rowKey1);
												webTableWriter.CurrentRowKey2 = qsp.EXT_FirstMatch(CONSTS.ReservedParameterNames.rowKey2);
												webTableWriter.CurrentRowKey3 = qsp.EXT_FirstMatch(CONSTS.ReservedParameterNames.rowKey3);

												Util.AddAcross(qsp, queryParams);

												var extReqInfo = new AdditionalRequestInfo(appID, mode, reqAndResp.UserHostAddress, ignoreCache, outputFormat);
												var request = new RequestPackage(tableName, eEnvironment.DesignTime, false, queryParams, webTableWriter, status,
													extReqInfo);
												conn.OnRequestTable(request);
											}
											catch (Exception ex)
											{
												// Wraps the row's failure with its row number and
												// paramsPath, so the message points to the offending
												// line of the file.
												throw new APIConnectorException("Error processing " + CONSTS.ReservedParameterNames.processParamsSync +
												" (row " + lineNo + "). Last rowKey = " + webTableWriter.CurrentRowKey,
												this, ex, AdditionalInfo.FromKeyValuePairArray("paramsPath", paramsPath, "row", lineNo));
											}
										}
										finally
										{
											lineNo++;
										}

									}

									break;
								}
							case eRequestType.Batch:
								{

									// Batch hands the whole list of rows to the connector in a
									// single OnRequestTable call instead of looping.
									var extReqInfo = new AdditionalRequestInfo(appID, mode, reqAndResp.UserHostAddress, ignoreCache, outputFormat, liParams);
									var request = new RequestPackage(tableName, eEnvironment.DesignTime, false, queryParams, webTableWriter, status, extReqInfo);
									conn.OnRequestTable(request);

									break;
								}
							default:
								throw new APIConnectorException("Unsupported request type " + mode, this);
						}
						webTableWriter.Finish();
					}
				}
				catch (System.Net.HttpListenerException eInner)
				{
					string errorMessage = "Error requesting table " + tableName;
					var logLevel = eLogLevel.ERROR;
					if (webTableWriter != null)
					{
						errorMessage = "Error requesting table " + tableName + ". This could be because the results did not contain one of the columns expected by the QlikView / Qlik Sense script.";

						if (webTableWriter.NoTableWrites == 1)
						{
							logLevel = eLogLevel.WARN;
						}
					}

					if (logLevel == eLogLevel.ERROR)
					{
						_logger.Error(thisObj, eInner, errorMessage, addInfo);
					}
					else
					{
						_logger.Warn(thisObj, eInner, errorMessage, addInfo);
					}

					var xml = XmlLogEntry.GetXmlVersionOfLog(logLevel, thisObj, errorMessage, eInner, null, addInfo);
					writeLatestErrorToResponseAndStorage(xml, reqAndResp);

				}
				catch (Exception eInner)
				{
					_logger.Error(thisObj, eInner, "Error requesting table " + tableName + " for " + connectorId, addInfo);
					var xml = XmlLogEntry.GetXmlVersionOfLog(eLogLevel.ERROR, thisObj, "Error requesting table " + tableName + " for " + connectorId, eInner, null, addInfo);
					writeLatestErrorToResponseAndStorage(xml, reqAndResp);

				}

			}
			catch (APIConnectorException eOuter)
			{
				_logger.Error(thisObj, eOuter, "APIConnectorException occurred in outer try of " + thisObj.GetType() + ".", addInfo);

				var xml = XmlLogEntry.GetXmlVersionOfLog(eLogLevel.ERROR, thisObj, "APIConnectorException occurred in outer try of " + thisObj.GetType() + ".", eOuter, null, addInfo);
				writeLatestErrorToResponseAndStorage(xml, reqAndResp);

			}
			catch (System.Net.HttpListenerException)
			{
                reqAndResp.StatusCode = HTTP_CODE_FOR_ERROR;
			}
			catch (Exception eOuter)
			{
				_logger.Error(thisObj, eOuter, "Exception occurred in outer try of " + thisObj.GetType() + ".", addInfo);

				var xml = XmlLogEntry.GetXmlVersionOfLog(eLogLevel.ERROR, thisObj, "Exception occurred in outer try of " + thisObj.GetType() + ".", eOuter, null, addInfo);
				writeLatestErrorToResponseAndStorage(xml, reqAndResp);
			}
			finally
			{
				try
				{
					// Runs on every path out of the try, including early returns, so the progress
					// object is always marked cancelled when the request ends.
					status.Cancelled = true;
					if (useAsync) { reqAndResp.FlushAndCloseOutputStream(); }
				}
				catch (ObjectDisposedException)
				{
					//Ignore (already closed)
				}
				catch (System.Net.HttpListenerException eClosingResponse)
				{
					_logger.Error(thisObj, eClosingResponse, "Error in finally where response.Close() is called. This may happen if columns are not returned which the load script expects.");
				}
				catch (Exception eClosingResponse)
				{
					_logger.Error(thisObj, eClosingResponse, "Error in finally where response.Close() is called.");
				}
			}
		}

		/// <summary>
		/// Builds an HTML error page from the XML, sets status 500, and copies up to four known
		/// elements into headers named by the product prefix, "-Error-" and the element name, with
		/// control characters removed. It then writes either a plain-text summary or the HTML, and
		/// saves the HTML through the logger. Every exception is swallowed so that reporting an
		/// error never throws from inside a catch block.
		/// </summary>
		private void writeLatestErrorToResponseAndStorage(XElement xml, IWebRequestAndResponse response)
		{
			try
			{

				var simpleHtml = DalnebexHelpers.XslError2Html(xml, "Error Processing Request To " + CONSTS.ProductName);
                
                response.StatusCode = HTTP_CODE_FOR_ERROR;

				foreach (var headerName in new[] { "WebExcp", "WebResponse", "Message", "ExceptionMessage" })
				{
					var element = xml.Elements(headerName).FirstOrDefault();
					if (element != null)
					{
						try
						{
							var removeControlCharacters = Util.RemoveControlCharacters(element.Value);
							response.AddCustomHeader(CONSTS.ProductNameNoSpaces + "-Error-" + headerName, removeControlCharacters);
						}
						catch (Exception)
						{
							//Ignore errors adding header
						}
					}
				}

				// Matched as plain text against the raw query with a case-sensitive Contains, so
				// an encoded or differently cased value falls through to the HTML branch.
				if (response.Query.Contains(CONSTS.ReservedParameterNames.errorResponseFormat + "=simple"))
				{
					response.ContentType = "text/plain";

					var messageWritten = false;
					// Only the first of these elements present is written, as "Tag: value"; if
					// none exist, the HTML page is written as plain text.
					foreach (var tagName in new[] { "ExceptionMessage", "Message", "Exception" })
					{
						var v = xml.Elements(tagName);
						if (v.Any())
						{
							response.WriteString(tagName + ": " + v.First().Value + Environment.NewLine);
							messageWritten = true;
							break;
						}

					}

					if (!messageWritten) response.WriteString(simpleHtml);
				}
				else
				{
					response.ContentType = "text/html";
					response.WriteString(simpleHtml);
				}

				_logger.SaveLatestErrorMessageAsHtml(simpleHtml);
			}
			catch (Exception)
			{
				//Ignore errors while processing other errors...
			}
		}

		#region Nested type: Req
		/// <summary>
		/// Bundles a response context, connector wrapper, close-when-complete flag and extra
		/// configuration into one immutable object.
		/// </summary>
		private class Req
		{
			internal readonly IWebRequestAndResponse httpCtx;
			internal readonly IAPIConnectorWrapper ConnectorWrapper;
			internal readonly bool CloseResponseWhenComplete;
			internal readonly AdditionalProcessHttpRequestCfg AdditionalProcessHttpRequestCfg;

			internal Req(IWebRequestAndResponse httpCtx, IAPIConnectorWrapper wrapper, bool closeResponseWhenComplete, AdditionalProcessHttpRequestCfg additionalProcessHttpRequestCfg)
			{
				AdditionalProcessHttpRequestCfg = additionalProcessHttpRequestCfg;
				this.httpCtx = httpCtx;
				ConnectorWrapper = wrapper;
				CloseResponseWhenComplete = closeResponseWhenComplete;
			}

		}
		#endregion
	}
}
