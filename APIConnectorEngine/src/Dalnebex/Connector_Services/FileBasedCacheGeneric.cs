/*
 * Stores each cache entry as one text file in a folder. The file name comes from the key, with
 * path-unsafe characters replaced and an extension appended, and the entry's age is taken from the
 * file's timestamps. Subclasses decide how writes and deletes are serialized through RunLocked.
 * Reads, existence checks and pattern-based clearing run outside RunLocked, and reads open files
 * with shared read-write access. Read and write failures are logged and treated as a miss or an
 * unsaved entry, while clearing errors reach the caller. All ICache members are implemented
 * explicitly, so they are reached through the interface.
 */
using System;
using System.IO;
using System.Text;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Dummy_Implementations;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorEngine.Dalnebex.Connector_Services
{
    public abstract class FileBasedCacheGeneric : ICache
    {
        public static readonly string DefaultFileExtension = ".txt";
        public static readonly string EncryptedFileExtension = ".cache";
        private readonly string _fileExtension;

        protected readonly string CacheFolder;
        protected readonly ILogger Logger;

        protected abstract void RunLocked(Action a);

        protected FileBasedCacheGeneric(string cacheFolder, ILogger logger) : this(cacheFolder, DefaultFileExtension, logger)
        {

        }

        protected FileBasedCacheGeneric(string cacheFolder, string fileExtension, ILogger logger)
        {
            CacheFolder = cacheFolder;
            _fileExtension = fileExtension;
            if (logger == null)
            {
                // A null logger is replaced with one that discards everything, so later Logger
                // calls need no null checks.
                logger = new DummyLogger();
            }
            Logger = logger;
        }

        bool ICache.DeleteCacheItemIfOlderThan(string key, TimeSpan deleteIfOlderThan)
        {
            // A null key returns false. A key whose file does not exist returns true, meaning
            // there is nothing left to delete.
            if (key == null)
            {
                return false;
            }
            string file = Path.Combine(CacheFolder, CleanFileName(key, _fileExtension));
            FileInfo fi = new FileInfo(file);
            if (!fi.Exists)
            {
                return true;
            }
            // Only the delete runs under RunLocked; the existence and age checks before it do not.
            // For example, with a limit of one hour, a file last written 90 minutes ago is deleted
            // and true is returned, while one written 30 minutes ago stays and false is returned.
            if (DateTime.Now - fi.LastWriteTime > deleteIfOlderThan)
            {
                RunLocked(() => { fi.Delete(); });
                return true;
            }
            return false;
        }

        private int clearCache(string searchPattern, TimeSpan? ifOlderThan)
        {
            int deletedCount = 0;
            try
            {
                if (Directory.Exists(CacheFolder))
                {
                    // The extension is appended to the pattern, so "*" with ".txt" matches
                    // "*.txt". Files in other formats in the folder are left alone. A missing
                    // folder gives a count of 0.
                    foreach (string file in Directory.GetFiles(CacheFolder,searchPattern + _fileExtension))
                    {
                        // With an age limit, only files whose last write is older than it are
                        // deleted; without one, every matching file is. The returned count covers
                        // deleted files only.
                        if (ifOlderThan.HasValue)
                        {
                            FileInfo fi = new FileInfo(file);
                            if (DateTime.Now - fi.LastWriteTime > ifOlderThan.Value)
                            {
                                File.Delete(file);
                                deletedCount++;
                            }
                        }
                        else
                        {
                            File.Delete(file);
                            deletedCount++;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return deletedCount;
        }

        int ICache.ClearCache(string searchPattern, TimeSpan? ifOlderThan)
        {
            return clearCache(searchPattern, ifOlderThan);
        }

        void ICache.ClearCache()
        {
            try
            {
                if (Directory.Exists(CacheFolder))
                {
                    // Removes the whole cache folder, including the folder itself; SaveToCache
                    // recreates it on the next write. On Mono the folder is deleted permanently,
                    // and elsewhere the VisualBasic FileSystem call sends it to the Recycle Bin.
                    RunLocked(() =>
                    {
                        if (Env.IsRunningOnMono())
                        {
                            Directory.Delete(CacheFolder, true);
                        }
                        else
                        {
                            Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(CacheFolder,
                                Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                                Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                        }
                    });
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        void ICache.SaveToCache(string key, string data)
        {
            try
            {
                String file = Path.Combine(CacheFolder, CleanFileName(key, _fileExtension));
                // Keys whose combined path is longer than 248 characters are not cached; a warning
                // is logged and the method returns.
                if (file.Length > 248)
                {
                    Logger.Warn(this, null, "Data not cached for " + key + ", filename too long");
                    return;
                }
                RunLocked(() =>
                {
                    FileInfo fi = new FileInfo(file);
                    if (!Directory.Exists(fi.DirectoryName))
                    {
                        Directory.CreateDirectory(fi.DirectoryName);
                    }
                    // WriteAllText replaces the content of an existing file without recreating the
                    // file, which keeps its old creation time. All three timestamps are therefore
                    // set to the same moment, so CreatedAt and the age-based deletes measure from
                    // this save.
                    File.WriteAllText(file, data);
                    DateTime now = DateTime.Now;
                    File.SetCreationTime(file, now);
                    File.SetLastAccessTime(file, now);
                    File.SetLastWriteTime(file, now);
                });
            }
            catch (Exception e)
            {
                Logger.Error(this, e, "Error caching content for key " + key + ". This exception will not be raised and the connector should continue as though cached content was not found.", new AdditionalInfo { { "path", key } });
            }
        }

        public static string CleanFileName(string input, string fileExtension)
        {
            // Replaces / : | \ and ? with underscores, then appends the extension, e.g. key
            // "api/v1:users?id=3" with ".txt" becomes "api_v1_users_id=3.txt". Keys that differ
            // only in these characters map to the same file, e.g. "a/b" and "a_b".
            StringBuilder sb = new StringBuilder(input);
            sb.Replace("/", "_");
            sb.Replace(":", "_");
            sb.Replace("|", "_");
            sb.Replace("\\", "_");
            sb.Replace("?", "_");
            sb.Append(fileExtension);
            return sb.ToString();
        }

        ICachedItem ICache.GetCachedItem(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string file = Path.Combine(CacheFolder, CleanFileName(path, _fileExtension));
            try
            {
                // Returns null when the file does not exist. The returned item holds only the file
                // name, so Data and CreatedAt read the file each time they are used, and errors at
                // that point reach the caller instead of this catch.
                return FileCachedItem.Create(file);
            }
            catch (Exception ex)
            {
                Logger.Error(this, ex, "Error retrieving cached content for key " + file + ". This exception will not be raised and the connector should continue as though cached content was not found.", new AdditionalInfo { { "path", path }, {"file", file } });
                return null;
            }
        }

        string ICache.GetFromCache(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string file = Path.Combine(CacheFolder, CleanFileName(path, _fileExtension));
            try
            {
                if (File.Exists(file))
                {
                        // FileShare.ReadWrite lets the read proceed while another handle has the
                        // file open for writing.
                        using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (var sr = new StreamReader(fs))
                            {                               
                                return sr.ReadToEnd();
                            }
                        }
                }
                return null;
            }
            catch (Exception e)
            {
                Logger.Error(this, e, "Error retrieving cached content for key " + file + ". This exception will not be raised and the connector should continue as though cached content was not found.", new AdditionalInfo { { "path", path }, { "file", file } });
                return null;
            }
        }

        /// <summary>
        /// Lazy view of one cache file; it stores nothing but the path and reads the file anew on
        /// every property access.
        /// </summary>
        private class FileCachedItem : ICachedItem
        {
            private readonly string _fileName;

            private FileCachedItem(string fileName)
            {
                _fileName = fileName;
            }

            internal static FileCachedItem Create(string file)
            {
                if (File.Exists(file))
                {
                    return new FileCachedItem(file);
                }
                return null;
            }
            string ICachedItem.Data
            {
                get
                {
                    using (var fs = new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (var sr = new StreamReader(fs))
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
            }

            /// <summary>
            /// The file's creation time, which SaveToCache resets on every write.
            /// </summary>
            DateTime ICachedItem.CreatedAt => File.GetCreationTime(_fileName);
        }
    }

    public class FileBasedCache : FileBasedCacheGeneric
    {
        /// <summary>
        /// A per-instance lock, so two FileBasedCache objects on the same folder do not exclude
        /// each other.
        /// </summary>
        private readonly object _lock = new object();

        public FileBasedCache(string cacheFolder, ILogger logger) : base(cacheFolder, logger) { }

        public FileBasedCache(string cacheFolder, string fileExtension, ILogger logger) : base(cacheFolder, fileExtension, logger)
        {
            
		}
        protected override void RunLocked(Action a)
        {
            lock (_lock)
            {
                a();
            }
        }
    }
}
