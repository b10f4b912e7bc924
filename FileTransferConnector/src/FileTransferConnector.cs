/*
 * Exposes FTP and SFTP file operations as connector tables: listing a remote directory, streaming
 * a remote file raw, downloading files to a local folder, uploading a local file, and showing the
 * log of the latest connection. PopulateTableSet builds the shared parameter objects and declares
 * the tables. onRequestTable copies the validated parameter values into a per-request Inputs and
 * passes it to writeTable, which opens a client through getFtp or getSftp and hands it to one
 * operation method. Both connection paths go through getFileTransferClient, which sets up the
 * proxy, progress reporting and a log writer held in a store scoped to connector and user; the
 * LatestLog table reads that same writer back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;

using Rebex;
using Rebex.IO;
using Rebex.Net;

namespace FileTransferConnector
{
    /// <summary>
    /// Connector class whose parameter fields are shared across all requests, so request handling
    /// never reads them directly after validation and works from an Inputs copy instead.
    /// </summary>
    class FileTransferConnector : APIConnectorBase, IUseNonStandardHTTPCalls, IAmAnInterfaceWhichCanBeAppliedToAConnector
    {
        #region ports
        /// <summary>
        /// Log writer of the most recent connection; getFileTransferClient and the LatestLog table
        /// both reassign it from the connector-and-user store, so it always reflects the last store
        /// lookup made on this instance.
        /// </summary>
        private RebexLogWriter _latestLog;
        /// <summary>
        /// Created in PopulateTableSet and reused by several table definitions, so one object such
        /// as pHost serves every table that asks for a host.
        /// </summary>
        private ParameterSimple pHost, pRemotePath, pLocalPath, pSourceFile, pUserName, pPassword, pPathToKeyFile, pRemoteDir,
            pPort, pFTPMode, pPassphrase, pIgnoreProxy;
        #endregion ports

        /// <summary>
        /// Guards the shared list and table updated by the download-and-list progress handler; it
        /// is one lock for the whole connector instance, so concurrent requests using that handler
        /// wait on each other.
        /// </summary>
        private readonly object _lock = new object();

        #region all the necessary properties
        /// <summary>
        /// Fixed display name of the connector.
        /// </summary>
        public override string Name
        {
            get { return "Garvovex FTP/SFTP Connector"; }
        }

        public override string HelpUrl
        {
            // Resolves the help id into a URL through the base class helper.
            get { return ConvertHelpIdToURL("helpid:FTP_connector"); }
        }
        #endregion all the necessary properties

        #region standard onPopulateTableSet method, plus onLog possibly
        /// <summary>
        /// Builds every parameter once, then registers tables according to the host environment:
        /// the SFTP tables and LatestLog only when not running integrated, FTPCanAuthenticate only
        /// when integrated, and the FTP list, raw, download and upload tables always.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            // Host, port, user name, password, passphrase, proxy flag and FTP mode are marked as
            // connection parameters, while the paths below are not.
            pHost = new ParameterSimple("host") { Label = "Host", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String, IsConnectionParam = true };
            pPort = new ParameterSimple("port") { Label = "Port", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Int, IsConnectionParam = true };
            pUserName = new ParameterSimple("userName") { Label = "User Name", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.String, IsConnectionParam = true };
            // Password and passphrase are marked encrypted and shown as password fields in the UI.
            pPassword = new ParameterSimple("password") { Label = "Password", Notes = "Password for login", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.String, UiType = eParameterExUIType.Password, Encrypted = true, IsConnectionParam = true };
            pPassphrase = new ParameterSimple("passphrase") { Label = "Passphrase", Notes = "Enter if you have a passphrase protecting your private key file.", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.String, UiType = eParameterExUIType.Password, Encrypted = true, IsConnectionParam = true };
            // Defaults to false, so the global proxy is used unless the user ticks this box.
            pIgnoreProxy = new ParameterSimple("ignoreProxy") { Label = "Ignore Proxy", Notes = "Check this if you have configured a global proxy but would like to ignore/bypass it for this request.", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Bool, DefaultValue = bool.FalseString, IsConnectionParam = true };
            // When running integrated the option is hidden, leaving its default in effect.
            pIgnoreProxy.Hidden = HostServices.Environment.IsRunningIntegratedInSense;

            pRemotePath = new ParameterSimple("remotePath") { Label = "Remote Path (e.g. /myFolder/My File.txt)", Notes = "NOTE: You can also use wildcards here, e.g. /myfolder/*.txt.", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String };
            pRemoteDir = new ParameterSimple("remoteDirectory") { Label = "Remote Directory (e.g. / or /folder1/folder2)", Notes = "", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String };
            pLocalPath = new ParameterSimple("targetDirectory") { Label = "Target Directory  (e.g. c:\\" + CONSTS.ProductName + "\\Temp)", Notes = CONSTS.ProductName + " must have write access to this folder.", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String };
            pPathToKeyFile = new ParameterSimple("pathToKeyFile") { Label = "Path To Private Key File", Notes = "This is optional and only necessary if you have configured your SFTP server with a public key.", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.String };
            pSourceFile = new ParameterSimple("sourceFile") { Label = "Source File (e.g. c:\\" + CONSTS.ProductName + "\\Temp\\MyData.txt)", Notes = CONSTS.ProductName + " must have read access to this file.", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String };
            // The list offers plain FTP and the two SSL variants only; SFTP tables ignore this
            // value because getSftp always connects in Sftp mode.
            pFTPMode = new ParameterSimple("ftpMode") { Label = "FTP Mode", UiType = eParameterExUIType.List, Type = eInputParameterType.String, DefaultValue = FileTransferMode.Ftp.ToString(), ParameterMode = eInputParameterMode.Optional, IsConnectionParam=true }.SetPossibleValues(new string[] { FileTransferMode.Ftp.ToString(), FileTransferMode.FtpSslImplicit.ToString(), FileTransferMode.FtpSslExplicit.ToString() });


            // SFTP tables take a key file and passphrase as extra optional inputs but no FTP mode.
            if (!HostServices.Environment.IsRunningIntegratedInSense)
            {
                ts.AddTableDefinition("SFTPListFilesAndFolders")
                    .SetNotes("Lists files and folders in the specified directory.")
                    .AsRequired(pHost)
                    .AsOptional(pPort, pUserName, pPassword, pPathToKeyFile, pPassphrase, pIgnoreProxy)
                    .AsRequired(pRemoteDir)
                    .AddSpecialTableRequirements(eSpecialTableRequirement.MustBeListed)
                    .SetTags("SFTP");

                ts.AddTableDefinition("SFTPGetRawFile")
                  .SetNotes("Downloads a named file your SFTP and returns the results directly. You can use the URL generated as a 'Web File' source.")
                  .AsRequired(pHost)
                  .AsOptional(pPort, pUserName, pPassword, pPathToKeyFile, pPassphrase, pIgnoreProxy)
                  .AsRequired(pRemotePath)
                  .AddSpecialTableRequirements(eSpecialTableRequirement.MustBeListed)
                  .SetTags("SFTP")
                  .SetIsRaw(TableDefinition.eRawDataType.BinaryCSV);

                // Same inputs as SFTPDownloadAndList; the two differ only in the result table, a
                // count here versus one row per file there.
                ts.AddTableDefinition("SFTPDownload")
                    .SetNotes("Downloads a named file (or files if you use a wildcard '*') from your SFTP server to a local folder. The table returned shows the number of files downloaded.")
                    .AsRequired(pHost)
                    .AsOptional(pPort, pUserName, pPassword, pPathToKeyFile, pPassphrase, pIgnoreProxy)
                    .AsRequired(pRemotePath, pLocalPath)
                    .AddSpecialTableRequirements(eSpecialTableRequirement.MustBeListedForOnDemand, eSpecialTableRequirement.MustBeListed)
                    .SetTags("SFTP");

                ts.AddTableDefinition("SFTPDownloadAndList")
                    .SetNotes("Downloads a named file (or files if you use a wildcard '*') from your SFTP server to a local folder. The table returned lists each file downloaded.")
                    .AsRequired(pHost)
                    .AsOptional(pPort, pUserName, pPassword, pPathToKeyFile, pPassphrase, pIgnoreProxy)
                    .AsRequired(pRemotePath, pLocalPath)
                    .AddSpecialTableRequirements(eSpecialTableRequirement.MustBeListedForOnDemand, eSpecialTableRequirement.MustBeListed)
                    .SetTags("SFTP");

                ts.AddTableDefinition("SFTPUploadFile")
                   .SetNotes("Uploads a named file to your SFTP server from a local folder.")
                   .AsRequired(pHost)
                   .AsOptional(pPort, pUserName, pPassword, pPathToKeyFile, pPassphrase, pIgnoreProxy)
                   .AsRequired(pSourceFile, pRemotePath)
                   .AddSpecialTableRequirements(eSpecialTableRequirement.SendsData)
                   .SetTags("SFTP"); 
            }

            if (HostServices.Environment.IsRunningIntegratedInSense)
            {
                // Connection check table whose check action is empty, so success depends on the
                // connection made through the normal request path.
                ts.AddTableDefinition("FTPCanAuthenticate")
                    .SetIsConnectionCheckTable(_ => { })
                    .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()))
                    .AsRequired(pHost)
                    .AsOptional(pFTPMode, pPort, pUserName, pPassword, pIgnoreProxy);
            }
            // FTP tables accept the FTP mode parameter and use anonymous login when no user name
            // is given (see getFtp).
            ts.AddTableDefinition("FTPListFilesAndFolders")
                .SetNotes("Lists files and folders in the specified directory.")
                .AsRequired(pHost)
                .AsOptional(pFTPMode, pPort, pUserName, pPassword, pIgnoreProxy)
                .AsRequired(pRemoteDir)
                .SetTags("FTP");

            ts.AddTableDefinition("FTPGetRawFile")
                .SetNotes("Downloads a named file from your FTP and returns the results directly. You can use the URL generated as a 'Web File' source.")
                .AsRequired(pHost)
                .AsOptional(pFTPMode, pPort, pUserName, pPassword, pIgnoreProxy)
                .AsRequired(pRemotePath)
                .SetTags("FTP")
                .SetIsRaw(TableDefinition.eRawDataType.BinaryCSV);

            ts.AddTableDefinition("FTPDownload")
                .SetNotes("Downloads a named file (or files if you use a wildcard '*') from your FTP server to a local folder. The table returned shows the number of files downloaded.")
                .AsRequired(pHost)
                .AsOptional(pFTPMode, pPort, pUserName, pPassword, pIgnoreProxy)
                .AsRequired(pRemotePath, pLocalPath)
                .AddSpecialTableRequirements(eSpecialTableRequirement.MustBeListedForOnDemand)
                .SetTags("FTP");

            ts.AddTableDefinition("FTPDownloadAndList")
                .SetNotes("Downloads a named file (or files if you use a wildcard '*') from your FTP server to a local folder. The table returned lists each file downloaded.")
                .AsRequired(pHost)
                .AsOptional(pFTPMode, pPort, pUserName, pPassword, pIgnoreProxy)
                .AsRequired(pRemotePath, pLocalPath)
                .AddSpecialTableRequirements(eSpecialTableRequirement.MustBeListedForOnDemand)
                .SetTags("FTP");

            ts.AddTableDefinition("FTPUploadFile")
               .SetNotes("Uploads a named file to your FTP server from a local folder.")
               .AsRequired(pHost)
               .AsOptional(pFTPMode, pPort, pUserName, pPassword, pIgnoreProxy)
               .AsRequired(pSourceFile, pRemotePath)
               .AddSpecialTableRequirements(eSpecialTableRequirement.SendsData)
               .SetTags("FTP");

            if (!HostServices.Environment.IsRunningIntegratedInSense)
            {
                // Takes no parameters; it only reads back the stored log writer.
                ts.AddTableDefinition("LatestLog")
                  .SetNotes("Retrieves the latest connection logs which may be useful for debugging purposes." + "<br /><br />This table is for use from the " + CONSTS.ProductName + " UI only.")
                  .SetTags("SFTP", "FTP", "Advanced");
            }
        }
        #endregion onPopulateTableSet method

        #region onRequestTable method
        /// <summary>
        /// Per-request snapshot of parameter values, so later steps never read the shared parameter
        /// objects.
        /// </summary>
        class Inputs
        {
            internal string pHost;
            internal string pRemotePath;
            internal string pLocalPath;
            internal string pSourceFile;
            internal string pUserName;
            internal string pPassword;
            internal string pPathToKeyFile;
            internal string pRemoteDir;
            /// <summary>
            /// Null when no port was given, which makes getFileTransferClient connect on the
            /// default port for the mode.
            /// </summary>
            internal int? pPort;
            internal string passphrase;
            internal FileTransferMode ftpMode;
            internal bool ignoreProxy;
        }

        /// <summary>
        /// Normalises table aliases, copies validated values into an Inputs, enforces the SFTP
        /// credential rule and dispatches to writeTable.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            Inputs inputs = new Inputs();

            // Requests named SFTPDownloadFile or FTPDownloadFile are treated as SFTPDownload or
            // FTPDownload; the rename happens before validation because only the shorter names are
            // defined in the table set.
            if (r.TableName == "SFTPDownloadFile")
            {
                r.TableName = "SFTPDownload";
            }
            if (r.TableName == "FTPDownloadFile")
            {
                r.TableName = "FTPDownload";
            }

            // Values are copied inside the callback, after the request's parameters have been
            // validated and applied to the shared parameter objects; from here on only the local
            // Inputs is used.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                inputs.pRemoteDir = pRemoteDir.CurrentValue;
                inputs.pSourceFile = pSourceFile.CurrentValue;
                inputs.pLocalPath = pLocalPath.CurrentValue;
                inputs.pRemotePath = pRemotePath.CurrentValue;
                inputs.pUserName = pUserName.CurrentValue;
                inputs.pPassword = pPassword.CurrentValue;
                inputs.pHost = pHost.CurrentValue;
                inputs.pPathToKeyFile = pPathToKeyFile.CurrentValue;
                inputs.pPort = pPort.CurrentValueAsInt();
                inputs.passphrase = pPassphrase.CurrentValue;
                // Value is taken unconditionally, so a missing mode would throw here; the
                // parameter's default of Ftp normally supplies one.
                inputs.ftpMode = pFTPMode.CurrentValueAsEnum<FileTransferMode>().Value;
                inputs.ignoreProxy = pIgnoreProxy.CurrentValueAsBool();
            });

            // Any table whose name starts with SFTP needs a password or a key file; for example
            // SFTPListFilesAndFolders with user name only and both empty fails here before any
            // connection is opened.
            if (r.TableName.StartsWith("SFTP") && string.IsNullOrEmpty(inputs.pPassword) && string.IsNullOrEmpty(inputs.pPathToKeyFile))
            {
                throw new APIConnectorException("You must specify at least a password or a path to your private key file.", this);
            }

            writeTable(r, r.TableName, inputs);
        }
        #endregion

        /// <summary>
        /// Reads a stream to its end in 16 KB chunks and returns all bytes; for a 40,000 byte
        /// stream the reads return 16384, 16384 and 7232, then 0 ends the loop.
        /// </summary>
        private static byte[] readFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Takes a connection factory rather than a connection so that the real download can open
        /// its own connection when the host invokes the raw writer.
        /// </summary>
        private void getRaw(Func<IFtp> ftpGetter, Inputs i, RequestPackage r)
        {
            // In preview the file is opened and up to five bytes are read, which proves the path
            // exists and is readable without transferring the whole file.
            if (r.Environment == eEnvironment.Preview)
            {
                IFtp ftp;
                using (ftp = ftpGetter())
                using (var stream = ftp.GetDownloadStream(i.pRemotePath))
                {
                    for(int x = 0; x < 5; x++)
                    {
                        if (stream.ReadByte() == -1)
                            break;
                    }
                }
                ftp.Disconnect();
                // The raw writer registered for preview throws if it is ever invoked, since
                // preview is not meant to stream content.
                r.WriteRAW(_ => { throw new APIConnectorInterfaces.Exceptions.DalnebexException("Not expecting to write raw stream in preview"); }, "application/octet-stream");
            }
            else
            {
                // Outside preview the connection is opened only when the host calls the writer,
                // and the whole remote file is copied into the output stream it supplies.
                r.WriteRAW(str =>
                    {
                        IFtp ftp;
                        using (ftp = ftpGetter())
                        using (var stream = ftp.GetDownloadStream(i.pRemotePath))
                        {
                            stream.CopyTo(str);
                        }
                        ftp.Disconnect();
                    }, "application/octet-stream");
            }

        }

        /// <summary>
        /// Lists the remote directory non-recursively as returned by GetList, writing one row per
        /// entry with IsDirectory as text and Size taken from the item length.
        /// </summary>
        private void getListFiles(IFtp ftp, Inputs i, RequestPackage r)
        {
            using (var dt = this.DataHelper.CreateEmptyDataTable("Name", "Path", "IsDirectory", "CreationTime", "LastAccessTime", "LastWriteTime", "Size"))
            {
                // An empty directory gives a table with the column headers and no rows.
                var items = ftp.GetList(i.pRemoteDir);

                foreach (var item in items)
                {
                    dt.Rows.Add(item.Name, item.Path, item.IsDirectory.ToString(), item.CreationTime, item.LastAccessTime, item.LastWriteTime, item.Length);
                }

                r.WriteSingle(dt);
            }

            ftp.Disconnect();
        }

        /// <summary>
        /// Calls the download command on an FTP - puts the results in a table WITH a list of the files downloaded - 
        /// and writes the table to the RequestPackage.
        /// </summary>
        private void getTableWithList(IFtp ftp, Inputs i, RequestPackage r)
        {

            using (var dt = this.DataHelper.CreateEmptyDataTable("FileName", "Path"))
            {
                var handled = new List<string>();

                // Handler is attached before Download starts so that no progress event for the
                // first file is missed.
                ftp.TransferProgressChanged += (_, e) =>
                {
                    lock(_lock)
                    {
                        if (!handled.Contains(e.SourceItem.Path))
                        {
                            handled.Add(e.SourceItem.Path);
                            dt.Rows.Add(e.SourceItem.Name, e.SourceItem.Path);
                        }
                    }
                };

                // A refused local path throws here and propagates to the caller, unlike
                // getTableWithCount which turns errors into a status row.
                HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(i.pLocalPath);
                // Shallow traversal means matching files in the remote folder are copied without
                // descending into subfolders, and existing local files are overwritten.
                ftp.Download(i.pRemotePath, i.pLocalPath, TraversalMode.Shallow, TransferMethod.Copy, ActionOnExistingFiles.OverwriteAll);
                r.WriteSingle(dt);
            }

            ftp.Disconnect();
        }

        /// <summary>
        /// Calls the download command on an FTP - puts the results in a table WITHOUT a list of the files downloaded - 
        /// and writes the table to the RequestPackage.
        /// </summary>
        private void getTableWithCount(IFtp ftp, Inputs i, RequestPackage r)
        {
            using (var dt = new DataTable())
            {
                dt.Columns.Add("Status");
                dt.Columns.Add("FileCount");
                try
                {
                    int count = 0;
                    // The count is the FilesTotal of the last progress event; if no event fires,
                    // for example when nothing matches, the row reports OK with 0.
                    ftp.TransferProgressChanged += (_, e) =>
                        {
                            count = e.FilesTotal;
                        };

                    HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(i.pLocalPath);
                    ftp.Download(i.pRemotePath, i.pLocalPath, TraversalMode.Shallow, TransferMethod.Copy, ActionOnExistingFiles.OverwriteAll);

                    dt.Rows.Add("OK", count);
                }
                catch (Exception ex)
                {
                    // The exception message becomes the status, so callers must inspect the Status
                    // column to detect a failed download.
                    dt.Rows.Add(ex.Message, "");
                }

                r.WriteSingle(dt);

            }
            ftp.Disconnect();
        }

        /// <summary>
        /// Checks read access to the local source file, uploads it to the remote path and reports
        /// OK or the exception message in a single Status row, without throwing.
        /// </summary>
        private void uploadFile(IFtp ftp, Inputs i, RequestPackage r)
        {

            using (var dt = new DataTable())
            {
                dt.Columns.Add("Status");
                try
                {
                    HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(i.pSourceFile);
                    ftp.PutFile(i.pSourceFile, i.pRemotePath);
                    dt.Rows.Add("OK");
                }
                catch (Exception ex)
                {
                    dt.Rows.Add(ex.Message);
                }

                r.WriteSingle(dt);

            }
            ftp.Disconnect();
        }

        /// <summary>
        /// Dispatches a table name to the matching operation; for every table except the raw ones,
        /// the connection is disposed when the using block ends, after the operation has already
        /// disconnected it.
        /// </summary>
        private void writeTable(RequestPackage r, string tbl, Inputs i)
        {
            switch (tbl)
            {
                case "LatestLog":
                    {
                        // LatestLog is refused when the request comes from the package builder
                        // environment.
                        if (r.Environment == eEnvironment.PackageBuilder)
                        {
                            throw new APIConnectorException("This table can only be used from the user interface.", this);
                        }

                        // The factory returns null, so when the store holds nothing yet for this
                        // user this yields null and the table asks the user to run another table
                        // first.
                        this._latestLog = this.ConnectorAndUserScopedInMemoryStore.Get<RebexLogWriter>(() =>
                            {
                                return null;
                            });

                        if (this._latestLog != null)
                        {
                            using (var dt = DataHelper.CreateEmptyDataTable(
                                "Line",
                                "Timestamp",
                                "Info",
                                "Message"
                            ))
                            {
                                // Each entry of the writer's Messages is passed to Rows.Add as one
                                // row of the four columns.
                                foreach (var row in this._latestLog.Messages)
                                {
                                    dt.Rows.Add(row);
                                }

                                r.WriteSingle(dt);
                            }
                        }
                        else
                        {
                            // Reached when no connection has yet been made for this connector and
                            // user, since only getFileTransferClient puts a writer in the store.
                            throw new APIConnectorException("Please run another table first.", this);
                        }

                        break;
                    }
                case "SFTPListFilesAndFolders":
                    using (var conn = getSftp(i, r))
                    {
                        this.getListFiles(conn, i, r);
                    }
                    break;

                // The raw tables return at once because getRaw manages its own connections through
                // the factory and no using block is needed here.
                case "SFTPGetRawFile":
                    this.getRaw(() => getSftp(i, r), i, r);

                    return;

                case "SFTPDownload":
                    using (var conn = getSftp(i, r))
                    {
                        this.getTableWithCount(conn, i, r);
                    }
                    break;

                case "SFTPDownloadAndList":
                    using (var conn = this.getSftp(i, r))
                    {
                        this.getTableWithList(conn, i, r);
                    }
                    break;

                case "SFTPUploadFile":
                    using (var conn = this.getSftp(i, r))
                    {
                        this.uploadFile(conn, i, r);
                    }
                    break;

                case "FTPListFilesAndFolders":
                    using (var conn = this.getFtp(i, r))
                    {
                        this.getListFiles(conn, i, r);
                    }
                    break;

                case "FTPGetRawFile":
                    this.getRaw(() => getFtp(i, r), i, r);

                    return;

                case "FTPDownload":
                    using (var conn = this.getFtp(i, r))
                    {
                        this.getTableWithCount(conn, i, r);
                    }
                    break;

                case "FTPDownloadAndList":
                    using (var conn = this.getFtp(i, r))
                    {
                        this.getTableWithList(conn, i, r);
                    }
                    break;

                case "FTPUploadFile":
                    using (var conn = this.getFtp(i, r))
                    {
                        this.uploadFile(conn, i, r);
                    }
                    break;
            }
        }

        /// <summary>
        /// Instantiates an FileTransferClient and sets relevant client properties. The log writer kept for the connector 
        /// and user is cleared and attached to the client.
        /// </summary>
        private FileTransferClient getFileTransferClient(RequestPackage r, Inputs i, FileTransferMode mode )
        {
            // Creates a client, attaches the shared log writer, configures the proxy and progress
            // handler, then connects in the given mode; login is left to getFtp or getSftp.
            FileTransferClient client = new FileTransferClient();

            // Gets the writer for this connector and user, creating one on first use, so LatestLog
            // later reads the same object.
            this._latestLog = this.ConnectorAndUserScopedInMemoryStore.Get<RebexLogWriter>(() =>
                {
                    return new RebexLogWriter();
                });

            // Cleared on each new connection, so the log shows only the most recent connection's
            // messages.
            _latestLog.Clear();

            client.LogWriter = _latestLog;

            var env = HostServices.Environment;
            var proxyEnabled = env.IsProxyEnabled;
            _latestLog.Write("Custom", "proxyEnabled = " + proxyEnabled.ToString());

            // Proxy is applied only when it is enabled globally and the request did not ask to
            // ignore it.
            if (proxyEnabled && !i.ignoreProxy)
            {
                var cfg = env.ProxyConfig;
                if (!string.IsNullOrEmpty(cfg.proxyAddress))
                {
                    // Set Proxy
                    string host = cfg.proxyAddress;
                    int? port = null;
                    // An address of the form host:8080 is split into the host part and port 8080;
                    // without a colon the port stays null and the client's default proxy port is
                    // kept, and a non-numeric port makes int.Parse throw.
                    if (host.Contains(":"))
                    {
                        var tmp = host.Split(':');
                        host = tmp[0];
                        port = int.Parse(tmp[1]);
                    }
                    n("Setting up HTTP CONNECT proxy host " + host + ", port = " + port);

                    client.Proxy.ProxyType = Rebex.Net.ProxyType.HttpConnect;
                    client.Proxy.Host = host;
                    if (port != null)
                    {
                        client.Proxy.Port = port.Value;
                    }

                    if (!string.IsNullOrEmpty(cfg.proxyDomain))
                    {
                        client.Proxy.Domain = cfg.proxyDomain;
                    }

                    // Proxy credentials are set only when a proxy user name is configured; the
                    // password is copied along with it even if empty.
                    if (!string.IsNullOrEmpty(cfg.proxyUsername))
                    {
                        client.Proxy.UserName = cfg.proxyUsername;
                        client.Proxy.Password = cfg.proxyPassword;
                    }
                }
                else
                {
                    // With proxying enabled but no explicit address, the system proxy settings are
                    // used and their messages go to the same log.
                    SystemProxyHelper.UseSystemProxy(client, msg =>
                    {
                        _latestLog.Write("Custom", msg);
                    });
                }
            }

            client.TransferProgressChanged += (sender, e) =>
            {
                // Cancellation is only checked when a progress event fires, so a stalled transfer
                // that raises no events is not aborted here.
                if (r.Progress.Cancelled)
                {
                    client.Abort();
                }

                // Progress is reported on a scale of 100 using the event's percentage, with bytes
                // and file counts in the message.
                r.Progress.Set(100, (int)e.ProgressPercentage,
                    string.Format("Transferred {0} of {1} bytes ({2} of {3} files).",
                        e.BytesTransferred, e.BytesTotal,
                        e.FilesTransferred, e.FilesTotal)
                    );
            };

            // Without a port the client connects on the default port for the chosen mode.
            if (i.pPort != null)
            {
                client.Connect(i.pHost, i.pPort.Value, mode);
            }
            else
            {
                client.Connect(i.pHost, mode);
            }

            return client;
        }

        /// <summary>
        /// Connects in the mode chosen by the user and logs in with the given credentials, or with
        /// an anonymous user and a placeholder email address when the user name is empty.
        /// </summary>
        private IFtp getFtp(Inputs i, RequestPackage r)
        {
            var client = this.getFileTransferClient(r, i, i.ftpMode);

            if (!string.IsNullOrEmpty(i.pUserName))
            {
                client.Login(i.pUserName, i.pPassword);
            }
            else
            {
                client.Login("anonymous", "email@email.com");
            }

            return client;
        }

        /// <summary>
        /// Always connects in Sftp mode; a key file takes priority and is combined with the
        /// password when one is given, otherwise a plain user name and password login is used.
        /// </summary>
        private IFtp getSftp(Inputs i, RequestPackage r)
        {
            var client = this.getFileTransferClient(r, i, FileTransferMode.Sftp);

            if (!string.IsNullOrEmpty(i.pPathToKeyFile))
            {
                // The key file path must pass the local path permission check before the key is
                // loaded with the optional passphrase.
                HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(i.pPathToKeyFile);

                var key = new SshPrivateKey(i.pPathToKeyFile, i.passphrase);

                if (!string.IsNullOrEmpty(i.pPassword))
                {
                    client.Login(i.pUserName, i.pPassword, key);
                }
                else
                {
                    client.Login(i.pUserName, key);
                }
            }
            else if (!string.IsNullOrEmpty(i.pUserName))
            {
                client.Login(i.pUserName, i.pPassword);
            }

            return client;
        }

        /// <summary>
        /// Writes a message under the Custom category to the current log writer; it relies on
        /// _latestLog having been set, which getFileTransferClient does before calling it.
        /// </summary>
        private void n(string msg)
        {
            this._latestLog.Write("Custom", msg);
        }

        /// <summary>
        /// Returns a fixed price band for this connector.
        /// </summary>
        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.FourHundredAndFifty;
        }
    }
}
