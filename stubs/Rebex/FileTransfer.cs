// Stands in for Rebex's file-transfer client (Rebex.Net.FileTransferClient, IFtp, SshPrivateKey and
// Rebex.IO's items and progress; Rebex is paid and not used): FTP and FTPS hand on to FluentFTP,
// SFTP to SSH.NET.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using FluentFTP;
using FluentFTP.Proxy.SyncProxy;
using Rebex.IO;
using Renci.SshNet;

namespace Rebex.IO
{
    /// <summary>
    /// A file or folder of the server.
    /// </summary>
    public class FileSystemItem
    {
        internal FileSystemItem(string name, string path, bool isDirectory, DateTime? created, DateTime? accessed, DateTime? written, long length)
        {
            Name = name;
            Path = path;
            IsDirectory = isDirectory;
            CreationTime = created;
            LastAccessTime = accessed;
            LastWriteTime = written;
            Length = length;
        }

        public string Name { get; }
        public string Path { get; }
        public bool IsDirectory { get; }
        public DateTime? CreationTime { get; }
        public DateTime? LastAccessTime { get; }
        public DateTime? LastWriteTime { get; }
        public long Length { get; }
    }

    public class FileSystemItemCollection : IEnumerable<FileSystemItem>
    {
        private readonly List<FileSystemItem> _items;

        internal FileSystemItemCollection(IEnumerable<FileSystemItem> items)
        {
            _items = items.ToList();
        }

        public IEnumerator<FileSystemItem> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rebex.Net
{
    public enum FileTransferMode { Ftp, FtpSslImplicit, FtpSslExplicit, Sftp }

    public class TransferProgressChangedEventArgs : EventArgs
    {
        internal TransferProgressChangedEventArgs(FileSystemItem sourceItem, long bytesTransferred, long bytesTotal, int filesTransferred, int filesTotal)
        {
            SourceItem = sourceItem;
            BytesTransferred = bytesTransferred;
            BytesTotal = bytesTotal;
            FilesTransferred = filesTransferred;
            FilesTotal = filesTotal;
        }

        public FileSystemItem SourceItem { get; }
        public long BytesTransferred { get; }
        public long BytesTotal { get; }
        public int FilesTransferred { get; }
        public int FilesTotal { get; }
        public double ProgressPercentage => BytesTotal == 0 ? 100 : 100.0 * BytesTransferred / BytesTotal;
    }

    /// <summary>
    /// What FTP and SFTP clients both do.
    /// </summary>
    public interface IFtp : IDisposable
    {
        event EventHandler<TransferProgressChangedEventArgs> TransferProgressChanged;
        FileSystemItemCollection GetList(string path);
        Stream GetDownloadStream(string remotePath);
        void Download(string remotePath, string localDirectoryPath, TraversalMode traversalMode, TransferMethod transferMethod, ActionOnExistingFiles actionOnExistingFiles);
        long PutFile(string localPath, string remotePath);
        void Disconnect();
    }

    /// <summary>
    /// A private key file for SSH, opened with its passphrase.
    /// </summary>
    public class SshPrivateKey
    {
        public SshPrivateKey(string path, string password)
        {
            Key = string.IsNullOrEmpty(password) ? new PrivateKeyFile(path) : new PrivateKeyFile(path, password);
        }

        internal PrivateKeyFile Key { get; }
    }

    /// <summary>
    /// One client for FTP, FTPS and SFTP: Connect picks the protocol, Login opens the session.
    /// </summary>
    public class FileTransferClient : IFtp
    {
        private static int _lastId;
        private readonly int _id = System.Threading.Interlocked.Increment(ref _lastId);
        private string _host;
        private int _port;
        private FileTransferMode _mode;
        private FtpClient _ftp;
        private SftpClient _sftp;
        private bool _aborted;

        public ILogWriter LogWriter { get; set; }
        public Proxy Proxy { get; set; } = new Proxy();
        public event EventHandler<TransferProgressChangedEventArgs> TransferProgressChanged;

        public void Connect(string serverName, FileTransferMode mode) => Connect(serverName, mode == FileTransferMode.Sftp ? 22 : mode == FileTransferMode.FtpSslImplicit ? 990 : 21, mode);

        /// <summary>
        /// Unlike Rebex, where Connect opens the connection to the server, this only stores the
        /// server, port and mode. Nothing is contacted until Login, so an unknown host or a closed
        /// port first fails there.
        /// </summary>
        public void Connect(string serverName, int serverPort, FileTransferMode mode)
        {
            _host = serverName;
            _port = serverPort;
            _mode = mode;
            Log("Connecting to " + serverName + ":" + serverPort + " using " + mode + ".");
        }

        public void Login(string userName, string password) => Open(userName, password, null);

        public void Login(string userName, SshPrivateKey privateKey) => Open(userName, null, privateKey);

        public void Login(string userName, string password, SshPrivateKey privateKey) => Open(userName, password, privateKey);

        public FileSystemItemCollection GetList(string path)
        {
            Log("Listing " + path + ".");
            if (_sftp != null)
                return new FileSystemItemCollection(_sftp.ListDirectory(path).Where(f => f.Name != "." && f.Name != "..")
                    .Select(f => new FileSystemItem(f.Name, f.FullName, f.IsDirectory, null, f.LastAccessTime, f.LastWriteTime, f.Length)));
            return new FileSystemItemCollection(_ftp.GetListing(path)
                .Select(f => new FileSystemItem(f.Name, f.FullName, f.Type == FtpObjectType.Directory, f.Created == DateTime.MinValue ? (DateTime?)null : f.Created, null, f.Modified, f.Size)));
        }

        public Stream GetDownloadStream(string remotePath)
        {
            Log("Downloading " + remotePath + ".");
            return _sftp != null ? (Stream)_sftp.OpenRead(remotePath) : _ftp.OpenRead(remotePath, FtpDataType.Binary, 0, true);
        }

        /// <summary>
        /// Downloads the files of one folder whose names match the last part of the path (wildcards
        /// * and ?) into the local folder, overwriting; a path without wildcards must name a file.
        /// </summary>
        public void Download(string remotePath, string localDirectoryPath, TraversalMode traversalMode, TransferMethod transferMethod, ActionOnExistingFiles actionOnExistingFiles)
        {
            // The traversal mode, transfer method and action on existing files are ignored here,
            // unlike in Rebex. Only the files of the one folder are fetched, with no recursion,
            // and a local file of the same name is always overwritten.
            var slash = remotePath.LastIndexOf('/');
            var folder = slash < 0 ? "." : slash == 0 ? "/" : remotePath.Substring(0, slash);
            var pattern = remotePath.Substring(slash + 1);
            var match = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");
            var files = GetList(folder).Where(f => !f.IsDirectory && match.IsMatch(f.Name)).ToList();
            if (files.Count == 0 && pattern.IndexOfAny(new[] { '*', '?' }) < 0)
                throw new FileNotFoundException("Path '" + remotePath + "' does not exist.");
            long total = files.Sum(f => f.Length), done = 0;
            for (var i = 0; i < files.Count && !_aborted; i++)
            {
                var file = files[i];
                var local = Path.Combine(localDirectoryPath, file.Name);
                Log("Downloading " + file.Path + " to " + local + ".");
                using (var output = File.Create(local))
                using (var input = GetDownloadStream(file.Path))
                    input.CopyTo(output);
                done += file.Length;
                TransferProgressChanged?.Invoke(this, new TransferProgressChangedEventArgs(file, done, total, i + 1, files.Count));
            }
        }

        public long PutFile(string localPath, string remotePath)
        {
            Log("Uploading " + localPath + " to " + remotePath + ".");
            using (var input = File.OpenRead(localPath))
            {
                if (_sftp != null)
                    _sftp.UploadFile(input, remotePath, true);
                else
                    _ftp.UploadStream(input, remotePath, FtpRemoteExists.Overwrite);
                var item = new FileSystemItem(Path.GetFileName(localPath), localPath, false, null, null, null, input.Length);
                TransferProgressChanged?.Invoke(this, new TransferProgressChangedEventArgs(item, input.Length, input.Length, 1, 1));
                return input.Length;
            }
        }

        /// <summary>
        /// Stops a transfer in progress: no further file is started.
        /// </summary>
        public void Abort()
        {
            // Unlike Rebex's Abort, this does not break off a file that is already being copied.
            // Download only checks the flag before it starts each next file.
            _aborted = true;
        }

        public void Disconnect()
        {
            if (_sftp != null && _sftp.IsConnected)
                _sftp.Disconnect();
            if (_ftp != null && _ftp.IsConnected)
                _ftp.Disconnect();
        }

        public void Dispose()
        {
            Disconnect();
            _sftp?.Dispose();
            _ftp?.Dispose();
            _sftp = null;
            _ftp = null;
        }

        private void Open(string userName, string password, SshPrivateKey key)
        {
            Log("Logging in as " + userName + ".");
            if (_mode == FileTransferMode.Sftp)
            {
                var methods = new List<AuthenticationMethod>();
                if (key != null)
                    methods.Add(new PrivateKeyAuthenticationMethod(userName, key.Key));
                if (password != null)
                    methods.Add(new PasswordAuthenticationMethod(userName, password));
                // For SFTP, any proxy type other than none and HTTP CONNECT is opened here as
                // SOCKS4, whatever SOCKS version the proxy setting names.
                var proxy = Proxy.ProxyType == ProxyType.None || string.IsNullOrEmpty(Proxy.Host) ? ProxyTypes.None
                    : Proxy.ProxyType == ProxyType.HttpConnect ? ProxyTypes.Http : ProxyTypes.Socks4;
                _sftp = new SftpClient(new ConnectionInfo(_host, _port, userName, proxy, Proxy.Host, Proxy.Port, Proxy.UserName, Proxy.Password, methods.ToArray()));
                _sftp.Connect();
            }
            else
            {
                var config = new FtpConfig
                {
                    EncryptionMode = _mode == FileTransferMode.FtpSslImplicit ? FtpEncryptionMode.Implicit : _mode == FileTransferMode.FtpSslExplicit ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None
                };
                var credentials = new NetworkCredential(userName, password);
                // For FTP and FTPS only an HTTP CONNECT proxy is used here, and any other proxy
                // type connects directly, whereas Rebex also takes FTP through SOCKS proxies.
                _ftp = Proxy.ProxyType == ProxyType.HttpConnect && !string.IsNullOrEmpty(Proxy.Host)
                    ? new FtpClientHttp11Proxy(new FtpProxyProfile { ProxyHost = Proxy.Host, ProxyPort = Proxy.Port, ProxyCredentials = Proxy.Credentials, FtpHost = _host, FtpPort = _port, FtpCredentials = credentials })
                    : new FtpClient(_host, credentials, _port);
                _ftp.Config = config;
                _ftp.LegacyLogger = (level, message) => Log(message);
                _ftp.Connect();
            }
        }

        private void Log(string message)
        {
            LogWriter?.Write(LogLevel.Info, typeof(FileTransferClient), _id, "Info", message);
        }
    }
}
