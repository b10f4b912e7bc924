/*
 * A connector offering small utility tables: encrypting a string, reporting the caller's host
 * address, echoing query parameters, HTML-decoding a file, replacing {name} tokens in a file, and
 * generating dummy rows for tests. PopulateTableSet creates the parameter objects held in fields
 * and the table definitions that use them. onRequestTable copies the validated parameter values
 * into a per-request Inputs object, then picks the table by name and writes a DataTable or raw
 * text to the request. TweakQueryStringParameters rewrites the single UI token pair into a
 * "token_" query key, which is the form ReplaceTokensInFile looks for. generateDummyData streams
 * rows in chunks, saves periodic cache entries and reports progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Hosting;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Rendering;
using APIConnectorInterfaces.Tables_and_Data.Sels;


namespace HelperConnector
{
    public class HelperConnector : APIConnectorBase
    {
        /// <summary>
        /// Parameter objects are created once in PopulateTableSet and shared by every request;
        /// their CurrentValue is read only inside the callback passed to
        /// ValidateAndUpdateParameterCurrentValuesThreadSafe, where each request copies it into its
        /// own Inputs.
        /// </summary>
        private ParameterSimple pInput;
        private ParameterSimple pFilePathRead;
        private ParameterSimple pFilePathTarget;
        private ParameterSimple pFilePathTokens;
        
        /// <summary>
        /// Only one name/value pair exists as parameters; further tokens arrive as extra "token_"
        /// query keys, and TweakQueryStringParameters turns this pair into one of those keys.
        /// </summary>
        private ParameterSimple pToken1Name;
        private ParameterSimple pToken1Value;

        public override string Name
        {
            get { return "Garvovex Helper Connector"; }
        }
        
        public override string HelpUrl
        {
            get { return ConvertHelpIdToURL("helpid:Helper_connector"); }
        }

        /// <summary>
        /// generateDummyData writes entries through Cache.SaveToCache.
        /// </summary>
        public override bool NeedCache
        {
            get { return true; }
        }

        /// <summary>
        /// A query key "token_name" with value "Bob" causes every "{name}" in the source file to
        /// become "Bob"; the prefix is stripped and the remainder wrapped in braces.
        /// </summary>
        const string TOKEN_PREFIX = "token_";

        /// <summary>
        /// Parameters are built first because the table definitions below refer to them as required
        /// or optional inputs.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            pInput = new ParameterSimple("input") { Label = "Input Text", Notes = "", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Static};
            pFilePathRead = new ParameterSimple("filePath") { Label = "File Path", Notes = "", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Static};
            pFilePathTarget = new ParameterSimple("fileTarget") { Label = "Target File Path", Notes = "File to write containing replaced token values.", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Static};
            pFilePathTokens = new ParameterSimple("fileTokens") { Label = "Tokens File", Notes = "A CSV file containing a TokenName and TokenValue column. If the same tokens are also found in the URL they will override those in this file.", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Static};

            pToken1Name = new ParameterSimple("token1Name") { Label = "Token 1 Name", Notes = "e.g. name - the file you are reading in should then contain a {name} token.", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Static };
            pToken1Value = new ParameterSimple("token1Value") { Label = "Token 1 Value", Notes = "The value to replace the token with.", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Static };
            
            tableSet.AddTableDefinition("Encrypt")
                .AsRequired(pInput)
                .SetNotes("Encrypts a string using the internal algorithm used by other connectors.");
            
            tableSet.AddTableDefinition("RequestInfo")
                .SetNotes($"Allows you to check the IP address which the request is being made from by your application.<br /><br />This may be useful in order to retrieve the IP address to white list in {CONSTS.ProductName}.");
            
            tableSet.AddTableDefinition("EchoParameters")
                .SetNotes($"This table echoes back any query string parameters to show how they are being received by {CONSTS.ProductName}.<br /><br />Note that this table will not run inside the {CONSTS.ProductName} UI, only when requested via the URL over HTTP.");

            // Marked as raw HTML output, so the table returns the decoded text itself rather than
            // rows.
            tableSet.AddTableDefinition("HTMLDecodeFile")
                .SetIsRaw(TableDefinition.eRawDataType.HtmlRaw)
                .AsRequired(pFilePathRead)
                .AddSpecialTableRequirements(eSpecialTableRequirement.NoSense)
                .SetNotes($"Some services may return, for example XML, with angle brackets written as &lt; and &gt;. This table converts this back and provides a raw response which you can use to load the data into your application.<br /><br />You might typically use this in after first running the SaveToDisk table in the Web Connector.");

            // Writes to the local file system, which is why it is limited to localhost and
            // excluded from Sense as well as checked path by path at request time.
            tableSet.AddTableDefinition("ReplaceTokensInFile")
                .SetNotes($"Takes a file, replaces any tokens (e.g. {{name}}, {{id}}) with the values supplied (either via the URL or token CSV file) and writes it as a new file.<br /><br />NOTE that although only one token replacement is shown in the UI, you can add as many as you like in the request URL.<br /><br />These should be in the format ...&token_name1=value1&token_name2=value2... etc. If you are also using a Tokens File containing replacements the values in the URL will override these. See {buildLink(HelpUrl, "this page")}.")
                .AsRequired(pFilePathRead, pFilePathTarget)
                .AsOptional(pToken1Name, pToken1Value, pFilePathTokens)
                .AddSpecialTableRequirements(eSpecialTableRequirement.NoSense)
                .AddSpecialTableRequirements(eSpecialTableRequirement.OnlyOnLocalhost)
                ;

            // Both test tables are hidden from the UI list but still answer requests by name.
            tableSet.AddTableDefinition("TestData")
                .SetNotes("Used for some automated tests. Not intended for end users and should be hidden in UI.")
                .SetDontShowInUIList()
                ;
                
            tableSet.AddTableDefinition("TestBatchTable")
                .SetNotes("Used for some automated tests. Not intended for end users and should be hidden in UI.")
                .SetDontShowInUIList()
                ;
        }

        public override void onRequestTable(RequestPackage r)
        {
            // A fresh Inputs per request keeps this request's values apart from the shared
            // parameter fields, whose CurrentValue another request may change afterwards.
            Inputs i = new Inputs();
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                i.input = pInput.CurrentValue;
                i.filePathRead = pFilePathRead.CurrentValue;
                i.filePathTarget = pFilePathTarget.CurrentValue;
                i.filePathTokens = pFilePathTokens.CurrentValue;
                i.token1Name = pToken1Name.CurrentValue;
                i.token1Value = pToken1Value.CurrentValue;
            });

            switch (r.TableName)
            {
                case "Encrypt":
                {
                    using (DataTable dt = DataHelper.CreateEmptyDataTable("Original", "Encrypted"))
                    {
                        // One row pairing the original text with its encrypted form; the using
                        // block disposes the table after WriteSingle has sent it.
                        dt.Rows.Add(i.input, Encryptor.Encrypt(i.input));
                        r.WriteSingle(dt);
                    }

                    break;
                }
                
                case "RequestInfo":
                {
                    // Refused outright when hosted inside Sense, before any environment check.
                    if (HostServices.Environment.IsRunningIntegratedInSense)
                    {
                        throw new APIConnectorException($"{r.TableName} is not supported in Sense.", this, null);
                    }
                    
                    using (DataTable dt = DataHelper.CreateEmptyDataTable("Status", "UserHostAddress"))
                    {
                        // Only a RuntimeServer request carries AdditionalRequestInfo with the
                        // caller's address; in every other environment a single explanatory row is
                        // written instead.
                        if (r.Environment == eEnvironment.RuntimeServer)
                        {
                            dt.Rows.Add("OK", r.AdditionalRequestInfo.UserHostAddress);
                        }
                        else
                        {
                            dt.Rows.Add("NA - You should reload this table from your application using the URL over HTTP and retrieve the value from there.", "Run from GarvovexView or Garvovex Sense.");
                        }

                        r.WriteSingle(dt);
                    }

                    break;
                }
                
                case "EchoParameters":
                {
                    // Anything other than an HTTP request is rejected, with Sense given its own
                    // message before the general one.
                    if (r.Environment != eEnvironment.RuntimeServer)
                    {
                        if (HostServices.Environment.IsRunningIntegratedInSense)
                        {
                            throw new DalnebexException("This table is not supported in Sense.");
                        }
                        throw new DalnebexException("This table can only be run via a URL over HTTP. You can simply take another request URL e.g. .../ConnectorName/?table=TableName&param1=... and replace it with .../HelperConnector/?table=" + r.TableName + "&param1=...");
                    }

                    using (DataTable dt = DataHelper.CreateEmptyDataTable("Key","Value"))
                    {
                        // One row per query key; for a key sent more than once, the
                        // NameValueCollection indexer returns all its values joined by commas.
                        foreach (string key in r.QueryParams.Keys)
                        {
                            dt.Rows.Add(key, r.QueryParams[key]);
                        }
                        r.WriteSingle(dt);
                    }
                    break;
                }

                case "TestData":
                {
                    // Defaults give 500 rows of 30 columns with a 10 ms pause per row; only a
                    // RuntimeServer request can override them through numRows, numCols and
                    // msSleep.
                    int noRows = 500;
                    int numCols = 30;

                    int msSleep = 10;

                    if (r.Environment == eEnvironment.RuntimeServer)
                    {
                        string sNumRows = r.QueryParams["numRows"];
                        if (!String.IsNullOrEmpty(sNumRows))
                        {
                            // int.Parse throws on non-numeric text, so a bad value fails the
                            // request rather than falling back to the default.
                            noRows = int.Parse(sNumRows);
                        }

                        string sNumCols = r.QueryParams["numCols"];
                        if (!String.IsNullOrEmpty(sNumCols))
                        {
                            numCols = int.Parse(sNumCols);
                        }

                        string sSleep = r.QueryParams["msSleep"];
                        if (!String.IsNullOrEmpty(sSleep))
                        {
                            msSleep = int.Parse(sSleep);
                        }
                    }

                    // For example numRows=25 and msSleep=0 produce 25 rows, written as batches of
                    // 10, 10 and 5.
                    generateDummyData(r, numCols, noRows, msSleep);
                    break;
                }
                
                case "TestBatchTable":
                {
                    // Always throws, so the table is listed but cannot be run.
                    throw new APIConnectorUnsupportedTableException(this, "In development.", null);
                }
                
                case "HTMLDecodeFile":
                {
                    // The permission check runs before the read, so a disallowed path never
                    // reaches File.ReadAllText.
                    HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(i.filePathRead);
                    string txt = File.ReadAllText(i.filePathRead);
                    // Entities are turned back into characters, so "&lt;a&gt;" becomes "<a>", and
                    // the result is returned as plain text.
                    string decoded = Web.HtmlDecode(txt);
                    r.WriteRAW(decoded, "text/plain", false);
                    break;
                }
                
                case "ReplaceTokensInFile":
                {
                    using (DataTable dt = DataHelper.CreateEmptyDataTable("Status", "TokensReplaced", "TokensReplacedCount"))
                    {
                        // Every failure below, including permission checks and file errors, is
                        // caught and reported as one row "Error - message" with an empty token
                        // list and a count of 0, so the caller always receives a status row.
                        try
                        {
                            // Rejecting a target that matches the source under EXT_AreSameLetters
                            // leaves the source file unchanged.
                            if (i.filePathTarget.EXT_AreSameLetters(i.filePathRead, true))
                            {
                                throw new APIConnectorException("Source and target files must be different.", this, null);
                            }
                            
                            HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(i.filePathRead);
                            HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(i.filePathTarget);
                            
                            string outputTxt = File.ReadAllText(i.filePathRead);

                            List<string> replaced = new List<string>();

                            NameValueCollection tokenCollection = null;

                            // Outside an HTTP request, the one UI pair is put into a new
                            // collection under its prefixed key; over HTTP the request's own query
                            // collection is used, so the CSV tokens below are added to it.
                            if (r.Environment != eEnvironment.RuntimeServer)
                            {
                                tokenCollection = new NameValueCollection(1);
                                if (!string.IsNullOrEmpty(i.token1Name))
                                {
                                    tokenCollection.Add(TOKEN_PREFIX + i.token1Name, i.token1Value);
                                }
                            }
                            else
                            {
                                tokenCollection = r.QueryParams;
                            }

                            // The tokens file is optional: an empty path or a file that doesn't
                            // exist is skipped without error, and the permission check is applied
                            // only once the file is known to exist.
                            if (!string.IsNullOrEmpty(i.filePathTokens) && File.Exists(i.filePathTokens))
                            {
                                HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(i.filePathTokens);
                                IEnumerable<NameValueCollection> csvTokens = DelimitedFileHelpers.ConvertCSVLocalOrWebFileToEnumerableNVCs(i.filePathTokens, ",");
                                foreach (NameValueCollection csvToken in csvTokens)
                                {
                                    // CSV rows lacking either a TokenName or a TokenValue are
                                    // ignored, so the CSV cannot replace a token with an empty
                                    // string.
                                    if (!string.IsNullOrEmpty(csvToken["TokenName"]) && !string.IsNullOrEmpty(csvToken["TokenValue"]))
                                    {
                                        string key = TOKEN_PREFIX + csvToken["TokenName"];
                                        if (string.IsNullOrEmpty(tokenCollection[key]))
                                        {
                                             // URL tokens can override csv tokens, so only add if doesn't already exist.
                                            tokenCollection.Add(key, csvToken["TokenValue"]);
                                        }
                                    }
                                }
                            }

                            // Only keys starting with the prefix count as tokens; other query
                            // parameters such as table or filePath are passed over.
                            foreach (string tok in tokenCollection.AllKeys.Where(a => a.StartsWith(TOKEN_PREFIX)))
                            {
                                // Strips the prefix and adds braces, so "token_id" becomes "{id}".
                                string token = "{" + tok.Substring(TOKEN_PREFIX.Length, tok.Length - TOKEN_PREFIX.Length) + "}";
                                // Replace changes every occurrence, but the token is listed once;
                                // replacements run in key order, so a value that itself contains
                                // another "{token}" may be replaced by a later key.
                                if (outputTxt.Contains(token))
                                {
                                    outputTxt = outputTxt.Replace(token, tokenCollection[tok]);
                                    replaced.Add(token);
                                }
                            }

                            // WriteAllText creates the target or overwrites an existing file.
                            File.WriteAllText(i.filePathTarget, outputTxt);
                            
                            // Sorting makes the reported list independent of key order, e.g.
                            // tokens {name} and {id} give "{id},{name}" with a count of 2.
                            replaced.Sort();
                            dt.Rows.Add("OK", string.Join(",", replaced), replaced.Count);
                        }
                        catch (Exception ex)
                        {
                            dt.Rows.Add("Error - " + ex.Message, "", 0);    
                        }

                        r.WriteSingle(dt);
                    }
                    break;
                }
                
                default:
                {
                    throw new APIConnectorUnsupportedTableException(this, r.TableName, null);
                }
            }
        }

        /// <summary>
        /// For ReplaceTokensInFile only, token1Name=name&amp;token1Value=Bob becomes
        /// token_name=Bob; the two original keys are always removed, so a pair with an empty name
        /// is dropped entirely.
        /// </summary>
        protected override void TweakQueryStringParameters(string tableName, NameValueCollection queryParams)
        {
            if (tableName == "ReplaceTokensInFile")
            {
                string token = queryParams[pToken1Name.Key];
                string val = queryParams[pToken1Value.Key];
                queryParams.Remove(pToken1Name.Key);
                queryParams.Remove(pToken1Value.Key);
                if (!string.IsNullOrEmpty(token))
                {
                    queryParams.Add(TOKEN_PREFIX + token, val);
                }
            }
        }

        /// <summary>
        /// Builds noCols string columns drawn through a renderer that wraps values in &lt;b&gt;
        /// tags, fills rows with "Cell column, row" text, and sends them to the request in batches,
        /// so the table held in memory never grows past one batch.
        /// </summary>
        void generateDummyData(RequestPackage r, int noCols, int noRows, int msSleep)
        {
            const int UPDATE_CHUNK_SIZE = 10;

            var selectors = new List<Selector>();

            Func<object, string> boldRenderer = (s) => $"<b>{s}</b>";

            for (int i = 1; i <= noCols; i++)
            {
                selectors.Add(new Selector {
                    Type = eDataType.String, 
                    Name = $"Column_{i}",
                    Renderer = new CustomColumnRenderer(boldRenderer, false),
                    Tag = "Custom"
                });
            }
            using (DataTable dt = DataHelper.CreateDataTable(selectors, false))
            {
                foreach (DataColumn col in dt.Columns)
                {
                    col.EXT_SetDataColumnTag(eDataType.String, "");
                    col.EXT_SetDataColumnRenderer(new CustomColumnRenderer(boldRenderer, false));
                }

                for (int rowNum = 1; rowNum <= noRows; rowNum++)
                {
                    DataRow row = dt.NewRow();
                    for (int col = 1; col <= noCols; col++)
                    {
                        string val = "Cell " + col + ", " + rowNum;
                        // DataRow indexes are zero-based while col starts at 1; column 3 of row 7
                        // holds "Cell 3, 7" at index 2.
                        row[col-1] = val;
                    }
                    dt.Rows.Add(row);

                    // Every 100th row stores a cache entry, keyed "item-100", "item-200" and so
                    // on.
                    if (rowNum%100==0)
                    {
                        Cache.SaveToCache("item-" + rowNum, $"test data {rowNum} XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX");
                    }

                    // Once 10 rows accumulate they are written and cleared, so 500 rows give 50
                    // writes and nothing left for the final flush.
                    if (dt.Rows.Count >= UPDATE_CHUNK_SIZE)
                    {
                        r.Write(dt);
                        dt.Rows.Clear();
                    }

                    // The sleep stands for API latency, and a tracked call is recorded only when
                    // there is a pause, timed from just before it.
                    DateTime startCall = DateTime.Now;
                    if (msSleep > 0)
                    {
                        Thread.Sleep(msSleep);
                        TrackAPICall(startCall, TrackingInfo.Table(r.TableName, ExtraInfo.Create($"Dummy API Log Track {rowNum}")));
                    }

                    // Progress is reported every 100 rows, e.g. "Currently on row 200 of 500."
                    if (rowNum%100==0)
                    {
                        r.Progress.Set(noRows, rowNum, $"Currently on row {rowNum} of {noRows}.");
                    }

                    // Cancellation is checked after each row; rows already in the table when the
                    // loop breaks are still sent by the final write.
                    if (r.Progress.Cancelled)
                    {
                        break;
                    }
                }

                // Sends any rows left over from an unfinished batch; with noRows of 0 the empty
                // table is still written, so the caller receives the columns.
                if (dt.Rows.Count > 0 || noRows==0)
                {
                    r.Write(dt);
                }
            }
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.Commercial;
        }

        /// <summary>
        /// Per-request copy of the parameter values, filled inside the validation callback and read
        /// by the table cases in onRequestTable.
        /// </summary>
        class Inputs
        {
            public string input;
            public string filePathRead;
            public string filePathTarget;
            public string filePathTokens;
            public string token1Name;
            public string token1Value;
        }
    }
}
