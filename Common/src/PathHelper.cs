/*
 * Builds file-system path strings that use the current platform's directory separator, either by
 * rewriting the separators in an existing path or by generating a chain of parent-directory steps.
 */
using System;
using System.IO;
using System.Text;

namespace Common
{
    public static class PathHelper
    {
        #region public ============================ methods ======================================
        public static string PlatformDependentPath(string path)
        {
            // Doubled separators are replaced before single ones so runs collapse: on Linux,
            // @"a\\b/c" becomes "a/b/c", not "a//b/c".
            return path
                .Replace(@"\\", _directorySeparator)
                .Replace(@"\", _directorySeparator)
                .Replace("//", _directorySeparator)
                .Replace("/", _directorySeparator);
        }

        public static string UpPlatformDependentPath(int numberOfDirectories)
        {
            // Zero is allowed and yields an empty string.
            if(numberOfDirectories < 0)
            {
                throw new ArgumentException("numberOfDirectories must be zero or greater!");
            }

            StringBuilder sb = new StringBuilder();
            // For example, 2 yields "../../" on Linux and @"..\..\" on Windows, always ending with
            // a separator.
            for(int index = 0; index < numberOfDirectories; index++)
            {
                sb.Append("..");
                sb.Append(Path.DirectorySeparatorChar);
            }

            return sb.ToString();
        }
        #endregion =============================== methods ======================================

        #region private =========================== methods ======================================
        #region private =========================== static members ===============================
        private static readonly string _directorySeparator;
        #endregion ======================================================================== methods ======================================

        /// <summary>
        /// Caches the separator as a string because String.Replace above needs string arguments.
        /// </summary>
        static PathHelper()
        {
            char pathSeparator = Path.DirectorySeparatorChar;
            _directorySeparator = pathSeparator.ToString();
        }
        #endregion =========================== methods ======================================
    }
}
